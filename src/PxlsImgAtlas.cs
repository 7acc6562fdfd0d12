/*
 * Reads a texture atlas from binary data: a list of keyed rectangles plus a texture. The texture
 * is either embedded PNG data or loaded externally through the character. assignPxlImage then
 * gives each rectangle to the character's PxlImage for that key, creating the image if needed, as
 * a part (P) or image (I) region. readFromBytesStack also keeps each atlas it reads in a static
 * list until clearLoadingStack is called.
 */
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

		public int img_type = IMG_TYPE_NORMAL;
		public int image_index = -1;

		internal int margin;
		private PxlsTexture Image;
		internal PxlsImgAtlasUv[] Apos;

		public PxlCharacter pChar;
		private static PxlsImgAtlas[] AStackedLoading;

		public PxlsImgAtlas() { }

		public void clearInputted()
		{
			this.Apos = new PxlsImgAtlasUv[0];
		}

		public void readFromBytes(ByteArray Ba, PxlCharacter _pChar = null)
		{
			this.dispose();
			// The type byte is stored offset by 22. A negative result means nothing else is read
			// for this atlas.
			this.img_type = Ba.readByte() - 22;

			this.pChar = _pChar;
			if (this.img_type >= 0)
			{
				int mode = Ba.readUByte();
				this.margin = Ba.readUByte();
				uint count = Ba.readUnsignedInt();
				this.Apos = new PxlsImgAtlasUv[count];
				for (int i = 0; i < count; i++)
				{
					uint id = Ba.readUnsignedInt();
					double id2 = Ba.readDouble();
					PxlsImgAtlasUv Pos = this.Apos[i] = new PxlsImgAtlasUv(id, id2);
					Pos.x = (int)Ba.readUnsignedInt();
					Pos.y = (int)Ba.readUnsignedInt();
					Pos.width = (int)Ba.readUnsignedInt();
					Pos.height = (int)Ba.readUnsignedInt();
				}
				// In mode 1, only the dimensions follow and loadExternalPngResource supplies the
				// texture. Otherwise, a length-prefixed PNG follows inline.
				if (mode == 1)
				{
					int width = (int)Ba.readUnsignedInt();
					int height = (int)Ba.readUnsignedInt();

					this.Image = this.pChar.loadExternalPngResource(this, width, height, null);
				}
				else
				{
					uint length = Ba.readUnsignedInt();
					ByteArray BaPng = new ByteArray(0);
					Ba.readBytes(BaPng, 0, length);
					Texture2D Tx = PxlImage.createFromPngRawData(BaPng);
					this.Image = new PxlsTexture(Tx);
				}
				this.assignPxlImage();
			}
		}

		public void assignPxlImage()
		{
			// This does nothing until entries, the character, and the texture all exist.
			if (this.Apos == null || this.Apos.Length == 0 || this.pChar == null || this.Image == null)
			{
				return;
			}
			int c = this.Apos.Length;
			Rect rect = default(Rect);
			for (int i = 0; i < c; i++)
			{
				PxlsImgAtlasUv Pos = this.Apos[i];
				PxlImage Img = this.pChar.getImage(Pos.key);
				if (Img == null)
				{
					Img = new PxlImage(this.pChar, Pos.key);
					if (((this.img_type == IMG_TYPE_PARTS) ? Img.get_P() : Img.get_I()) != null)
					{
						Debug.Log("イメージ指定の重複:" + Pos.key);
					}
					this.pChar.assignImage(Img);
				}
				// The margin is trimmed from every side; for example, x 10, width 40, and margin 2
				// give x 12 and width 36. The y is then flipped to a bottom origin: y 12 and
				// height 36 in an input height of 256 give 208.
				rect.x = Pos.x + this.margin;
				rect.y = Pos.y + this.margin;
				rect.width = Pos.width - this.margin * 2;
				rect.height = Pos.height - this.margin * 2;
				rect.y = this.Image.input_height - (rect.y + rect.height);
				if (this.img_type == IMG_TYPE_PARTS)
				{
					Img.set_P(this, rect);
				}
				else
				{
					Img.set_I(this, rect);
				}
			}
		}

		public static void readFromBytesStack(ByteArray Ba, PxlCharacter _pChar = null)
		{
			if (PxlsImgAtlas.AStackedLoading == null)
			{
				PxlsImgAtlas.AStackedLoading = new PxlsImgAtlas[0];
			}
			PxlsImgAtlas Atlas = new PxlsImgAtlas();
			int c = PxlsImgAtlas.AStackedLoading.Length;
			Array.Resize<PxlsImgAtlas>(ref PxlsImgAtlas.AStackedLoading, c + 1);
			PxlsImgAtlas.AStackedLoading[c] = Atlas;
			Atlas.readFromBytes(Ba, _pChar);
		}

		public static void clearLoadingStack()
		{
			PxlsImgAtlas.AStackedLoading = null;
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
		/// Returns the smallest power of two that is at least v, and never less than 1. For
		/// example, 100 gives 128 and 0 gives 1.
		/// </summary>
		public static uint calcReso(uint v)
		{
			uint reso = 1;
			while (v > reso)
			{
				reso <<= 1;
			}
			return reso;
		}

		/// <summary>
		/// Raises v to the power n by repeated multiplication, and n of 0 or less gives 1. Tracing
		/// Pow(3): v starts at 1, becomes 3 and then 9, and the loop stops at n = -1.
		/// </summary>
		public static uint Pow(uint v, int n = 2)
		{
			uint factor = v;
			for (v = 1; (n = n - 1) >= 0; v *= factor)
			{
			}
			return v;
		}
	}
}
