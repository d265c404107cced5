/*
 * COM-visible enum of five members numbered 0 through 4, returned by QPI.VL.
 */
using System.Runtime.InteropServices;
namespace A
{
	[ComVisible(true)]
	public enum VPI
	{
		I,
		Z,
		DL,
		LL,
		WL
	}
}
