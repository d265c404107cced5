/*
 * Widens a 32-bit int to a native-sized integer, keeping its sign.
 */
namespace A
{
	internal sealed class IntToIntPtr
	{
		internal static nint Convert(int value)
		{
			return (nint)value;
		}
	}
}
