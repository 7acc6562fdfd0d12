/*
 * Groups up to eight direction sequences indexed by aim, with alias names and end-jump settings.
 * readFromBytes reads a length-prefixed header block, then aim-tagged sequences until a zero byte.
 * If any sequence loads, fillEmptyPose fills the missing directions by mirroring or sharing a
 * neighbour. Two bit masks record how each slot was filled: flip_maked for mirrored copies and
 * copied for shared references. isValidAim and isFlipped read these masks, so frame counting and
 * listing skip borrowed slots.
 */
using System;
using UnityEngine;
using PixelLiner.PixelLinerLib;

namespace PixelLiner {
	public class PxlPose {
		public PxlCharacter pChar;

		public string title;
		public int width;
		public int height;

		public PxlSequence[] ASq;
		public string[] Aalias_to;

		public String end_jump_title;
		public int end_jump_loop_count;

		/// <summary>
		/// Aim bytes are stored offset by this value so that zero can end the list: byte 12 means
		/// aim 2, R.
		/// </summary>
		public const int AIM_BYTE_CAP	= 10;
		public const uint A_L		= 0;
		public const uint A_T		= 1;
		public const uint A_R		= 2;
		public const uint A_B		= 3;
		public const uint A_LT	= 4;
		public const uint A_TR	= 5;
		public const uint A_BL	= 6;
		public const uint A_RB	= 7;
		public const uint AIM_MAX = 8;
		public bool auto_flip = false;
		public bool tetra_pose = false;  // +-

		/// <summary>
		/// Bit masks indexed by aim.
		/// </summary>
		private int flip_maked = 0;
		private int copied = 0;

		public string comment = "";


		public PxlPose( PxlCharacter _pChar) {
			pChar = _pChar;
			ASq	= new PxlSequence[AIM_MAX];
		}

		/**aim, 0=L, 2=R, 1=T, 3=B, 4=LT, 5=TR, 6=BL, 7=RB*/
		public PxlSequence getSequence( int i) {
			return ASq[i];
		}

		public bool readFromBytes( ByteArray Cd) {
			/*
             <size:UnsignedInt> <EBinaryData.PIXEL_POSE
				{data_version: Byte}
				{auto_flip: Boolean}
				{tetra_pose:Boolean}
				{title:UTFString}
				{width:UShort}
				{height:UShort}
				{end_jump_loop_count:UShort}
				{end_jump_title:UTFString}
				{m_alias:UShort}
				{m_alias_to:UTFString}*m
				{AIM_ID:Byte}
					<sequence>
				{0: END_DATA}
			*/

			uint len	= Cd.readUnsignedInt();

			// The header is copied into its own buffer, so Cd moves past the whole block however
			// much of it is parsed, such as the comment field added at version 2.
			ByteArray BaAIM	= new ByteArray();
			Cd.readBytes( BaAIM, 0, len);
			BaAIM.position = 0;

			// 方向転換用データを全部読み込む
			int i;
			int vers;
			try {
				vers = BaAIM.readByte();
				auto_flip		= BaAIM.readBoolean();
				tetra_pose		= BaAIM.readBoolean();
				title			= BaAIM.readString();
				width			= BaAIM.readUShort();
				height			= BaAIM.readUShort();

				end_jump_loop_count		= BaAIM.readUShort();
				end_jump_title			= BaAIM.readString();

				// エイリアス名を受け取る
				int aliases		= BaAIM.readUShort();
				Aalias_to	= new string[aliases];
				for( i = 0; i < aliases; i ++) Aalias_to[i] = BaAIM.readString();

				if(vers>=2) {
					comment = BaAIM.readString();
				}

			}catch(Exception e) {
				throw new Exception("Error in loading PxlSeuence " + ToString() + ":" + e.Message);
			}

			int aim			= 0;
			bool R_success	= false;

			while((aim = Cd.readByte()) != 0) {
				aim	-= PxlPose.AIM_BYTE_CAP;

				PxlSequence Sq	= new PxlSequence( this, aim);
				// The sequence is read before the aim is checked, so an invalid aim still consumes
				// its bytes and the stream stays aligned.
				if( Sq.readFromBytes( Cd) && CAim.valid(aim)) {
					ASq[ aim] = Sq;
					R_success = true;
				}
			}
			if(R_success) {
				fillEmptyPose();
			}


			return R_success;
		}

		public string[] getAliasNameArray() {
			return Aalias_to;
		}


		// Null の Pose を 周りの Pose で埋める
		public int fillEmptyPose() {
			// The character-level autoFlipX forces mirroring on.
			if(pChar.autoFlipX) auto_flip = true;

			uint aim;
			// i becomes the first filled slot; at least one slot must be filled, or the fallbacks
			// index ASq[-1].
			int i = -1;
			for( aim=0; aim<AIM_MAX; aim++) {
				if ( ASq[ aim] != null) { i=(int)aim; break; }
			}

			int r = 0;
			for( aim=0; aim<AIM_MAX; aim++) {
				if(ASq[aim] == null) {
					// Mirroring pass: each side or diagonal tries its horizontal mirror first,
					// then two fallbacks. T and B are never mirrored, and slots already marked
					// copied are skipped.
					if(auto_flip && (copied & (1<<(byte)aim)) == 0) {
						switch(aim) {
						case A_L : if(ASq[A_R] != null) cpFlip( aim, ASq[A_R],true,false);
							else if(ASq[A_RB] != null) cpFlip( aim, ASq[A_RB],true,false);
							else if(ASq[A_TR] != null) cpFlip( aim, ASq[A_TR],true,false);
							break;
						case A_R : if(ASq[A_L] != null) cpFlip( aim, ASq[A_L],true,false);
							else if(ASq[A_BL] != null) cpFlip( aim, ASq[A_BL],true,false);
							else if(ASq[A_LT] != null) cpFlip( aim, ASq[A_LT],true,false);
							break;
						case A_LT: if(ASq[A_TR] != null) cpFlip( aim, ASq[A_TR],true,false);
							else if(ASq[A_R] != null) cpFlip( aim, ASq[A_R],true,false);
							else if(ASq[A_RB] != null) cpFlip( aim, ASq[A_RB],true,false);
							break;
						case A_TR: if(ASq[A_LT] != null) cpFlip( aim, ASq[A_LT],true,false);
							else if(ASq[A_L] != null) cpFlip( aim, ASq[A_L],true,false);
							else if(ASq[A_BL] != null) cpFlip( aim, ASq[A_BL],true,false);
							break;
						case A_BL: if(ASq[A_RB] != null) cpFlip( aim, ASq[A_RB],true,false);
							else if(ASq[A_R] != null) cpFlip( aim, ASq[A_R],true,false);
							else if(ASq[A_TR] != null) cpFlip( aim, ASq[A_TR],true,false);
							break;
						case A_RB: if(ASq[A_BL] != null) cpFlip( aim, ASq[A_BL],true,false);
							else if(ASq[A_L] != null) cpFlip( aim, ASq[A_L],true,false);
							else if(ASq[A_LT] != null) cpFlip( aim, ASq[A_LT],true,false);
							break;
						}
					}
				}
				// r counts the slots filled after mirroring, before any sharing.
				r +=  ASq[aim] == null ? 0 : 1;
			}

			// Null の補填
			for( aim=0; aim<AIM_MAX; aim++) {
				if(ASq[aim] == null ) {
					int T	= CAim._YD( (int)aim, 1);
					for(int ac =0; ac<2 && ASq[aim]==null; ac++) {
						switch( aim) {
							default:
								for(int i2=0; i2<3; i2++) {
									int LT;
									if(i2 == 1) {
										if(T==0) LT = 1;
										else LT=0;
									}else if(i2 == 2) {
										if(T==0) LT = -1;
										else LT=-T;
									}else LT=T;


									int m	= (int)CAim.get_aim_r( 0,0, CAim._XD( (int)aim, 1), LT);
									if(ac==0 && (!isValidAim( m) || isFlipped( m))) continue;

									if( ASq[m] != null) {
										ASq[ aim ] =  ASq[ m ];
										copied |= (1<<(byte)aim);
										break;
									}
								}
								break;
							case A_T: case A_B:
								for(int lr =0; lr<2; lr++) {
									int v = (int)CAim.get_aim_r( 0,0, lr == 0 ? -1 : 1, T);
									if(ac==0 && (!isValidAim( v) || isFlipped( v))) continue;

									if( ASq[v] != null) {
										ASq[ aim] = ASq[ v ];
										copied |= (1<<(byte)aim);
										break;
									}
								}
								break;
						}
					}

					// 見つからなかった場合
					if( ASq[aim] == null) {
						ASq[ aim ] = ASq[i];
						copied |= (1<<(byte)aim);
					}
				}
			}


			// Null の埋め残しがあった場合, 初期 Pose の Sequence で全てを埋める
			for( aim=0; aim<AIM_MAX; aim++) {
				if(ASq[aim] == null ) {
					ASq[aim] = ASq[i];
					copied |= (1<<(byte)aim);
				}
			}

			// Returns the count taken after mirroring, not the final count.
			return r;
		}


		// 反転した PxlSequence を得る
		private void cpFlip( uint aim_i, PxlSequence Src, bool flip_x=true, bool flip_y=false) {
			flip_maked		|= (1<<(byte)aim_i);
			ASq[ aim_i]		=  Src.cpFlip( (int)aim_i, flip_x, flip_y);
		}


		public bool isValidAim( int _a) {
			// True for filled slots that are not shared references; mirrored slots still pass.
			return ASq[_a] != null && (copied & (1<<(byte)_a)) == 0;
		}

		public int getAim( PxlSequence Sq)
		{
			for( int i=0; i < AIM_MAX; i++) {
				if( ASq[i] == Sq)
					return i;
			}
			return -1;
		}


		public bool isFlipped( int i) {
			return (flip_maked & (1<<(byte)i)) > 0;
		}

		/** Cs に この Pose で使用する画像の、Frame 配列を入れる */
		public int ListupFrames( PxlFrame[] _AFrame, int j, bool include_flip=false) {
			for( int i=0; i < AIM_MAX; i++) {
				if(isValidAim(i))
				if(include_flip || !isFlipped(i)) {
					j = ASq[i].ListupFrames( _AFrame, j);
				}
			}
			return j;
		}

		/** 
		 * このポーズ数で使う画像枚数はすくなくとも、Framesの合計値
		 */
		public int countFrames( bool include_flip=false) {
			int count = 0;
			for( int i=0; i < AIM_MAX; i++) {
				if(isValidAim(i))
				if(include_flip || !isFlipped(i)) {
					count += ASq[i].countFrames();
				}
			}
			return count;
		}

		public override string ToString() {
			return "[" + pChar.title + "]." + this.title;
		}
	}
}
