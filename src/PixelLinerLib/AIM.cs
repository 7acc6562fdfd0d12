/*
 * Directions: left, top, right, bottom, the four diagonals, and all.
 */
namespace PixelLiner.PixelLinerLib
{
	public enum AIM : uint
	{
		L,
		T,
		R,
		B,
		LT,
		TR,
		BL,
		RB,
		ALL
	}
}
