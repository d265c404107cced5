/*
 * Resets the caller's HandleRef to default, clearing both its wrapper and its handle.
 */
using System.Runtime.InteropServices;
namespace A
{
	internal sealed class HandleRefInitializer
	{
		internal static void Reset(ref HandleRef value)
		{
			value = default(HandleRef);
		}
	}
}
