using System;
using UnityEngine;
using PixelLiner;
using PixelLiner.PixelLinerLib;

namespace PixelLiner
{
	/**
	 * Image Texture
	 */
	public class PxlsImgAtlas
	{
		public const int IMG_TYPE_NORMAL = 0;
		public const int IMG_TYPE_PARTS = 1;

		public int img_type = 0;
		public int image_index = -1;

		internal int margin;
		private PxlsTexture Image;
		internal PxlsImgAtlasUv[] Apos;

		public PxlCharacter pChar;
		private static PxlsImgAtlas[] AStackedLoding;

		public PxlsImgAtlas() { }

		public void clearInputted()
		{
			this.Apos = new PxlsImgAtlasUv[0];
		}

		public void readFromBytes(ByteArray Ba, PxlCharacter _pChar = null)
		{
			this.dispose();
			// The stored byte is offset by 22; anything below 22 gives a negative type and the
			// rest of the block is not read.
			this.img_type = (int)Ba.readByte() - 22;

			this.pChar = _pChar;
			if (this.img_type >= 0)
			{
				int num = (int)Ba.readUByte();
				this.margin = (int)Ba.readUByte();
				uint num2 = Ba.readUnsignedInt();
				this.Apos = new PxlsImgAtlasUv[num2];
				for (int i = 0; i < num2; i++)
				{
					uint num3 = Ba.readUnsignedInt();
					double _id = Ba.readDouble();
					PxlsImgAtlasUv pxlsImgAtlasUv = this.Apos[i] = new PxlsImgAtlasUv(num3, _id);
					pxlsImgAtlasUv.x = (int)Ba.readUnsignedInt();
					pxlsImgAtlasUv.y = (int)Ba.readUnsignedInt();
					pxlsImgAtlasUv.width = (int)Ba.readUnsignedInt();
					pxlsImgAtlasUv.height = (int)Ba.readUnsignedInt();
				}
				// Mode 1 takes the pixels from an external resource with only its size stored
				// here; any other mode reads embedded PNG bytes of the given length.
				if (num == 1)
				{
					int _iw = (int)Ba.readUnsignedInt();
					int _ih = (int)Ba.readUnsignedInt();

					// pChar must be non-null on this path.
					this.Image = this.pChar.loadExternalPngResource(this, _iw, _ih, null);
				}
				else
				{
					uint length = Ba.readUnsignedInt();
					ByteArray Ba2 = new ByteArray(0U);
					Ba.readBytes(Ba2, 0U, length);
					Texture2D Tx = PxlImage.createFromPngRawData(Ba2);
					this.Image = new PxlsTexture(Tx);
				}
				this.assignPxlImage();
			}
		}

		/// <summary>
		/// Skipped until regions, character and image all exist, so it can be called again once
		/// they do.
		/// </summary>
		public void assignPxlImage()
		{
			if (this.Apos == null || this.Apos.Length == 0 || this.pChar == null || this.Image == null)
			{
				return;
			}
			int num = this.Apos.Length;
			Rect rect;
			rect = default(Rect);
			for (int i = 0; i < num; i++)
			{
				PxlsImgAtlasUv pxlsImgAtlasUv = this.Apos[i];
				// Images are shared by key across atlases; a new one is created and registered
				// only when the character has none.
				PxlImage pxlImage = this.pChar.getImage(pxlsImgAtlasUv.key);
				if (pxlImage == null)
				{
					pxlImage = new PxlImage(this.pChar, pxlsImgAtlasUv.key);
					if (((this.img_type == 1) ? pxlImage.get_P() : pxlImage.get_I()) != null)
					{
						Debug.Log("イメージ指定の重複:" + pxlsImgAtlasUv.key);
					}
					this.pChar.assignImage(pxlImage);
				}
				// The margin is trimmed from every side, e.g. a 20x20 region with margin 2 becomes
				// 16x16 starting 2 pixels in.
				rect.x = (float)(pxlsImgAtlasUv.x + this.margin);
				rect.y = (float)(pxlsImgAtlasUv.y + this.margin);
				rect.width = (float)(pxlsImgAtlasUv.width - this.margin * 2);
				rect.height = (float)(pxlsImgAtlasUv.height - this.margin * 2);
				// Flips y from top-down to bottom-up using the input height, e.g. y 10, height 16
				// on a 256 image gives 230.
				rect.y = (float)this.Image.input_height - (rect.y + rect.height);
				if (this.img_type == 1)
				{
					pxlImage.set_P(this, rect);
				}
				else
				{
					pxlImage.set_I(this, rect);
				}
			}
		}

		/// <summary>
		/// Each atlas read this way is appended to a static list until clearLoadingStack drops the
		/// whole list.
		/// </summary>
		public static void readFromBytesStack(ByteArray Ba, PxlCharacter _pChar = null)
		{
			if (PxlsImgAtlas.AStackedLoding == null)
			{
				PxlsImgAtlas.AStackedLoding = new PxlsImgAtlas[0];
			}
			PxlsImgAtlas pxlsImgAtlas = new PxlsImgAtlas();
			int num = PxlsImgAtlas.AStackedLoding.Length;
			Array.Resize<PxlsImgAtlas>(ref PxlsImgAtlas.AStackedLoding, num + 1);
			PxlsImgAtlas.AStackedLoding[num] = pxlsImgAtlas;
			pxlsImgAtlas.readFromBytes(Ba, _pChar);
		}

		public static void clearLoadingStack()
		{
			PxlsImgAtlas.AStackedLoding = null;
		}

		public int source_width {
			get {
				return this.Image.width;
			}
		}

		public int source_height {
			get {
				return this.Image.height;
			}
		}

		public int input_width {
			get {
				return this.Image.input_width;
			}
		}

		public int input_height {
			get {
				return this.Image.input_height;
			}
		}

		public Texture2D getImage() {
			return this.Image.Image;
		}

		public float getDrawScale() {
			return this.Image.scale;
		}

		public void dispose()
		{
			if (this.Image != null)
			{
				this.Image.Unload(false);
			}
		}

		/// <summary>
		/// Smallest power of two not below v, e.g. 300 gives 512; 0 and 1 give 1.
		/// </summary>
		public static uint calcReso(uint v)
		{
			uint num = 1u;
			while (v > num)
			{
				num <<= 1;
			}
			return num;
		}

		/// <summary>
		/// v raised to n by repeated multiplication; n of 0 or less gives 1, and the uint wraps on
		/// overflow.
		/// </summary>
		public static uint Pow(uint v, int n = 2)
		{
			uint num = v;
			for (v = 1u; (n = n - 1) >= 0; v *= num)
			{
			}
			return v;
		}
	}
}
