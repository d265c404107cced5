/*
 * Allocates an object array whose elements all start as null.
 */
namespace A
{
	internal sealed class ObjectArrayFactory
	{
		internal static object[] Create(int length)
		{
			return new object[length];
		}
	}
}
