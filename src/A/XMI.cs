/*
 * Wraps another stream and forwards every Stream member to it. It adds QL and LL(int) to read and
 * write 32-bit values least significant byte first. LL(bool) decides whether Dispose also disposes
 * the wrapped stream.
 */
using System.IO;

namespace A
{
    /// <summary>
    /// Reads and writes little-endian values over another stream, which it closes when it owns it.
    /// </summary>
    public class XMI : Stream
    {
        private Stream stream;
        /// <summary>
        /// Defaults to true: disposing closes the wrapped stream unless LL(false) was called.
        /// </summary>
        private bool isOwner = true;

        public XMI(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// Sets whether disposing this also closes the underlying stream.
        /// </summary>
        public void LL(bool isOwner)
        {
            this.isOwner = isOwner;
        }

        /// <summary>
        /// Reads a little-endian 32-bit value.
        /// </summary>
        public int QL()
        {
            int result = 0;
            for (int i = 0; i < 4; i++)
            {
                int value = this.stream.ReadByte();
                // ReadByte gives -1 at the end of the stream. Bytes read before the missing one
                // stay consumed.
                if (value < 0)
                {
                    throw new EndOfStreamException();
                }
                // Example: bytes 78 56 34 12 give 0x12345678. Four 0xFF bytes give -1, because the
                // last shift can set the sign bit.
                result |= value << (8 * i);
            }
            return result;
        }

        /// <summary>
        /// Writes a little-endian 32-bit value.
        /// </summary>
        public void LL(int value)
        {
            for (int i = 0; i < 4; i++)
            {
                // The cast keeps the low eight bits of each shifted value, so -1 writes four 0xFF
                // bytes.
                this.stream.WriteByte((byte)(value >> (8 * i)));
            }
        }

        public override bool CanRead { get { return this.stream.CanRead; } }
        public override bool CanSeek { get { return this.stream.CanSeek; } }
        public override bool CanWrite { get { return this.stream.CanWrite; } }
        public override long Length { get { return this.stream.Length; } }
        public override long Position
        {
            get { return this.stream.Position; }
            set { this.stream.Position = value; }
        }
        public override void Flush() { this.stream.Flush(); }
        public override int Read(byte[] buffer, int offset, int count) { return this.stream.Read(buffer, offset, count); }
        public override long Seek(long offset, SeekOrigin origin) { return this.stream.Seek(offset, origin); }
        public override void SetLength(long value) { this.stream.SetLength(value); }
        public override void Write(byte[] buffer, int offset, int count) { this.stream.Write(buffer, offset, count); }

        protected override void Dispose(bool disposing)
        {
            Stream inner = this.stream;
            // The field is cleared first, so a second Dispose finds null and does not dispose the
            // wrapped stream again.
            this.stream = null;
            // A finalizer call (disposing false) leaves the wrapped stream untouched.
            if (disposing && this.isOwner && inner != null)
            {
                inner.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
