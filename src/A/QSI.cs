using System;
namespace A
{
	/// <summary>
	/// BL equals 17, which is Z and QL together, and VL equals 31, which is every bit from Z
	/// through QL, so HasFlag(BL) is true only when both bits are set.
	/// </summary>
	[Flags]
	public enum QSI
	{
		I = 0,
		Z = 1,
		DL = 2,
		LL = 4,
		WL = 8,
		QL = 16,
		BL = 17,
		VL = 31
	}
}
