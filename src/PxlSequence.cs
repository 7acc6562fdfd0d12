/*
 * One direction's animation: ordered frames, per-frame sound names, body and shift offsets, and a
 * loop point. readFromBytes reads a length-prefixed header, then a frame count, keeping only
 * frames that load and shrinking the arrays to match. cpFlip builds a mirrored sequence whose
 * frames are flipped copies owned by the new sequence.
 */
using System;
using UnityEngine;
using PixelLiner.PixelLinerLib;

namespace PixelLiner {
	public class PxlSequence {
		public PxlCharacter pChar;
		public PxlPose pPose;
		
		/** aim: 0=L, 2=R, 1=T, 3=B, 4=LT, 5=TR, 6=BL, 7=RB */
		public int aim;
		
		public int loop_to	= 0;
		public int bodyx	= 0;
		public int bodyy	= 0;
		public int shiftx	= 0;
		public int shifty	= 0;

		public int width;
		public int height;

		public PxlFrame[] AFrm;
		public string[] Aframe_snd;



		public PxlSequence( PxlPose _pPose, int _aim, PxlFrame[] _AFrame=null) {
			pChar	= _pPose.pChar;
			pPose	= _pPose;
			this.aim	= _aim;
			AFrm	= _AFrame == null ? new PxlFrame[0] : _AFrame;
		}

		/**このSequenceに含まれるFrameの個数を返す*/
		public int countFrames() {
			return AFrm.Length;
		}

		public PxlFrame getFrame(int i) {
			return AFrm[i];
		}

		/// <summary>
		/// Total length is the sum of each frame's crf60.
		/// </summary>
		public int getDuration() {
			int a = 0;
			int l = countFrames();
			for (int i=0; i<l; i++) {
				a += AFrm[i].crf60;
			}
			return a;
		}

		/** <titleのNameのFrameを返す*/
		public PxlFrame getFrameByName( string title) {
			int _l = AFrm.Length;
			for (int i=0;i<_l; i++) {
				if ( AFrm[i].name == title) return AFrm[i];
			}
			return null;
		}

		/**Storeに格納されているImageの, フレーム番号を指定して取得*/
		public PxlImage getImage( int frame_index, int layer_index=0) {
			return AFrm[frame_index].getLayer(layer_index).Img;
		}


		/** Cs に この Pose で使用する画像の、Frame 配列を入れる */
		public int ListupFrames( PxlFrame[] _AFrame, int j) {
			int count = countFrames();
			for( int i = 0; i < count; i++) {
				_AFrame[ j ++] = AFrm[i];
			}
			return j;
		}



		// 反転した PxlSequence を得る
		public PxlSequence cpFlip( int aim, bool flip_x=true, bool flip_y=false) {
			// Width, height and loop_to are copied. Body and shift are negated on each flipped
			// axis, and every frame is flipped with the new sequence as owner.
			int l				= countFrames();
			PxlFrame[] AFrm2	= new PxlFrame[ l];
			PxlSequence Sq		= new PxlSequence( pPose, aim, AFrm2);

			Sq.width	= this.width;
			Sq.height	= this.height;
			Sq.loop_to	= this.loop_to;
			Sq.bodyx	= (flip_x ? -1:1) * this.bodyx;
			Sq.bodyy	= (flip_y ? -1:1) * this.bodyy;
			Sq.shiftx	= (flip_x ? -1:1) * this.shiftx;
			Sq.shifty	= (flip_y ? -1:1) * this.shifty;

			for( int i=0; i<l; i++) {
				AFrm2[i]	= AFrm[i].cpFlip( Sq, flip_x, flip_y);
			}

			return Sq;
		}



		/** uint シーケンスバイトサイズ, PxlSq.readFromBytes */
		public bool readFromBytes( ByteArray BaBase) {
			// The header sits in a length-prefixed block; the frames follow it directly in BaBase.
			ByteArray BaAIM		= new ByteArray();
			uint len			= BaBase.readUnsignedInt();
			BaBase.readBytes( BaAIM, 0, len);

			int i, _l;
			try {
				int vers	= BaAIM.readByte();
				width		= BaAIM.readUShort();
				height		= BaAIM.readUShort();
				bodyx		= BaAIM.readShort();
				bodyy		= BaAIM.readShort();
				shiftx		= BaAIM.readShort();
				shifty		= BaAIM.readShort();
				loop_to		= BaAIM.readShort();

				i			= BaAIM.readUShort();  // frame/snd数
				if(i>0) {
					Aframe_snd	= new string[i];
					for(_l=0; _l<i; _l++) Aframe_snd[_l] = BaAIM.readString();
				}
			}catch(Exception e) {
				throw new Exception("Error in loading PxlSeuence " + ToString() + ":" + e.Message);
			}

			int fc = BaBase.readUShort();
			Array.Resize< PxlFrame>( ref AFrm, fc);
			int j=0;
			for(i=0; i<fc; i++) {
				// A frame that fails to load leaves j unchanged, so the next frame overwrites its
				// slot. Only loaded frames raise the character's frame_count.
				PxlFrame F = AFrm[j] = new PxlFrame(this);
				if(F.readFromBytes( BaBase)) {
					j++;
					pChar.frame_count ++;
				}
			}

			fc = j;
			Array.Resize< PxlFrame>( ref AFrm, j);
			// Sound names are resized to the kept frame count, truncating or padding with nulls.
			if(Aframe_snd != null) Array.Resize< string>( ref Aframe_snd, fc);

			// The loop point is capped at the last kept frame index.
			loop_to	= MathUtil.Min( fc-1, loop_to);

			// False when no frame loaded, which makes PxlPose discard the sequence.
			return (fc>0);
		}

		/**指定した*Frame*を探し出し Indexを返す*/
		public int IndexOf( PxlFrame F) {

			int _l = countFrames();
			for (int i=0;i<_l; i++) {
				if ( AFrm[i] == F) return i;
			}
			return -1;
		}

		public override string ToString() {
			return "." + this.pPose.title + "@" + this.aim;
		}
	}
}
