/*
 * Allocates a zero-filled short array; a negative length throws OverflowException.
 */
namespace A
{
	internal sealed class ShortArrayFactory
	{
		internal static short[] Create(int length)
		{
			return new short[length];
		}
	}
}
