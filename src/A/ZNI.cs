/*
 * COM-visible enum of five members numbered 0 through 4; TNI events carry it.
 */
using System.Runtime.InteropServices;
namespace A
{
	[ComVisible(true)]
	public enum ZNI
	{
		I,
		Z,
		DL,
		LL,
		WL
	}
}
