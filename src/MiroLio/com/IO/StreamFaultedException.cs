/*
 * Declares StreamFaultedException, an IOException that takes only a message.
 */
using System.IO;

namespace MiroLio.com.IO
{
	public class StreamFaultedException : IOException { public StreamFaultedException(string message) : base(message) { } }
}
