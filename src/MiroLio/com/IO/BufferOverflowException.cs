/*
 * Declares BufferOverflowException, an IOException that takes only a message.
 */
using System.IO;

namespace MiroLio.com.IO
{
	public class BufferOverflowException : IOException { public BufferOverflowException(string message) : base(message) { } }
}
