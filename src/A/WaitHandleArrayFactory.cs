/*
 * Allocates a WaitHandle array whose elements all start as null.
 */
using System.Threading;
namespace A
{
	internal sealed class WaitHandleArrayFactory
	{
		internal static WaitHandle[] Create(int length)
		{
			return new WaitHandle[length];
		}
	}
}
