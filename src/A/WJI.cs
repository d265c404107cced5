/*
 * Interface with a single method that returns a Stream.
 */
using System.IO;

namespace A
{
	public interface WJI
	{
		Stream I();
	}
}
