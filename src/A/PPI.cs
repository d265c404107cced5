/*
 * Dual COM interface whose only member is one boolean property that can be both read and written.
 */
using System;
using System.Runtime.InteropServices;
namespace A
{
	[ComVisible(true), InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("F0E19E7E-F1A4-4FF7-AE31-99E1D0D4A0DF")]
	public interface PPI
	{
		bool I { get; set; }
	}
}
