/*
 * Resets the caller's WSI variable to default(WSI) through its ref parameter.
 */
namespace A
{
	internal sealed class WsiInitializer
	{
		internal static void Reset(ref WSI value)
		{
			value = default(WSI);
		}
	}
}
