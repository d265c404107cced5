/*
 * Interface of two methods, each taking a native-sized handle and an int and returning an int.
 */
using System;
using System.Runtime.InteropServices;

namespace A
{
	public interface UNI
	{
		int I([In] nint handle, [In] int value);
		int Z([In] nint handle, [In] int value);
	}
}
