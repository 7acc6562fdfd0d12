/*
 * Builds one Unity mesh for a whole frame, one quad per layer, and reuses its vertex, UV, colour
 * and triangle buffers between calls. makeMesh walks the layers, sets RectUv and Col for each, and
 * calls DrawRotaGraph. That goes through RectBL to Tri and Pos, which write into the shared
 * buffers and advance ver_i and tri_i. The buffers are then trimmed to the used length and handed
 * to the mesh, and Offset moves the finished vertices. SourceFrame, RectUv and Col are shared
 * state, so the drawing helpers depend on makeMesh having set them.
 */
using System;
using UnityEngine;
using UnityEngine.U2D;
using PixelLiner.PixelLinerLib;

namespace PixelLiner {
	public class PxlMeshDrawer {
		public PxlFrame SourceFrame;

		/// <summary>
		/// Static, so it affects every drawer; when true, layers with alpha at or below zero get no
		/// quad.
		/// </summary>
		public static bool do_not_draw_hidden_layer = false;

		/// <summary>
		/// Colour written to each vertex by Pos; makeMesh sets its alpha per layer.
		/// </summary>
		public Color32 Col;
		Vector2[] AMeshUv;
		Color32[] Acolor;
		Vector3[] AVertice;
		int[] Atriangle;
		Mesh Ms;

		public Rect RectUv;

		private float offsetx	=0;
		private float offsety	=0;
		/// <summary>
		/// Write cursors into the vertex and triangle buffers.
		/// </summary>
		private int ver_i = 0;
		private int tri_i = 0;




		public PxlMeshDrawer() {
			Ms		= new Mesh();
		}

		public Mesh makeMesh( PxlFrame F) {
			return makeMesh( F, offsetx, offsety);
		}
		public Mesh makeMesh(PxlFrame F, float offset_pixel_x, float offset_pixel_y) {
			this.SourceFrame = F;
				
				int layers	= F.countLayers();
				int ALoc	= layers * 4;
				int TLoc	= layers * 6;

				// レイヤー数だけ長さを確保
				Col.a = Col.b = Col.g = Col.r = 255;
				// Buffers are sized for four vertices and six indices per layer and are reused
				// when the length already matches.
				if(AVertice==null || AVertice.Length!=ALoc) {
					AVertice	= new Vector3[ALoc];
					AMeshUv		= new Vector2[ALoc];
					Acolor		= new Color32[ALoc];
					Atriangle	= new int[TLoc];
				}

				ver_i = 0;
				tri_i = 0;

				int layerw = 0, layerh = 0;

				for (int li=0; li<layers; li++) {
					PxlLayer Ln		= F.getLayer( li);
					// The input size of the first layer's image is used for every layer. If that
					// width is zero or less, every layer is skipped and the mesh is empty.
					if( li == 0) {
						Ln.Img.get_input_wh(ref layerw, ref layerh);
					}

					if (layerw <= 0) continue;
			
					// 複数枚画像が有る場合は RectUvを毎回参照し直す/
					RectUv		= Ln.Img.RectIUv;

					// 表示しないレイヤー
					if(do_not_draw_hidden_layer && Ln.alpha <= 0 ) {
						continue;
					}

					// Percent to byte: alpha 50 gives 127.5, cast to 127.
					Col.a	= (byte)(Ln.alpha * 0xff /100);
					// y and rotation are negated on the way into the drawing helpers.
					DrawRotaGraph( Ln.x, -Ln.y, Ln.zmx, Ln.zmy, -Ln.rotR, layerw, layerh);
				}

				// The mesh takes whole arrays, so they are trimmed to the counts actually written.
				if(ver_i != AVertice.Length) {
					Array.Resize<Vector3>(ref AVertice	, ver_i);
					Array.Resize<Vector2>(ref AMeshUv	, ver_i);
					Array.Resize<Color32>(ref Acolor		, ver_i);
				}
				if(tri_i != Atriangle.Length) {
					Array.Resize<int>(ref Atriangle	, tri_i);
				}

				Ms.Clear();
				Ms.vertices		= AVertice;
				Ms.uv				= AMeshUv;
				Ms.colors32		= Acolor;
				Ms.triangles	= Atriangle;
				// The freshly built vertices sit at offset 0, so the whole offset is applied to them;
				// the stored offset always describes the current vertex positions.
				offsetx = offsety = 0;
				if(offset_pixel_x!=offsetx || offset_pixel_y!=offsety) {
					Offset( offset_pixel_x, offset_pixel_y);
				}else {
					Ms.RecalculateNormals();
					Ms.RecalculateBounds();
				}
				return Ms;
		}

		/// <summary>
		/// Moves vertices by the change from the stored offset, in world units: going from 0 to 32
		/// pixels with ppu 16 adds 2. The bounds centre is shifted rather than recalculated.
		/// </summary>
		public PxlMeshDrawer Offset( float x, float y) {
			if(x==offsetx && y==offsety) return this;

			float ppu	= SourceFrame.pChar.pixelsPerUnit;
			Vector3 dif	= new Vector3( (x-offsetx)/ppu, (y-offsety)/ppu, 0);
			offsetx		= x;
			offsety		= y;

			int i;
			for(i=0; i<ver_i; i++) { AVertice[i] += dif; }

			Ms.vertices	= AVertice;

			Bounds Bd	= Ms.bounds;
			Bd.center	= Bd.center + dif;
			Ms.bounds	= Bd;

			return this;
		}


		// Tri and Pos
		public PxlMeshDrawer Tri( int t0, int t1, int t2) {
			// Indices are relative to ver_i, so Tri must run before the four Pos calls of its
			// quad. The buffer grows by 18 indices, room for three quads.
			if(tri_i + 2 >= Atriangle.Length) {
				Array.Resize( ref Atriangle, tri_i + 18);
			}
			Atriangle[tri_i ++] = ver_i + t0;
			Atriangle[tri_i ++] = ver_i + t1;
			Atriangle[tri_i ++] = ver_i + t2;
			return this;
		}

		public PxlMeshDrawer Pos( float x, float y, Matrix4x4 Mtrx) {
			if(ver_i >= AVertice.Length) {
				Array.Resize( ref AVertice, AVertice.Length + 64);
				Array.Resize( ref AMeshUv, AMeshUv.Length + 64);
				Array.Resize( ref Acolor, Acolor.Length + 64);
			}
			// The corner comes from ver_i modulo 4, which holds only while every quad starts on a
			// multiple of four. Corners 0 to 3 take UVs (x,y), (x,y+h), (x+w,y+h) and (x+w,y).
			int pos = ver_i & 0x3;

			AMeshUv[ver_i].Set( (pos==0 || pos==1) ? RectUv.x : RectUv.x + RectUv.width,
				(pos==0 || pos==3) ? RectUv.y : RectUv.y + RectUv.height);

			Vector3 PoV = new Vector3( x, y, 0);
			PoV = Mtrx.MultiplyPoint3x4( PoV);
			x = PoV.x;
			y = PoV.y;

			AVertice[ver_i].Set( x, y, 0);


			Acolor[ ver_i ++]	= Col;


			return this;
		}

		// Rect BottomLeftGraph pos, width, height (ピクセルで渡す => Changed to World unit)
		public PxlMeshDrawer RectBL( float x, float y, float w, float h, Matrix4x4 Mtrx, bool no_divide_ppu=false, bool flipped=false) {
			// Pixel inputs become world units unless no_divide_ppu is set.
			if(!no_divide_ppu) {
				float ppu	= SourceFrame.pChar.pixelsPerUnit;
				x = x / ppu;
				y = y / ppu;
				w = w / ppu;
				h = h / ppu;
			}

			// Reversed winding keeps a quad mirrored by a negative scale product facing the same
			// way.
			if(flipped) {
				Tri(0, 2, 1).Tri( 0, 3, 2);
			}else
				Tri( 0, 1, 2).Tri( 0, 2, 3);

			float bot	= y + h;
			float rgt	= x + w;
			// Corner order matches the UV corner order in Pos.
			Pos( x, y, Mtrx).Pos( x, bot, Mtrx).Pos( rgt, bot, Mtrx).Pos( rgt, y, Mtrx);

			return this;
		}


		private PxlMeshDrawer DrawRotaGraph( float x, float y, float scalex = 1, float scaley = 1, float rotR = 0, int sourcew = 0, int sourceh = 0) {
			// Untransformed quads get rounded sizes and integer-snapped corners: a 15-pixel size
			// gives left x-7 and bottom y+7-15, that is y-8.
			if(scalex == 1 && scaley == 1 && rotR == 0) {
				float layerw	= Mathf.Round(sourcew * RectUv.width);
				float layerh	= Mathf.Round(sourceh * RectUv.height);
				return this.RectBL( x - (int)(layerw *.5f), y + (int)(layerh * .5f) - layerh, layerw, layerh, Matrix4x4.identity);
			}else {
				float layerw	= sourcew * RectUv.width;
				float layerh	= sourceh * RectUv.height;
				float ppu		= this.SourceFrame.pChar.pixelsPerUnit;

				// Scale, then rotation, then translation. Only the translation is converted to
				// world units here, because RectBL divides the rectangle itself by ppu.
				Matrix4x4 Mtrx	= Matrix4x4.Scale( new Vector3( scalex, scaley, 1));
				if(rotR != 0) Mtrx = Matrix4x4.Rotate( Quaternion.Euler( 0,0, rotR/MathUtil.PI *180)) * Mtrx;
				Mtrx = Matrix4x4.Translate( new Vector3( x/ppu, y/ppu)) * Mtrx;

				return this.RectBL( -(int)(layerw *.5f), (int)(layerh * .5f) - layerh, layerw, layerh, Mtrx, false, (scalex * scaley < 0));
			}
		}

		public Mesh getMesh() {
			return Ms;
		}

		/// <summary>
		/// A later makeMesh rebuilds the buffers because AVertice is then null.
		/// </summary>
		public PxlMeshDrawer releaseCache() {
			AMeshUv		= null;
			AVertice	= null;
			Acolor		= null;
			Atriangle	= null;
			return this;
		}

		public void Destroy() {
			this.SourceFrame	= null;
			this.Ms				= null;
		}

		public Texture2D TxUsing {
			get { return SourceFrame.getImageTexture(); }
		}

		public float width {
			// Without a source frame, the size defaults to 64.
			get { return SourceFrame == null ? 64 : SourceFrame.pPose.width; }
		}
		public float height {
			get { return SourceFrame == null ? 64 : SourceFrame.pPose.height; }
		}
	}
}
