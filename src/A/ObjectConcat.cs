/*
 * Joins the string forms of two objects; string.Concat treats null as empty.
 */
namespace A
{
	internal sealed class ObjectConcat
	{
		internal static string Concat(object first, object second)
		{
			return string.Concat(first, second);
		}
	}
}
