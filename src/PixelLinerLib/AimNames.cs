namespace PixelLiner.PixelLinerLib
{
	/// <summary>
	/// The names of the eight aims in AIM's order, so index i is (AIM)i.
	/// </summary>
	public class AimNames
	{
		public static readonly string[] Astring = { "L", "T", "R", "B", "LT", "TR", "BL", "RB" };
	}
}
