namespace PixelLiner.PixelLinerLib
{
	/// <summary>
	/// The eight aims as directions: x grows to R, y grows to T, as a layer's y does in the file.
	/// </summary>
	public class CAim
	{
		/** L から RB までの 8 方向か */
		public static bool valid (int aim)
		{
			return aim >= (int)AIM.L && aim < (int)AIM.ALL;
		}

		/** 向きの x 成分 × len */
		public static int _XD (int aim, int len)
		{
			switch ((AIM)aim) {
			case AIM.L: case AIM.LT: case AIM.BL:
				return -len;
			case AIM.R: case AIM.TR: case AIM.RB:
				return len;
			}
			return 0;
		}

		/** 向きの y 成分 × len (T が +) */
		public static int _YD (int aim, int len)
		{
			switch ((AIM)aim) {
			case AIM.T: case AIM.LT: case AIM.TR:
				return len;
			case AIM.B: case AIM.BL: case AIM.RB:
				return -len;
			}
			return 0;
		}

		/// <summary>
		/// The aim whose 45° sector holds the direction from (x0, y0) to (x1, y1); a sector's
		/// bounds lie 22.5° either side of its aim.
		/// </summary>
		public static AIM get_aim_r (float x0, float y0, float x1, float y1)
		{
			float dx = x1 - x0, dy = y1 - y0;
			float ax = MathUtil.Abs (dx), ay = MathUtil.Abs (dy);
			if (ay <= ax * MathUtil.TAN_22_5)
				return dx < 0 ? AIM.L : AIM.R;
			if (ay >= ax * MathUtil.TAN_67_5)
				return dy > 0 ? AIM.T : AIM.B;
			if (dy > 0)
				return dx < 0 ? AIM.LT : AIM.TR;
			return dx < 0 ? AIM.BL : AIM.RB;
		}
	}
}
