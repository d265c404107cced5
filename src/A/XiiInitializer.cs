/*
 * Resets the caller's XII variable to default(XII) through its ref parameter.
 */
namespace A
{
	internal sealed class XiiInitializer
	{
		internal static void Reset(ref XII value)
		{
			value = default(XII);
		}
	}
}
