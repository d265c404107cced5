/*
 * Bridges managed streams and COM IStream in both directions, and adds a buffered reader.
 * ComStreamHelper gives an IStream Stream-like queries, reads and chunked copies into a Stream or
 * a new file, and checks the arguments before any copy starts. ComStream implements IStream over a
 * Stream, locking on the wrapped stream for most calls, and closes that stream on dispose only
 * when it owns it. InputBuffer refills a byte array from a Stream and can pass the bytes through
 * an ICryptoTransform. It serves them as raw or transformed slices or as little-endian integers,
 * and tracks unread bytes in Available.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security.Cryptography;

namespace A
{
	[UOI]
	public static class ComStreamHelper
	{
		/// <summary>
		/// Default chunk size for the CopyTo and BeginCopyTo overloads that take no buffer size.
		/// </summary>
		public const int DefaultCopyBufferSize = 81920;

		/// <summary>
		/// Finds the length with three seeks. Origin 1 (current) with offset 0 records the
		/// position, origin 2 (end) yields the length, and origin 0 (start) puts the stream back
		/// where it was, so the caller sees no change in position. Each Seek gets the address of a
		/// local through MHI.I to receive the resulting position.
		/// </summary>
		[UOI]
		public unsafe static long GetLength(IStream stream)
		{
			long position;
			stream.Seek(0L, 1, MHI.I((void*)(&position)));
			long length;
			stream.Seek(0L, 2, MHI.I((void*)(&length)));
			long restored;
			stream.Seek(position, 0, MHI.I((void*)(&restored)));
			return length;
		}

		/// <summary>
		/// A zero-offset seek from the current position reports the position without moving it.
		/// </summary>
		[UOI]
		public unsafe static long GetPosition(IStream stream)
		{
			long position;
			stream.Seek(0L, 1, MHI.I((void*)(&position)));
			return position;
		}

		[UOI]
		public static bool CanRead(IStream stream)
		{
			return !(stream == OZI.I);
		}

		[UOI]
		public static bool CanWrite(IStream stream)
		{
			return !(stream == OZI.I);
		}

		[UOI]
		public static bool CanSeek(IStream stream)
		{
			return !(stream == OZI.I);
		}

		/// <summary>
		/// IStream.Read has no offset parameter and fills from the start of the array it is given.
		/// A nonzero offset therefore goes through a temporary array of count bytes, and only the
		/// bytes actually read are copied over. For example, offset 10 with count 100 and 40 bytes
		/// read copies 40 bytes into buffer[10..49].
		/// </summary>
		[UOI]
		public unsafe static int Read(IStream stream, byte[] buffer, int offset, int count)
		{
			int bytesRead;
			if (offset == 0)
			{
				stream.Read(buffer, count, MHI.I((void*)(&bytesRead)));
				return bytesRead;
			}
			byte[] temp = ByteArrayFactory.Create(count);
			stream.Read(temp, count, MHI.I((void*)(&bytesRead)));
			Buffer.BlockCopy(temp, 0, buffer, offset, bytesRead);
			return bytesRead;
		}

		[UOI]
		public static void CopyTo(IStream source, Stream destination)
		{
			ComStreamHelper.CopyTo(source, destination, 81920);
		}

		[UOI]
		public static void CopyTo(IStream source, string path, int bufferSize)
		{
			Stream file = File.Create(path);
			try
			{
				ComStreamHelper.CopyTo(source, file);
			}
			finally
			{
				if (file != null)
				{
					file.Dispose();
				}
			}
		}

		/// <summary>
		/// The checks run in a fixed order before any data moves: buffer size, null destination,
		/// disposed state of each side, then read and write capability. InternalCopyTo starts only
		/// after all of them pass.
		/// </summary>
		[UOI]
		public static void CopyTo(IStream source, Stream destination, int bufferSize)
		{
			if (bufferSize <= 0)
			{
				throw new ArgumentOutOfRangeException(NAI.I(2316), NAI.I(4185));
			}
			if (destination == null)
			{
				throw new ArgumentNullException(NAI.I(813));
			}
			if (!ComStreamHelper.CanRead(source) && !ComStreamHelper.CanWrite(source))
			{
				throw new ObjectDisposedException(NAI.I(4109), NAI.I(4019));
			}
			if (!destination.CanRead && !destination.CanWrite)
			{
				throw new ObjectDisposedException(NAI.I(813), NAI.I(4019));
			}
			if (!ComStreamHelper.CanRead(source))
			{
				throw new NotSupportedException(NAI.I(4122));
			}
			if (!destination.CanWrite)
			{
				throw new NotSupportedException(NAI.I(4046));
			}
			ComStreamHelper.InternalCopyTo(source, destination, bufferSize);
		}

		/// <summary>
		/// Reuses one buffer of bufferSize bytes and writes each chunk as it arrives, stopping at
		/// the first read that returns 0. A short read just gives a shorter write. With 81920 and a
		/// 200000-byte source where each read fills the buffer, the writes are 81920, 81920 and
		/// 38160 bytes.
		/// </summary>
		private static void InternalCopyTo(IStream source, Stream destination, int bufferSize)
		{
			byte[] buffer = ByteArrayFactory.Create(bufferSize);
			int bytesRead;
			while ((bytesRead = ComStreamHelper.Read(source, buffer, 0, bufferSize)) > 0)
			{
				destination.Write(buffer, 0, bytesRead);
			}
		}

		[UOI]
		public static TPI BeginCopyTo(IStream source, Stream destination)
		{
			return ComStreamHelper.BeginCopyTo(source, destination, 81920);
		}

		[UOI]
		public static TPI BeginCopyTo(IStream source, string path, int bufferSize)
		{
			return ComStreamHelper.BeginCopyTo(source, path, bufferSize, null, JAI.I);
		}

		/// <summary>
		/// Runs the same checks as the synchronous copy, with path in place of the destination
		/// stream. It then hands all the arguments to a new CNI and returns it as the TPI.
		/// </summary>
		[UOI]
		public static TPI BeginCopyTo(IStream source, string path, int bufferSize, NPI callback, object state)
		{
			if (bufferSize <= 0)
			{
				throw new ArgumentOutOfRangeException(NAI.I(2316), NAI.I(4185));
			}
			if (path == null)
			{
				throw new ArgumentNullException(NAI.I(4250));
			}
			if (!ComStreamHelper.CanRead(source) && !ComStreamHelper.CanWrite(source))
			{
				throw new ObjectDisposedException(NAI.I(4109), NAI.I(4019));
			}
			if (!ComStreamHelper.CanRead(source))
			{
				throw new NotSupportedException(NAI.I(4122));
			}
			return new CNI(source, path, bufferSize, callback, state);
		}

		[UOI]
		public static TPI BeginCopyTo(IStream source, Stream destination, NPI callback, object state)
		{
			return ComStreamHelper.BeginCopyTo(source, destination, 81920, callback, state);
		}

		[UOI]
		public static TPI BeginCopyTo(IStream source, Stream destination, int bufferSize)
		{
			return ComStreamHelper.BeginCopyTo(source, destination, 81920, null, JAI.I);
		}

		/// <summary>
		/// Uses the same checks as CopyTo(IStream, Stream, int), then passes the arguments to a new
		/// FNI instead of copying here.
		/// </summary>
		[UOI]
		public static TPI BeginCopyTo(IStream source, Stream destination, int bufferSize, NPI callback, object state)
		{
			if (bufferSize <= 0)
			{
				throw new ArgumentOutOfRangeException(NAI.I(2316), NAI.I(4185));
			}
			if (destination == null)
			{
				throw new ArgumentNullException(NAI.I(813));
			}
			if (!ComStreamHelper.CanRead(source) && !ComStreamHelper.CanWrite(source))
			{
				throw new ObjectDisposedException(NAI.I(4109), NAI.I(4019));
			}
			if (!destination.CanRead && !destination.CanWrite)
			{
				throw new ObjectDisposedException(NAI.I(813), NAI.I(4019));
			}
			if (!ComStreamHelper.CanRead(source))
			{
				throw new NotSupportedException(NAI.I(4122));
			}
			if (!destination.CanWrite)
			{
				throw new NotSupportedException(NAI.I(4046));
			}
			return new FNI(source, destination, bufferSize, callback, state);
		}
	}
	public class ComStream : IStream, IDisposable
	{
		/// <summary>
		/// The IStream methods below lock on this stream object, so calls made at the same time on
		/// one ComStream run one after another.
		/// </summary>
		protected Stream baseStream;

		/// <summary>
		/// Set from HZI.I at construction. When it is not null, ReadToPointer and WriteFromPointer
		/// hand the work to it instead of copying through a managed array.
		/// </summary>
		private UNI unmanagedAccess;

		/// <summary>
		/// When true, Dispose closes baseStream; otherwise the caller keeps ownership of it.
		/// </summary>
		private bool ownsStream;

		public ComStream(Stream stream) : this(stream, false)
		{
		}

		public ComStream(Stream stream, bool ownsStream)
		{
			if (stream == null)
			{
				throw new ArgumentNullException(NAI.I(9099));
			}
			this.baseStream = stream;
			this.unmanagedAccess = HZI.I(stream);
			this.ownsStream = ownsStream;
		}

		/// <summary>
		/// Opens the file read-only and takes ownership, so disposing this ComStream closes the
		/// file.
		/// </summary>
		public ComStream(string path) : this((Stream)File.OpenRead(path), true)
		{
		}

		~ComStream()
		{
			this.Dispose(false);
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Both the explicit Dispose and the finalizer come here. The wrapped stream is closed only
		/// if it is owned, and the field is then replaced with IZI.I.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (this.ownsStream && this.baseStream != null)
			{
				this.baseStream.Close();
			}
			this.baseStream = IZI.I;
		}

		public static ComStream Create(string path)
		{
			return new ComStream(File.Create(path), true);
		}

		public static ComStream Open(string path)
		{
			return new ComStream(File.OpenRead(path), true);
		}

		/// <summary>
		/// Takes a SeekOrigin and passes its integer value as the COM origin. A null stream returns
		/// 0 without seeking.
		/// </summary>
		public unsafe static long SeekStream(IStream stream, long offset, SeekOrigin origin)
		{
			if (stream != null)
			{
				long result;
				nint newPosition = MHI.I((void*)(&result));
				stream.Seek(offset, (int)origin, newPosition);
				return result;
			}
			return 0L;
		}

		public void Clone(out IStream clone)
		{
			clone = null;
			throw new NotSupportedException();
		}

		public void Commit(int flags)
		{
			lock (this.baseStream)
			{
				this.baseStream.Flush();
			}
		}

		/// <summary>
		/// Copies up to count bytes in 4096-byte chunks and trims the last chunk to what remains,
		/// so count 10000 reads 4096, 4096, then 1808. A zero-byte read ends the loop early, which
		/// can leave the total below count. The same total is reported for both bytes read and
		/// bytes written.
		/// </summary>
		public void CopyTo(IStream destination, long count, nint bytesReadPointer, nint bytesWrittenPointer)
		{
			lock (this.baseStream)
			{
				int bufferSize = 4096;
				byte[] buffer = ByteArrayFactory.Create(bufferSize);
				long total = 0L;
				while (total < count)
				{
					int toRead = bufferSize;
					if (total + toRead > count)
					{
						toRead = (int)(count - total);
					}
					int bytesRead = this.ReadBuffer(buffer, toRead);
					if (bytesRead == 0)
					{
						break;
					}
					IntPtr written = IntPtr.Zero;
					destination.Write(buffer, bytesRead, written);
					total += bytesRead;
				}
				if (LTI.I(bytesReadPointer, IntPtr.Zero))
				{
					Marshal.WriteInt64(bytesReadPointer, total);
				}
				if (LTI.I(bytesWrittenPointer, IntPtr.Zero))
				{
					Marshal.WriteInt64(bytesWrittenPointer, total);
				}
			}
		}

		public Stream GetBaseStream()
		{
			return this.baseStream;
		}

		public void LockRegion(long offset, long count, int lockType)
		{
		}

		/// <summary>
		/// Reads into buffer starting at index 0 and reports the count as a 32-bit value.
		/// </summary>
		public void Read(byte[] buffer, int count, nint bytesReadPointer)
		{
			lock (this.baseStream)
			{
				long bytesRead = 0L;
				bytesRead = this.baseStream.Read(buffer, 0, count);
				if (LTI.I(bytesReadPointer, IntPtr.Zero))
				{
					Marshal.WriteInt32(bytesReadPointer, (int)bytesRead);
				}
			}
		}

		public int ReadBuffer(byte[] buffer, int count)
		{
			int result;
			lock (this.baseStream)
			{
				result = this.baseStream.Read(buffer, 0, count);
			}
			return result;
		}

		public void Revert()
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// The value written back is baseStream.Position read after the seek, stored as a 64-bit
		/// value.
		/// </summary>
		public void Seek(long offset, int origin, nint newPositionPointer)
		{
			lock (this.baseStream)
			{
				long position = this.baseStream.Seek(offset, (SeekOrigin)origin);
				if (LTI.I(newPositionPointer, IntPtr.Zero))
				{
					Marshal.WriteInt64(newPositionPointer, this.baseStream.Position);
				}
			}
		}

		public void SetSize(long newSize)
		{
			lock (this.baseStream)
			{
				this.baseStream.SetLength(newSize);
			}
		}

		/// <summary>
		/// Starts from a reset structure and fills only the type, size and lock fields. The size is
		/// the wrapped stream's current Length.
		/// </summary>
		public void Stat(out System.Runtime.InteropServices.ComTypes.STATSTG statistics, int flags)
		{
			StatstgInitializer.Reset(out statistics);
			statistics.type = 2;
			statistics.cbSize = this.baseStream.Length;
			statistics.grfLocksSupported = 2;
		}

		public void UnlockRegion(long offset, long count, int lockType)
		{
		}

		/// <summary>
		/// Reports count as written, because Stream.Write either writes every byte or throws.
		/// </summary>
		public void Write(byte[] buffer, int count, nint bytesWrittenPointer)
		{
			lock (this.baseStream)
			{
				this.baseStream.Write(buffer, 0, count);
				if (LTI.I(bytesWrittenPointer, IntPtr.Zero))
				{
					Marshal.WriteInt32(bytesWrittenPointer, count);
				}
			}
		}

		/// <summary>
		/// Without unmanagedAccess, the data goes through a new managed array, and only the bytes
		/// actually read are copied to destination.
		/// </summary>
		public int ReadToPointer(nint destination, int count)
		{
			if (this.unmanagedAccess != null)
			{
				return this.unmanagedAccess.I(destination, count);
			}
			byte[] buffer = ByteArrayFactory.Create(count);
			int bytesRead = this.baseStream.Read(buffer, 0, count);
			Marshal.Copy(buffer, 0, destination, bytesRead);
			return bytesRead;
		}

		/// <summary>
		/// The fallback copies all count bytes from source into a managed array, writes them, and
		/// returns count.
		/// </summary>
		public int WriteFromPointer(nint source, int count)
		{
			if (this.unmanagedAccess != null)
			{
				return this.unmanagedAccess.Z(source, count);
			}
			byte[] buffer = ByteArrayFactory.Create(count);
			Marshal.Copy(source, buffer, 0, count);
			this.baseStream.Write(buffer, 0, count);
			return count;
		}

		/// <summary>
		/// Returns the current position without moving when the target would be negative or origin
		/// is beyond End; otherwise it seeks normally. For example, at position 10 with offset -20
		/// from Current, 10 + (-20) is -10, so 10 is returned and the stream stays put.
		/// </summary>
		public long SafeSeek(long offset, SeekOrigin origin)
		{
			switch (origin)
			{
			case SeekOrigin.Begin:
				if (offset < 0)
				{
					return this.baseStream.Position;
				}
				break;
			case SeekOrigin.Current:
				if (this.baseStream.Position + offset < 0)
				{
					return this.baseStream.Position;
				}
				break;
			case SeekOrigin.End:
				if (this.baseStream.Length + offset < 0)
				{
					return this.baseStream.Position;
				}
				break;
			}
			if (origin > SeekOrigin.End)
			{
				return this.baseStream.Position;
			}
			return this.baseStream.Seek(offset, origin);
		}
	}
	public class InputBuffer
	{
		/// <summary>
		/// Bytes held in rawData after the last Fill.
		/// </summary>
		private int rawLength;

		private byte[] rawData;

		private int clearTextLength;

		/// <summary>
		/// Points to the same array as rawData until a transform is set. After that it points to
		/// internalClearText, which is allocated once and reused.
		/// </summary>
		private byte[] clearText;

		private byte[] internalClearText;

		/// <summary>
		/// Unread bytes at the end of the current fill. The next unread byte sits at length minus
		/// available, so a length of 100 with 30 available starts at index 70.
		/// </summary>
		private int available;

		private ICryptoTransform cryptoTransform;

		private Stream inputStream;

		public InputBuffer(Stream stream) : this(stream, 8192)
		{
		}

		/// <summary>
		/// Sizes under 1024 are raised to 1024. The clear-text view starts as the raw array, so
		/// reads work before any transform is set.
		/// </summary>
		public InputBuffer(Stream stream, int bufferSize)
		{
			this.inputStream = stream;
			if (bufferSize < 1024)
			{
				bufferSize = 1024;
			}
			this.rawData = ByteArrayFactory.Create(bufferSize);
			this.clearText = this.rawData;
		}

		public int RawLength
		{
			get
			{
				return this.rawLength;
			}
		}

		public byte[] RawData
		{
			get
			{
				return this.rawData;
			}
		}

		public int ClearTextLength
		{
			get
			{
				return this.clearTextLength;
			}
		}

		public byte[] ClearText
		{
			get
			{
				return this.clearText;
			}
		}

		public int Available
		{
			get
			{
				return this.available;
			}
			set
			{
				this.available = value;
			}
		}

		/// <summary>
		/// Hands the unread tail of the clear text to target.LL and marks it all consumed. With
		/// nothing unread it does nothing.
		/// </summary>
		public void SetInput(NSI target)
		{
			if (this.available > 0)
			{
				target.LL(this.clearText, this.clearTextLength - this.available, this.available);
				this.available = 0;
			}
		}

		/// <summary>
		/// Reads in a loop because a Stream may return fewer bytes than asked. The loop stops once
		/// the count from ITI.I is met or the stream ends. Reaching the end with no bytes read
		/// throws r, while a partial fill is kept. If a transform is set it writes into clearText,
		/// and available restarts at the clear-text length.
		/// </summary>
		public void Fill()
		{
			this.rawLength = 0;
			int toRead = (int)ITI.I(this.rawData);
			while (toRead > 0)
			{
				int count = this.inputStream.Read(this.rawData, this.rawLength, toRead);
				if (count <= 0)
				{
					if (this.rawLength == 0)
					{
						throw new r(NAI.I(9120));
					}
					break;
				}
				this.rawLength += count;
				toRead -= count;
			}
			if (this.cryptoTransform != null)
			{
				this.clearTextLength = this.cryptoTransform.TransformBlock(this.rawData, 0, this.rawLength, this.clearText, 0);
			}
			else
			{
				this.clearTextLength = this.rawLength;
			}
			this.available = this.clearTextLength;
		}

		public int ReadRawBuffer(byte[] buffer)
		{
			return this.ReadRawBuffer(buffer, 0, (int)ITI.I(buffer));
		}

		/// <summary>
		/// Copies length bytes from the raw data and refills whenever the unread part runs out. A
		/// negative length throws before anything is copied.
		/// </summary>
		public int ReadRawBuffer(byte[] outBuffer, int offset, int length)
		{
			if (length < 0)
			{
				throw new ArgumentOutOfRangeException(NAI.I(6168));
			}
			int currentOffset = offset;
			int toCopy = length;
			while (toCopy > 0)
			{
				if (this.available <= 0)
				{
					this.Fill();
					if (this.available <= 0)
					{
						return 0;
					}
				}
				int copied = Math.Min(toCopy, this.available);
				Array.Copy(this.rawData, this.rawLength - this.available, outBuffer, currentOffset, copied);
				currentOffset += copied;
				toCopy -= copied;
				this.available -= copied;
			}
			return length;
		}

		/// <summary>
		/// Works like ReadRawBuffer but copies from clearText, indexing by clearTextLength so the
		/// offsets follow the transformed output.
		/// </summary>
		public int ReadClearTextBuffer(byte[] outBuffer, int offset, int length)
		{
			if (length < 0)
			{
				throw new ArgumentOutOfRangeException(NAI.I(6168));
			}
			int currentOffset = offset;
			int toCopy = length;
			while (toCopy > 0)
			{
				if (this.available <= 0)
				{
					this.Fill();
					if (this.available <= 0)
					{
						return 0;
					}
				}
				int copied = Math.Min(toCopy, this.available);
				Array.Copy(this.clearText, this.clearTextLength - this.available, outBuffer, currentOffset, copied);
				currentOffset += copied;
				toCopy -= copied;
				this.available -= copied;
			}
			return length;
		}

		/// <summary>
		/// Refills when nothing is unread, and throws al if the refill still leaves nothing.
		/// </summary>
		public int ReadLeByte()
		{
			if (this.available <= 0)
			{
				this.Fill();
				if (this.available <= 0)
				{
					throw new al(NAI.I(9149));
				}
			}
			byte result = (byte)(this.rawData[this.rawLength - this.available] & 0xFF);
			this.available--;
			return result;
		}

		/// <summary>
		/// Little-endian, so the first byte read is the low byte. C# evaluates the left operand
		/// first, so bytes 0x34 then 0x12 give 0x1234.
		/// </summary>
		public int ReadLeShort()
		{
			return this.ReadLeByte() | (this.ReadLeByte() << 8);
		}

		public int ReadLeInt()
		{
			return this.ReadLeShort() | (this.ReadLeShort() << 16);
		}

		/// <summary>
		/// The low half is cast to uint so its sign is not extended into the high 32 bits. Without
		/// the cast, an int of -1 would set every high bit and hide the second read.
		/// </summary>
		public long ReadLeLong()
		{
			uint low = (uint)this.ReadLeInt();
			return low | ((long)this.ReadLeInt() << 32);
		}

		/// <summary>
		/// Setting a transform gives clearText its own array, then transforms the still-unread raw
		/// bytes into the same offsets there, so reads continue from the same point in transformed
		/// form. clearTextLength is set equal to rawLength to keep that offset arithmetic aligned.
		/// Clearing the transform points clearText back at rawData.
		/// </summary>
		public ICryptoTransform CryptoTransform
		{
			set
			{
				this.cryptoTransform = value;
				if (value != null)
				{
					if (this.rawData == this.clearText)
					{
						if (this.internalClearText == null)
						{
							this.internalClearText = ByteArrayFactory.Create(this.rawData.Length);
						}
						this.clearText = this.internalClearText;
					}
					this.clearTextLength = this.rawLength;
					if (this.available > 0)
					{
						this.cryptoTransform.TransformBlock(this.rawData, this.rawLength - this.available, this.available, this.clearText, this.rawLength - this.available);
					}
				}
				else
				{
					this.clearText = this.rawData;
					this.clearTextLength = this.rawLength;
				}
			}
		}
	}
}
