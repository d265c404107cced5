using System;
using System.IO;
using A;

namespace renmeRen
{
	/// <summary>
	/// Pro/File-like byte array IO functionality.
	/// </summary>
	public sealed class StreamUtil
	{
		private StreamUtil() { }

		/// <summary>
		/// Utils function that read a fixed-sized packet from a stream.
		/// Blocked until to read a whole packet.
		/// </summary>
		/// <param name="stream">A stream to read packet from.</param>
		/// <param name="buffer">A byte array for destination packet.</param>
		static public void Receive(Stream stream, byte[] buffer)
		{
				Receive(stream, buffer, 0, buffer.Length);
		}
		/// <summary>
		/// Utils function that read a fixed-sized block from a stream into an array
		/// with specified offset and length. Blocked until to read a whole block. 
		/// </summary>
		/// <param name="stream">A stream to read from.</param>
		/// <param name="buffer">Byte array used to receive block.</param>
		/// <param name="offset">Position in the array to start writing at.</param>
		/// <param name="length">Number of bytes to read.</param>
		static public void Receive(Stream stream, byte[] buffer, int offset, int length)
		{
			if (stream == null)
				throw new ArgumentNullException("Stream");
			if (buffer == null)
				throw new ArgumentNullException("Buffer");
			if (offset < 0)
				throw new ArgumentOutOfRangeException("Offset");
			if (offset > buffer.Length)
				throw new ArgumentOutOfRangeException("Offset");
			if (length < 0)
				throw new ArgumentOutOfRangeException("Length");
			if (offset + length > buffer.Length)
				throw new ArgumentOutOfRangeException("Length");

			while (length > 0)
			{
				int i = stream.Read(buffer, offset, length);
				if (i <= 0)
					throw new EndOfStreamException();
				offset += i;
				length -= i;
			}
		}
		/// <summary>
		/// Copies a stream into another one and reports the progress to a callback
		/// at the start, at every elapsed interval and at the end.
		/// </summary>
		static public void Receive(Stream source, Stream target, byte[] buffer, ERI callback, TimeSpan interval, object state, string name)
		{
				if (source == null)
					throw new ArgumentNullException(NAI.I(836));
				if (target == null)
					throw new ArgumentNullException("Target");
				if (buffer == null)
					throw new ArgumentNullException("Buffer");
				if (buffer.Length < 128)
					throw new ArgumentException("Too small", "Buffer");
				if (callback == null)
					throw new ArgumentNullException(NAI.I(849));

				bool flag = true;
				DateTime dateTime = DateTime.Now;
				long i = 0;
				long j = 0;
				bool finished;
				TRI tri;

				if (source.CanSeek)
				{
					j = source.Length - source.Position;
				}

				tri = new TRI(name, i, j);
				callback.Invoke(state, tri);
				finished = false;

				while (flag)
				{
					int count = source.Read(buffer, 0, buffer.Length);
					if (count > 0)
					{
						i += count;
						target.Write(buffer, 0, count);
					}
					else
					{
						target.Flush();
						flag = false;
					}

					if (DateTime.Now - dateTime >= interval)
					{
						finished = i == j;
						dateTime = DateTime.Now;
						tri = new TRI(name, i, j);
						callback.Invoke(state, tri);
						flag = flag && tri.I();
					}
				}

				if (!finished)
				{
					tri = new TRI(name, i, j);
					callback.Invoke(state, tri);
				}
		}
		static public void Receive(Stream source, Stream target, byte[] buffer)
		{
				if (source == null)
					throw new ArgumentNullException(NAI.I(836));
				if (target == null)
					throw new ArgumentNullException("Target");
				if (buffer == null)
					throw new ArgumentNullException("Buffer");
				if (buffer.Length < 128)
					throw new ArgumentException("Too small", "Buffer");
				
				while (true)
				{
					int i = source.Read(buffer, 0, buffer.Length);
					if (i > 0)
					{
						target.Write(buffer, 0, i);
					}
					else
					{
						target.Flush();
						break;
					}
				}
		}
	}
}
