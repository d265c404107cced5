/*
 * Values run from 0 to 4; SUCCESSFUL, FAILED and CANCELLED are aliases of Z, DL and WL, so they
 * compare equal to 1, 2 and 4.
 */
using System.Runtime.InteropServices;
namespace A
{
	[ComVisible(true)]
	public enum RPI
	{
		I,
		Z,
		DL,
		LL,
		WL,
		SUCCESSFUL = Z,
		FAILED = DL,
		CANCELLED = WL
	}
}
