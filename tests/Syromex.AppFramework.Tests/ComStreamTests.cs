/*
 * Exercises ComStreamAdapter, which exposes a .NET Stream as a COM IStream, through the IStream
 * methods and through the stream helpers that take an IStream. The first test drives Write, Seek,
 * Read, Stat and CopyTo on one MemoryStream. A single unmanaged block receives every out count, so
 * each check reads it right after the call that filled it. The second test copies a large buffer
 * out of an adapter, first directly and then through an AsyncTask.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using Syromex.AppFramework.COM;
using Syromex.AppFramework.Tasks;
using Xunit;

namespace Syromex.AppFramework.Tests
{
    public class ComStreamTests
    {
        [Fact]
        public void AdapterReadsWritesAndSeeksTheStreamThroughIStream()
        {
            MemoryStream memory = new MemoryStream();
            IStream stream = new ComStreamAdapter(memory);
            // Eight bytes because Seek and CopyTo store 64-bit values here, while Write and Read
            // results are read back as 32 bits from the same block.
            IntPtr count = Marshal.AllocHGlobal(8);
            try
            {
                byte[] data = Encoding.ASCII.GetBytes("hello, stream");
                // The byte counts are 32-bit: the four bytes after them stay as they are.
                Marshal.WriteInt32(count, 4, 7);
                stream.Write(data, data.Length, count);
                Assert.Equal(data.Length, Marshal.ReadInt32(count));
                Assert.Equal(7, Marshal.ReadInt32(count, 4));
                Assert.Equal(data, memory.ToArray());

                // "hello, stream" is 13 bytes, so seeking to 7 leaves six: Read only part fills
                // the 32-byte buffer, reports 6 and gives "stream".
                stream.Seek(7, (int)SeekOrigin.Begin, count);
                Assert.Equal(7, Marshal.ReadInt64(count));
                byte[] buffer = new byte[32];
                stream.Read(buffer, buffer.Length, count);
                Assert.Equal("stream", Encoding.ASCII.GetString(buffer, 0, Marshal.ReadInt32(count)));

                // From the end, 13 - 8 = 5, and SeekStream returns that new position.
                Assert.Equal(5, ComStreamAdapter.SeekStream(stream, -8, SeekOrigin.End));
                System.Runtime.InteropServices.ComTypes.STATSTG stat;
                stream.Stat(out stat, 0);
                Assert.Equal(data.Length, stat.cbSize);

                MemoryStream copy = new MemoryStream();
                // From position 5 only 8 of the 100 requested bytes remain (", stream"), so the
                // read count is 8 and Substring(2) drops the comma and space.
                stream.CopyTo(new ComStreamAdapter(copy), 100, IntPtr.Zero, count);
                Assert.Equal("stream", Encoding.ASCII.GetString(copy.ToArray()).Substring(2));
                Assert.Equal(8, Marshal.ReadInt64(count));
            }
            finally
            {
                Marshal.FreeHGlobal(count);
            }
        }

        [Fact]
        public void HelperCopiesFromAnIStreamIntoAStream()
        {
            byte[] data = new byte[100000];
            // A fixed seed keeps the data the same on every run.
            new Random(1).NextBytes(data);
            IStream source = new ComStreamAdapter(new MemoryStream(data));

            MemoryStream target = new MemoryStream();
            source.CopyTo(target);
            Assert.Equal(data, target.ToArray());
            Assert.Equal(data.Length, source.Length());

            // The first copy leaves the source at its end, so it is rewound before the async copy.
            ComStreamAdapter.SeekStream(source, 0, SeekOrigin.Begin);
            MemoryStream asyncTarget = new MemoryStream();
            AsyncTask task = source.CopyToAsync(asyncTarget);
            task.Start();
            Assert.True(task.WaitDone(10000));
            Assert.True(task.IsSuccess);
            Assert.Equal(data, asyncTarget.ToArray());
        }
    }
}
