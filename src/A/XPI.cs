/*
 * Dual COM interface exposing a read-only int and a read-only untyped object; SPI events carry it
 * as their argument.
 */
using System;
using System.Runtime.InteropServices;
namespace A
{
	[InterfaceType(ComInterfaceType.InterfaceIsDual), ComVisible(true), Guid("114F9434-E2F2-4065-9E3E-E8EEF20C6F1E")]
	public interface XPI
	{
		int I { get; }
		object Z { get; }
	}
}
