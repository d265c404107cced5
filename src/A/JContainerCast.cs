/*
 * Casts an object to Newtonsoft.Json's JContainer; other non-null types throw
 * InvalidCastException.
 */
using global::Newtonsoft.Json;
using global::Newtonsoft.Json.Linq;
namespace A
{
	internal sealed class JContainerCast
	{
		internal static JContainer Cast(object value)
		{
			return (JContainer)value;
		}
	}
}
