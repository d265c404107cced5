using System.IO;

namespace MiroLio.com.IO
{
	/// <summary>
	/// Reads the base stream one buffer at a time and hands each buffer on when flushed.
	/// </summary>
	public class LockedBuffer
	{
		Stream stream;
		byte[] buffer;
		int count;

		public LockedBuffer(Stream stream, int bufSz)
		{
			this.stream = stream;
			buffer = new byte[bufSz];
		}

		/// <summary>
		/// Fills the buffer with the next bytes of the stream; 0 bytes means its end.
		/// </summary>
		public void Finish()
		{
			count = stream.Read(buffer, 0, buffer.Length);
		}

		public void Flush(LengthCalculator target)
		{
			byte[] data = buffer;
			int n = count;
			buffer = new byte[buffer.Length];
			count = 0;
			target.SetInput(data, n);
		}

		/// <summary>
		/// Drops the bytes read and not yet handed on.
		/// </summary>
		public void Flush(TempBuffer part)
		{
			count = 0;
		}
	}
}
