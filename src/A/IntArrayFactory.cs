/*
 * Allocates a zero-filled int array; a negative length throws OverflowException.
 */
namespace A
{
	internal sealed class IntArrayFactory
	{
		internal static int[] Create(int length)
		{
			return new int[length];
		}
	}
}
