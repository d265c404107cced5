/*
 * Dual COM interface that joins IAsyncResult and the WPI events with read-only state, including a
 * VPI, an RPI and an exception, as well as a void JL call, two AL overloads (one of them taking an
 * int timeout) and HL, which returns an IPI.
 */
using System;
using System.Runtime.InteropServices;
namespace A
{
	[ComVisible(true), Guid("94D4A8CF-B806-4FBD-89F6-DADCC1D92D4C"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface QPI : IAsyncResult, WPI
	{
		VPI VL { get; }
		bool OL { get; }
		bool PL { get; }
		object SL { get; }
		int XL { get; }
		string NL { get; }
		Exception IL { get; }
		void JL();
		bool AL();
		bool AL(int timeout);
        RPI TL { get; }
		IPI HL();
	}
}
