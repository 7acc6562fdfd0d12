/*
 * Holds one image placement inside a frame: the image reference, type bit flags, opacity, offset,
 * scale, rotation and packed blend bytes. readFromBytes fills these fields from a ByteArray and
 * resolves the image through the owning character. cpFlip makes a mirrored copy for another frame.
 * The sprite and mesh builders turn the image's normalized UV rect into Unity sprites or quads
 * sized in world units through pixelsPerUnit. pChar is reached through pFrm, so the frame must be
 * set before reading or building geometry.
 */
using UnityEngine;
using PixelLiner.PixelLinerLib;

namespace PixelLiner {
	public class PxlLayer {
		/// <summary>
		/// Types are bit flags: bit 0 import, bit 1 vector, bit 2 float, bit 3 group; combined
		/// values such as TYPE_VFIMPORT (0x07) set the vector, float and import bits together.
		/// </summary>
		public const int TYPE_LUSTER	= 0;
		public const int TYPE_IMPORT	= 0x01;  // Texture is in the other Frame

		public const int TYPE_VECTOR	= 0x02;
		public const int TYPE_VIMPORT	= 0x03;

		public const int TYPE_FLOAT		= 0x04;

		public const int TYPE_FIMPORT = 0x05;
		public const int TYPE_VFLOAT = 0x06;
		public const int TYPE_VFIMPORT = 0x07;


		public const int TYPE_GROUP = 0x08;

		public PxlFrame pFrm;
		private PxlImage Img_;

		public int type			= TYPE_LUSTER;
		public string name		= "Layer";
		/// <summary>
		/// Opacity as a percentage, 0 to 100.
		/// </summary>
		public float alpha		= 100;

		public float x			=0;
		public float y			=0;  // y+ => to Up
		public float zmx		=1;
		public float zmy		=1;
		public float rotR		=0;

		public int blend_variable;  // low 8bit : layer blend type/ high 8bit : after copy/merge alpha
		
		/// <summary>
		/// The sprite from the last createImageSpriteInner call; each call overwrites it.
		/// </summary>
		public Sprite CreatedSprite;


		public PxlLayer( PxlFrame _pFrm) {
			pFrm	= _pFrm;
		}


		/// <summary>
		/// Fields are read in the stored layout order, so reordering any read breaks every later
		/// field. The whole record is consumed even when the image is missing, which keeps the
		/// stream aligned for the next layer.
		/// </summary>
		public bool readFromBytes( ByteArray Ba, int vers) {
			uint	imgId	= Ba.readUnsignedInt();
			double	imgT	= Ba.readDouble();
			type		= Ba.readByte();
			// The lookup goes through pChar, which exists only when pFrm is set.
			Img			= pChar.getImage( PxlImage.getIdString( imgId, imgT));
			name		= Ba.readString();
			// The short is divided by 100 with integer division before clamping: a stored 5000
			// gives 50.
			alpha		= MathUtil.Clamp( 0, Ba.readShort() /100, 100);
			// Offsets are stored in tenths of a pixel: a stored 125 becomes 12.5.
			x			= Ba.readShort() / 10f;
			y			= Ba.readShort() / 10f;
			zmx		= (float)Ba.readDouble();
			zmy		= (float)Ba.readDouble();
			rotR	= (float)Ba.readDouble();
			blend_variable		= Ba.readUShort();
			// These trailing fields are read only to advance the position.
			Ba.readUnsignedInt();
			Ba.readByte();
			Ba.readByte();

			// A missing image is logged, and the layer is kept with a null Img; the false return
			// reports it.
			if(Img==null) {
				string sde = "Unknown Image for:" + ToString() + " ( key:" + PxlImage.getIdString( imgId, imgT) + " ) ";
				Debug.Log( sde);
			}

			return Img!=null;
		}


		/** 左右反転した物を複製した物を返す */
		public PxlLayer cpFlip( PxlFrame tF, bool flip_x=true, bool flip_y=false) {
			PxlLayer Ln = new PxlLayer( tF);

			// The copy shares the same PxlImage, registered through the Img setter.
			Ln.Img	= Img;
			Ln.type		= type;
			Ln.name		= name;
			Ln.alpha		= alpha;

			// A flipped axis negates both the offset and the scale on it. When exactly one axis
			// flips, the rotation sense reverses, so rotR is negated; flipping both leaves it.
			// Example: flip_x alone with x=10, zmx=1, rotR=0.3 gives x=-10, zmx=-1, rotR=-0.3.
			Ln.x		= (flip_x ? -1:1) * x;
			Ln.y		= (flip_y ? -1:1) * y;
			Ln.zmx	= (flip_x ? -1:1) * zmx;
			Ln.zmy	= (flip_y ? -1:1) * zmy;
			Ln.rotR	= rotR;
			if(((flip_x ? -1:1) * (flip_y ? -1:1))<0) Ln.rotR = -Ln.rotR;

			Ln.blend_variable	= blend_variable;

			return Ln;
		}




		public PxlImage Img {
			get {return Img_;}
			// The old image is deassigned before the new one is assigned, so the image's record of
			// its layers follows this layer.
			set {
				if(Img_!=null) Img_.deassign( this);
				Img_ = value;
				if(Img_!=null) Img_.assign( this);
			}
		}

		/// <summary>
		/// Tests are per bit, so TYPE_VIMPORT answers true to both isVector and isImport. Only type
		/// 0 and the float-only type 0x04 count as drawable.
		/// </summary>
		public bool isVector() {
			return (type & TYPE_VECTOR) > 0;
		}
		public bool isImport() {
			return (type & TYPE_IMPORT) > 0;
		}
		public bool isDrawable() {
			return !isImport() && !isVector() && !isGroup();
		}
		public bool isFloat() {
			return (type & TYPE_FLOAT) > 0;
		}
		public bool isGroup() {
			return (type & TYPE_GROUP) > 0;
		}
		public bool isRelevance() {
			return isImport() || isGroup();
		}

		public PxlLayer getImportSource() {
			// Non-import layers are their own source; import layers ask their image.
			return !isImport() ? this : Img.getImportSource(this);
		}

		public Sprite createImageSprite( int margin=0) {
			return createImageSpriteInner( new Vector2(0.5f, 0.5f), margin, new Vector4(0,0,0,0), 0, SpriteMeshType.FullRect);
		}
		public Sprite createImageSprite( Vector2 Pivot, int margin=0, uint extrude=0, SpriteMeshType meshType=SpriteMeshType.FullRect) {
			return createImageSpriteInner( Pivot, margin, new Vector4(0,0,0,0), extrude, meshType, false);
		}
		public Sprite createImageSprite( Vector2 Pivot, int margin, uint extrude, SpriteMeshType meshType, Vector4 border) {
			return createImageSpriteInner( Pivot, margin, border, extrude, meshType, true);
		}
		public Sprite createImageSprite( Vector2 Pivot, int margin, uint extrude, SpriteMeshType meshType, Vector4 border, bool generateFallbackPhysicsShape) {
			return createImageSpriteInner( Pivot, margin, border, extrude, meshType, true, generateFallbackPhysicsShape);
		}
		/// <summary>
		/// RectIUv is normalized, so it is scaled by the texture size and widened by margin on
		/// every side. Example: UV x 0.25 and width 0.5 on a 256-wide texture with margin 2 give x
		/// 62 and width 132. Pixels per unit are divided by draw_scale.
		/// </summary>
		private Sprite createImageSpriteInner( Vector2 Pivot, int margin, Vector4 border, uint extrude=0, SpriteMeshType meshType=SpriteMeshType.FullRect, bool use_border=false, bool generateFallbackPhysicsShape=false) {
			Rect rctIuv = Img.RectIUv;
			Texture2D T	= Img.get_I();
			rctIuv.x		= rctIuv.x * T.width - margin;
			rctIuv.width			= rctIuv.width *  T.width + margin*2;
			rctIuv.y		= rctIuv.y * T.height - margin;
			rctIuv.height			= rctIuv.height * T.height + margin*2;

			if(use_border) {
				CreatedSprite = Sprite.Create( T, rctIuv, Pivot, pChar.pixelsPerUnit/Img.draw_scale, extrude, meshType, border, generateFallbackPhysicsShape);
			} else {
				CreatedSprite = Sprite.Create( T, rctIuv, Pivot, pChar.pixelsPerUnit/Img.draw_scale, extrude, meshType);
			}


			return CreatedSprite;

		}

		/// <summary>
		/// Builds one quad of the image's pixel size in world units, centred on the shift. Corners
		/// run bottom-left, top-left, top-right, bottom-right, with triangles 0-1-2 and 0-2-3.
		/// </summary>
		public Mesh makeMesh( float shift_pixel_x, float shift_pixel_y, Mesh Dest=null, bool append_after=false) {
			Rect rctIUv		= Img.RectIUv;

			float pdx	= shift_pixel_x / pChar.pixelsPerUnit;
			float pdy	= shift_pixel_y / pChar.pixelsPerUnit;
			float w2	= Img.width / 2  / pChar.pixelsPerUnit;
			float h2	= Img.height / 2 / pChar.pixelsPerUnit;

			// When appending, the new indices start after Dest's existing vertices.
			int ver_index = append_after && Dest !=null? Dest.vertexCount : 0;

			int[] AT = {
				ver_index + 0, ver_index + 1, ver_index +2,
				ver_index + 0, ver_index + 2, ver_index +3
			};
			Vector2[] AUv = {
				new Vector2(rctIUv.x, rctIUv.y),
				new Vector2(rctIUv.x, rctIUv.y + rctIUv.height),
				new Vector2(rctIUv.x +rctIUv.width, rctIUv.y + rctIUv.height),
				new Vector2(rctIUv.x +rctIUv.width, rctIUv.y)
			};

			Vector3[] AP = {
				new Vector3( pdx - w2, pdy - h2, 0),
				new Vector3( pdx - w2, pdy + h2, 0),
				new Vector3( pdx + w2, pdy + h2, 0),
				new Vector3( pdx + w2, pdy - h2, 0)
			};

			if(Dest==null) {
				Dest		= new Mesh();
				Dest.vertices		= AP;
				Dest.triangles	= AT;
				Dest.uv				= AUv;

			}else{
				// The new quad goes first, so the loop from index 6 adds 4 to every index after
				// the quad's six; the old triangles then point past the four new vertices.
				if(!append_after ){
					MathUtil.pushA< Vector3>( ref AP, Dest.vertices);
					MathUtil.pushA< Vector2>( ref AUv, Dest.uv);
					MathUtil.pushA< int>( ref AT, Dest.triangles);
					int j = AT.Length;
					for(int i=6; i<j; i++) AT[i] += 4;

					Dest.vertices	= AP;
					Dest.triangles	= AT;
					Dest.uv			= AUv;
				}else{
					Vector3[] Ap	= Dest.vertices;
					Vector2[] Auv	= Dest.uv;
					int[] At		= Dest.triangles;
					MathUtil.pushA< Vector3>( ref Ap, AP);
					MathUtil.pushA< Vector2>( ref Auv, AUv);
					MathUtil.pushA< int>( ref At, AT);
					Dest.vertices	= Ap;
					Dest.uv = Auv;
					Dest.triangles = At;
				}
			}

			return Dest;
		}


		public int lblend {
			// Low byte is the layer blend, bits 8 to 15 the alpha blend: 0x0305 gives lblend 5 and
			// ablend 3, and setting ablend to 7 yields 0x0705.
			get {return blend_variable & 0xFF; }
			set {blend_variable = (blend_variable & ~0xff) | (value & 0xff);}
		}
		public int ablend {
			get {return (blend_variable >> 8) & 0xFF; }
			set {blend_variable = (blend_variable & ~0xff00) | ((value & 0xff)<<8);}
		}

		public Matrix4x4 getTransformMatrix() {
			// Scale applies first, then rotation, then translation. Offset is converted to world
			// units with y negated, and radians are converted to degrees with the sign flipped.
			return Matrix4x4.Translate( new Vector3( this.x/pChar.pixelsPerUnit, -this.y/pChar.pixelsPerUnit)) *
				Matrix4x4.Rotate( Quaternion.Euler( 0,0, -(this.rotR/MathUtil.PI *180))) *
				Matrix4x4.Scale( new Vector3( this.zmx, this.zmy, 1));
		}

		public PxlCharacter pChar {
			get { return pFrm == null ? null : pFrm.pChar; }
		}

		public int cvs_left {
			// x is measured from the pose centre, so x=10 with an image 20 wide on a pose 100 wide
			// gives 10-10+50=50.
			get { return (int)this.x - Img.width/2 + pFrm.pPose.width/2; }
		}
		public int cvs_top {
			get { return (int)this.y - Img.height/2 + pFrm.pPose.height/2; }
		}

		public override string ToString() {
			return "<PxlLayer>" + name + " ... " + pFrm.ToString();
		}

	}




}
