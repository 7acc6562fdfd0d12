/*
 * Describes one rectangle in an atlas, identified by a two-part id. key builds the string the
 * character uses to look up images. The geometry helpers test points and overlap through MathUtil,
 * widened by extend_pixel or by a margin passed in.
 */
using UnityEngine;
using PixelLiner;
using PixelLiner.PixelLinerLib;

namespace PixelLiner
{
	/**
	 * Image Texture
	 */
	public class PxlsImgAtlasUv
	{
		private uint id;
		private double id2;
		public int x;
		public int y;
		public int width;
		public int height;
		public int extend_pixel = 0;

		public PxlsImgAtlasUv(uint _id, double _id2)
		{
			this.id = _id;
			this.id2 = _id2;
		}

		public string key {
			get {
				// The id is written in lower-case hex; for example, id 255 and id2 3 give
				// "EDIff_3".
				return "EDI" + this.id.ToString("x") + "_" + this.id2.ToString();
			}
		}

		public int w {
			get {
				return this.width;
			}
			set {
				this.width = value;
			}
		}

		public int h {
			get {
				return this.height;
			}
			set {
				this.height = value;
			}
		}

		public int right {
			get {
				return this.x + this.width;
			}
		}
		public int bottom {
			get {
				return this.y + this.height;
			}
		}

		public bool isin(int _px, int _py) {
			// Both ranges are widened by extend_pixel on every side, and whether the edges count
			// is up to MathUtil.IsBetween.
			return MathUtil.IsBetween((float)(this.x - this.extend_pixel), (float)_px, (float)(this.x + this.width + this.extend_pixel)) && MathUtil.IsBetween((float)(this.y - this.extend_pixel), (float)_py, (float)(this.y + this.height + this.extend_pixel));
		}

		public bool isCovering(PxlsImgAtlasUv D, float _extend = 0f) {
			return MathUtil.isCovering(this.x, this.right, D.x, D.right, _extend) && MathUtil.isCovering(this.y, this.bottom, D.y, D.bottom, _extend);
		}

		public bool isContaining(PxlsImgAtlasUv D, float _extend = 0f) {
			return MathUtil.isContaining(this.x, this.right, D.x, D.right, _extend) && MathUtil.isContaining(this.y, this.bottom, D.y, D.bottom, _extend);
		}
	}

}
