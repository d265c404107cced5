/*
 * Interface whose one method produces a Stream from a WXI item and a string.
 */
using System.IO;

namespace A
{
	public interface QJI
	{
		Stream I(WXI item, string value);
	}
}
