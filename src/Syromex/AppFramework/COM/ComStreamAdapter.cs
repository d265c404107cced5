/*
 * Wraps a .NET Stream so COM code can use it as an IStream, forwarding reads, writes, seeks,
 * flushes and resizing to the wrapped stream. Every IStream method that uses the stream, except
 * Stat, locks on the stream object. When the stream implements IMemoryAccessStream, the
 * pointer-based Read and Write go straight to it; otherwise they copy through a managed array. The
 * owned flag decides whether disposal closes the stream, and disposal clears the reference either
 * way.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Runtime.InteropServices.ComTypes;


namespace Syromex.AppFramework.COM
{
	public class ComStreamAdapter : IStream, IDisposable
	{
		protected Stream dataStream;

		/// <summary>
		/// Set once in the constructor; null when the wrapped stream does not implement
		/// IMemoryAccessStream.
		/// </summary>
		private IMemoryAccessStream fastStream;

		/// <summary>
		/// When true, Dispose closes the wrapped stream; the file-name constructor and factory
		/// methods set it because the adapter opened the file itself.
		/// </summary>
		private bool owned;

		public ComStreamAdapter(Stream dataStream) : this(dataStream, false)
		{
		}

		public ComStreamAdapter(Stream dataStream, bool owned)
		{
			if (dataStream == null)
			{
				throw new ArgumentNullException("dataStream");
			}
			this.dataStream = dataStream;
			this.fastStream = (dataStream as IMemoryAccessStream);
			this.owned = owned;
		}

		public ComStreamAdapter(string fileName) : this(File.OpenRead(fileName), true)
		{
		}

		~ComStreamAdapter()
		{
			this.Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Only an owned stream is closed, and the reference is cleared on both the finalizer and
		/// explicit paths, so a second Dispose leaves the stream alone.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (this.owned && this.dataStream != null)
			{
				this.dataStream.Close();
			}
			this.dataStream = null;
		}

		public static ComStreamAdapter Create(string fileName)
		{
			return new ComStreamAdapter(File.Create(fileName), true);
		}

		public static ComStreamAdapter Open(string fileName)
		{
			return new ComStreamAdapter(File.OpenRead(fileName), true);
		}

		/// <summary>
		/// Passes the address of a local long as the COM new-position pointer, so the result comes
		/// back as a return value; a null stream yields 0.
		/// </summary>
		public static unsafe long SeekStream(IStream stream, long offset, SeekOrigin origin)
		{
			if (stream == null)
			{
				return 0L;
			}
			long value;
			IntPtr plibNewPosition = (IntPtr)(void*)(&value);
			stream.Seek(offset, (int)origin, plibNewPosition);
			return value;
		}

		public void Clone(out IStream ppstm)
		{
			ppstm = null;
			throw new NotSupportedException();
		}

		public void Commit(int grfCommitFlags)
		{
			lock (this.dataStream)
			{
				this.dataStream.Flush();
			}
		}

		public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
		{
			lock (this.dataStream)
			{
				int bufferSize = 4096;
				byte[] buffer = new byte[bufferSize];
				long totalCopied = 0L;
				// Copies in chunks of at most 4096 bytes; for cb = 10000 the reads request 4096,
				// 4096 and 1808. A zero-byte read ends the copy early.
				while (totalCopied < cb)
				{
					int n = bufferSize;
					if (totalCopied + (long)n > cb)
					{
						n = (int)(cb - totalCopied);
					}
					int bytesRead = this.Read(buffer, n);
					if (bytesRead == 0)
					{
						break;
					}
					IntPtr zero = IntPtr.Zero;
					pstm.Write(buffer, bytesRead, zero);
					totalCopied += (long)bytesRead;
				}
				// Both counters get the same total, since every byte read is handed to the target
				// Write.
				if (pcbRead != IntPtr.Zero)
				{
					Marshal.WriteInt64(pcbRead, totalCopied);
				}
				if (pcbWritten != IntPtr.Zero)
				{
					Marshal.WriteInt64(pcbWritten, totalCopied);
				}
			}
		}

		public Stream GetDataStream()
		{
			return this.dataStream;
		}

		public void LockRegion(long libOffset, long cb, int dwLockType)
		{
		}

		public void Read(byte[] buffer, int length, IntPtr pcbRead)
		{
			lock (this.dataStream)
			{
				// COM expects a 32-bit count here.
				int value = this.dataStream.Read(buffer, 0, length);
				if (pcbRead != IntPtr.Zero)
				{
					Marshal.WriteInt32(pcbRead, value);
				}
			}
		}

		public int Read(byte[] buffer, int length)
		{
			int result;
			lock (this.dataStream)
			{
				result = this.dataStream.Read(buffer, 0, length);
			}
			return result;
		}

		public void Revert()
		{
			throw new NotSupportedException();
		}

		public void Seek(long offset, int origin, IntPtr plibNewPosition)
		{
			lock (this.dataStream)
			{
				this.dataStream.Seek(offset, (SeekOrigin)origin);
				if (plibNewPosition != IntPtr.Zero)
				{
					Marshal.WriteInt64(plibNewPosition, this.dataStream.Position);
				}
			}
		}

		public void SetSize(long value)
		{
			lock (this.dataStream)
			{
				this.dataStream.SetLength(value);
			}
		}

		public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pstatstg, int grfStatFlag)
		{
			pstatstg = default(System.Runtime.InteropServices.ComTypes.STATSTG);
			pstatstg.type = 2;
			pstatstg.cbSize = this.dataStream.Length;
			pstatstg.grfLocksSupported = 2;
		}

		public void UnlockRegion(long libOffset, long cb, int dwLockType)
		{
		}

		public void Write(byte[] buffer, int length, IntPtr pcbWritten)
		{
			lock (this.dataStream)
			{
				this.dataStream.Write(buffer, 0, length);
				if (pcbWritten != IntPtr.Zero)
				{
					// Reports the requested length, since Stream.Write returns no count.
					Marshal.WriteInt32(pcbWritten, length);
				}
			}
		}
		public int Read(IntPtr buf, int len)
		{
			if (this.fastStream != null)
			{
				return this.fastStream.Read(buf, len);
			}
			// Reads into a temporary array, then copies only the bytes actually read to the
			// pointer.
			byte[] buffer = new byte[len];
			int bytesRead = this.dataStream.Read(buffer, 0, len);
			Marshal.Copy(buffer, 0, buf, bytesRead);
			return bytesRead;
		}

		public int Write(IntPtr buf, int len)
		{
			if (this.fastStream != null)
			{
				return this.fastStream.Write(buf, len);
			}
			byte[] buffer = new byte[len];
			Marshal.Copy(buf, buffer, 0, len);
			this.dataStream.Write(buffer, 0, len);
			return len;
		}
		/// <summary>
		/// A target before the start leaves the position unchanged and returns it: at position 10,
		/// Current with -15 returns 10 without seeking. Origins past End also return the current
		/// position.
		/// </summary>
		public long Seek(long dlibMove, SeekOrigin dwOrigin)
		{
			switch (dwOrigin)
			{
			case SeekOrigin.Begin:
				if (dlibMove < 0L)
				{
					return this.dataStream.Position;
				}
				break;
			case SeekOrigin.Current:
				if (this.dataStream.Position + dlibMove < 0L)
				{
					return this.dataStream.Position;
				}
				break;
			case SeekOrigin.End:
				if (this.dataStream.Length + dlibMove < 0L)
				{
					return this.dataStream.Position;
				}
				break;
			}
			if (dwOrigin <= SeekOrigin.End)
			{
				return this.dataStream.Seek(dlibMove, dwOrigin);
			}
			return this.dataStream.Position;
		}
	}
}
