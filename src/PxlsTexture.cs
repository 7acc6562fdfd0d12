/*
 * Wraps a Texture2D and tracks two sizes: the source size of the loaded texture and an input size
 * recorded from binary data. Once both are known, scale is input width over source width. Each
 * size getter falls back to the other size when its own is zero. Unload keeps a size available
 * after the texture is dropped.
 */
using UnityEngine;

namespace PixelLiner
{
	/**
	 * Image Texture
	 */
	public class PxlsTexture
	{
		public string texture_path;
		public Texture2D Image;
		private int input_width_;
		private int input_height_;
		private int source_width;
		private int source_height;
		public float scale = 1f;
		public PxlsTexture(Texture2D Tx)
			=> assignImage(Tx);

		public PxlsTexture(string _texture_path, bool load_execute = true)
		{
			this.texture_path = _texture_path;
			if (load_execute)
			{
				this.assignImage(Resources.Load<Texture2D>(this.texture_path));
			}
		}

		public void Unload(bool only_external = false)
		{
			// With only_external set, textures that have no resource path are left loaded.
			if (this.Image == null || (only_external && this.texture_path == null))
			{
				return;
			}
			// Copies the source size into the input size before release, so the size getters still
			// answer afterwards.
			if (this.input_width_ == 0 && this.source_width != 0)
			{
				this.input_width_ = this.source_width;
				this.input_height_ = this.source_height;
			}
			try
			{
				Resources.UnloadAsset(this.Image);
			}
			catch
			{
			}
			this.Image = null;
		}

		public int width
		{
			get
			{
				if (this.source_width != 0)
				{
					return this.source_width;
				}
				return this.input_width_;
			}
		}

		public int height
		{
			get
			{
				if (this.source_height != 0)
				{
					return this.source_height;
				}
				return this.input_height_;
			}
		}

		public int input_width
		{
			get
			{
				if (this.input_width_ != 0)
				{
					return this.input_width_;
				}
				return this.source_width;
			}
		}

		public int input_height
		{
			get
			{
				if (this.input_height_ != 0)
				{
					return this.input_height_;
				}
				return this.source_height;
			}
		}

		public PxlsTexture assignSizeFromBinary(int _iw, int _ih)
		{
			this.input_width_ = _iw;
			this.input_height_ = _ih;
			if (this.source_width != 0 && this.source_height != 0)
			{
				// For example, an input width of 512 over a source width of 256 gives a scale of
				// 2.
				this.scale = (float)this.input_width_ / this.source_width;
			}
			return this;
		}

		public Texture2D assignImage(Texture2D _Image)
		{
			if (_Image != null)
			{
				this.Image = _Image;
				this.source_width = this.Image.width;
				this.source_height = this.Image.height;
				if (this.input_width_ != 0 && this.input_height_ != 0)
				{
					this.scale = (float)this.input_width_ / this.source_width;
				}
			}
			return this.Image;
		}

		public static string PxlsTexturePath(string pxls_path, int num)
		{
			// A negative num leaves the suffix bare: ("a", -1) gives "a.bytes.texture_", while
			// ("a", 3) gives "a.bytes.texture_3".
			return pxls_path + ".bytes.texture_" + ((num < 0) ? "" : num.ToString());
		}

		public static PxlsTexture[] ConvertTextureArray(Texture2D[] ATx)
		{
			// A null array gives null rather than an empty array.
			if (ATx == null)
			{
				return null;
			}
			int c = ATx.Length;
			PxlsTexture[] ATxEm = new PxlsTexture[c];
			for (int i = 0; i < c; i++)
			{
				ATxEm[i] = new PxlsTexture(ATx[i]);
			}
			return ATxEm;
		}
	}
}
