/*
 * Allocates a KeySizes array whose elements all start as null.
 */
using System.Security.Cryptography;
namespace A
{
	internal sealed class KeySizesArrayFactory
	{
		internal static KeySizes[] Create(int length)
		{
			return new KeySizes[length];
		}
	}
}
