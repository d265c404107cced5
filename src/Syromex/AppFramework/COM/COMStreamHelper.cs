/*
 * Extension methods let a COM IStream be measured, read and copied into a .NET Stream or a new
 * file, either synchronously through a buffer loop or through AsyncCopyStreamTask objects. Length
 * and Position query the stream with zero-offset seeks. The Can* helpers only test the reference
 * for null, so checking the source reduces to a null check, while the destination gets real
 * CanRead and CanWrite checks. Synchronous and task copies share one read path: the Read wrapper,
 * called with a start of 0, repeated until it returns 0 bytes or, for tasks, until cancellation or
 * the expected length is reached. AsyncCopyStreamToFile creates the target directory and file
 * inside OnWork, hands the open file to the base copy loop and disposes it afterwards.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

using IntPtr = System.IntPtr;

using Syromex.AppFramework.Common;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.COM
{
    /// <summary>
    /// COMStreamHelper
    /// </summary>
    public static class COMStreamHelper
    {
        /// <summary>
        /// Buffer size used when callers give none: 81920 bytes, that is 80 × 1024.
        /// </summary>
        public const int DefaultBufferSize = 81920; //80k

        #region Count

        /// <summary>
        /// Finds the length with three seeks. A seek of 0 from Current saves the position, a seek
        /// of 0 from End yields the length as the new position, and a seek from Begin returns to
        /// the saved position, so the caller's position is unchanged. Each result is written
        /// through a pointer to a stack local, which is why the method is unsafe.
        /// </summary>
        public static unsafe long Length(this IStream This)
        {
            long curPosition;
            This.Seek(0, (int)SeekOrigin.Current, new IntPtr(&curPosition));
            long length;
            This.Seek(0, (int)SeekOrigin.End, new IntPtr(&length));
            long curPosition2;
            // curPosition2 only receives the restored position and is not read afterwards.
            This.Seek(curPosition, (int)SeekOrigin.Begin, new IntPtr(&curPosition2));
            return length;
        }

        /// <summary>
        /// A zero-byte seek from Current moves nothing and reports the current offset.
        /// </summary>
        public static unsafe long Position(this IStream This)
        {
            long curPosition;
            This.Seek(0, (int)SeekOrigin.Current, new IntPtr(&curPosition));
            return curPosition;
        }

        /// <summary>
        /// Only tests for a null reference; the stream itself is not queried, so any non-null
        /// IStream counts as readable, and CanWrite and CanSeek below work the same way.
        /// </summary>
        public static bool CanRead(this IStream This)
        {
            return This != null;
        }

        public static bool CanWrite(this IStream This)
        {
            return This != null;
        }

        public static bool CanSeek(this IStream This)
        {
            return This != null;
        }

        #endregion

        /// <summary>
        /// I need a StreamHelper.Read(byte[] bytes, int start, int count) because I need to continues read.
        /// The only way I could see to do this was to wrap this method.
        /// </summary>
        public static unsafe int Read(this IStream This, byte[] buffer, int start, int count)
        {
            // When start is 0, count bytes are read straight into the buffer; otherwise count
            // bytes are read into a temporary buffer and copied in at start.
            int cbRead;
            if (start == 0)
            {
                // pcbRead receives the number of bytes actually read, which can be less than count
                // near the end of the stream; 0 means no more data.
                This.Read(buffer, count, new IntPtr(&cbRead));
                return cbRead;
            }

            var buff = new byte[count];
            This.Read(buff, count, new IntPtr(&cbRead));
            // Only the cbRead bytes actually read are copied, so buffer needs room for start +
            // cbRead bytes; e.g. start 10, count 100 and 40 bytes read fill buffer[10] to
            // buffer[49].
            Buffer.BlockCopy(buff, 0, buffer, start, cbRead);
            return cbRead;
        }

        public static void CopyTo(this IStream This, Stream destination)
        {
            CopyTo(This, destination, DefaultBufferSize);
        }

        /// <summary>
        /// Copy the contents of one stream to another.传入绝对路径，所有的文件都复制到指定目录下.
        /// </summary>
        /// <param name="This"></param>
        /// <param name="destinationPath">The full out file label</param>
        /// <param name="bufferSize">Size of the buffer used in the copy operation</param>
        public static void CopyTo(this IStream This, string destinationPath, int bufferSize)
        {
            // File.Create creates or overwrites the file, and the using block closes it after the
            // copy even if copying throws.
            using (Stream destStream = File.Create(destinationPath))
            {
                CopyTo(This, destStream);
            }
        }

        /// <summary>
        /// Copy the contents of one stream to another.
        /// </summary>
        /// <param name="This"></param>
        /// <param name="destination">The stream that is the destination of the copy operation</param>
        /// <param name="bufferSize">Size of the buffer used in the copy operation</param>
        public static void CopyTo(this IStream This, Stream destination, int bufferSize)
        {
            // Checks run in this order, so a non-positive buffer size is reported before a null
            // destination.
            if (bufferSize <= 0)
                throw new ArgumentOutOfRangeException("bufferSize", "Argument Out Of Range NeedPosNum");

            if (destination == null)
                throw new ArgumentNullException("destination");

            // With the Can* helpers, a null source fails here with ObjectDisposedException rather
            // than ArgumentNullException.
            if (!This.CanRead() && !This.CanWrite())
                throw new ObjectDisposedException("Source", "Stream Closed");

            // A destination that can neither read nor write is treated as disposed; one that can
            // only read passes here and fails the later write check with NotSupportedException.
            if (!destination.CanRead && !destination.CanWrite)
                throw new ObjectDisposedException("destination", "Stream Closed");

            if (!This.CanRead())
                throw new NotSupportedException("Not Supported Unreadable Stream");

            if (!destination.CanWrite)
                throw new NotSupportedException("Not Supported Unwritable Stream");

            InternalCopyTo(This, destination, bufferSize);
        }

        /// <summary>
        /// Reads a full buffer each pass and writes only the count returned, so a short last read,
        /// e.g. 1000 bytes into an 81920-byte buffer, writes exactly 1000 bytes; a read of 0 ends
        /// the loop.
        /// </summary>
        private static void InternalCopyTo(IStream sourceStream, Stream destStream, int bufferSize)
        {
            var buffer = new byte[bufferSize];
            int count;
            while ((count = sourceStream.Read(buffer, 0, bufferSize)) > 0)
            {
                destStream.Write(buffer, 0, count);
            }
        }

        /// <summary>
        /// AsyncCopy
        /// </summary>
        public static AsyncTask CopyToAsync(this IStream This, Stream destination)
        {
            return CopyToAsync(This, destination, DefaultBufferSize);
        }

        /// <summary>
        /// AsyncCopyToFile 传入绝对路径，所有的文件都复制到指定目录下
        /// </summary>
        public static AsyncTask CopyToAsync(this IStream This, string destinationPath, int bufferSize)
        {
            return CopyToAsync(This, destinationPath, bufferSize, null, null);
        }

        /// <summary>
        /// AsyncCopyToFile 传入绝对路径，所有的文件都复制到指定目录下
        /// </summary>
        public static AsyncTask CopyToAsync(this IStream This, string destinationPath, int bufferSize,
            AsyncTaskCompletedEventHandler complted, object userState)
        {
            // The destination path is only checked for null here; the task creates the directory
            // and the file when it does its work.
            if (bufferSize <= 0)
                throw new ArgumentOutOfRangeException("bufferSize", "Argument Out Of Range NeedPosNum");

            if (destinationPath == null)
                throw new ArgumentNullException("destinationPath");

            if (!This.CanRead() && !This.CanWrite())
                throw new ObjectDisposedException("Source", "Stream Closed");

            if (!This.CanRead())
                throw new NotSupportedException("Not Supported Unreadable Stream");

            // The copy itself runs in the task's OnWork, and completion is reported through
            // complted with userState.
            var task = new AsyncCopyStreamToFile(This, destinationPath, bufferSize, complted, userState);
            return task;
        }

        /// <summary>
        /// AsyncCopy
        /// </summary>
        public static AsyncTask CopyToAsync(this IStream This, Stream destination, AsyncTaskCompletedEventHandler complted,
            object userState)
        {
            return CopyToAsync(This, destination, DefaultBufferSize, complted, userState);
        }

        /// <summary>
        /// AsyncCopy
        /// </summary>
        public static AsyncTask CopyToAsync(this IStream This, Stream destination, int bufferSize)
        {
            return CopyToAsync(This, destination, DefaultBufferSize, null, null);
        }

        /// <summary>
        /// AsyncCopy
        /// </summary>
        public static AsyncTask CopyToAsync(this IStream This, Stream destination, int bufferSize,
            AsyncTaskCompletedEventHandler complted, object userState)
        {
            if (bufferSize <= 0)
                throw new ArgumentOutOfRangeException("bufferSize", "Argument Out Of Range NeedPosNum");

            if (destination == null)
                throw new ArgumentNullException("destination");

            if (!This.CanRead() && !This.CanWrite())
                throw new ObjectDisposedException("Source", "Stream Closed");

            if (!destination.CanRead && !destination.CanWrite)
                throw new ObjectDisposedException("destination", "Stream Closed");

            if (!This.CanRead())
                throw new NotSupportedException("Not Supported Unreadable Stream");

            if (!destination.CanWrite)
                throw new NotSupportedException("Not Supported Unwritable Stream");

            var task = new AsyncCopyStreamTask(This, destination, bufferSize, complted, userState);
            return task;
        }
    }

    #region Asynchronous Tasks
    
    /// <summary>
    /// AsyncCopyStreamTask
    /// </summary>
    public class AsyncCopyStreamTask : AsyncTask
    {

        /// <summary>
        /// Protected so AsyncCopyStreamToFile can supply the destination after construction, inside
        /// its own OnWork.
        /// </summary>
        protected IStream source;   // Stream
        protected Stream destination;   // FileStream
        private int bufferSize;
        /// <summary>
        /// Expected byte count. It stays at the 20971520-byte estimate when the length query fails,
        /// and grows by that amount as the copy nears it.
        /// </summary>
        private long total;     //source.getLength
        private long copiedLength;  //readed

        public AsyncCopyStreamTask(IStream source, Stream destination, int bufferSize)
            : this(source, destination, bufferSize, null, null)
        {
        }

        public AsyncCopyStreamTask(IStream source, Stream destination, int bufferSize,
           AsyncTaskCompletedEventHandler complted, object userState)
            : base(complted, userState)
        {
            this.source = source;
            this.destination = destination;
            this.bufferSize = bufferSize;
        }

        #region OnWork

        /// <summary>
        /// Copies source to destination in bufferSize chunks while reporting integer percentage
        /// progress, and returns true only when the bytes copied equal the final total.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            // 长度未知
            bool rebuild = false;

            // Fallback used only when Length or Position throws; the catch then sets rebuild, and
            // the total is treated as an estimate that is extended during the copy.
            total = 20971520;
            try
            {
                if (source.CanSeek())
                {
                    // Counts only the bytes from the current position onward, e.g. a 1000-byte
                    // stream at position 200 gives a total of 800.
                    total = source.Length() - source.Position();
                }
                else
                {
                    total = source.Length();
                }
            }
            catch (Exception eX)
            {
                rebuild = true;
                Loger.Write("CopyStream GetLength Error: ", eX);
            }

            copiedLength = 0;
            // A total of 0 skips the loop and leaves copiedLength at 0, so an empty remainder
            // returns true.
            if (total > 0)
            {
                int count;
                int progressed = 0;
                // The buffer shrinks to the expected size but not below 4096 bytes: a total of
                // 10000 with the default 81920 gives 10000, and a total of 1000 gives 4096.
                if (bufferSize > total)
                    bufferSize = Math.Max(4096, (int)total);  //4096,大多数操作系统磁盘簇大小。

                byte[] bytes = new byte[bufferSize];
                // Cancellation is checked before every read, so a cancelled task stops before
                // fetching the next chunk.
                while (!IsCancelled
                    && (count = source.Read(bytes, 0, bytes.Length)) > 0)
                {
                    destination.Write(bytes, 0, count);

                    copiedLength += count;

                    // 兼容一些不知道实际长度的流
                    int myProgressed = (int)((copiedLength * 100) / total);
                    // When the length is only estimated, reaching 90% extends total by another
                    // 20971520 bytes, so progress does not hit 100% early. For example, 18874368
                    // bytes copied of 20971520 is 90%; the total then becomes 41943040 and the
                    // percentage drops to 45. Because progress is reported only when it rises
                    // above the last reported value, no report follows until it climbs past that
                    // value again.
                    if ((rebuild && myProgressed >= 90))     //留个10%余量
                    {
                        total += 20971520;   //20M余量
                        myProgressed = (int)((copiedLength * 100) / total);
                    }

                    // 进度
                    if (myProgressed > progressed)
                    {
                        // Progress computed after cancellation is still saved in progressed but is
                        // not reported.
                        if (!IsCancelled)   //只有是正常的进度才是真正的进度
                            OnProgress(myProgressed, source);

                        // 保存进度
                        progressed = myProgressed;
                    }

                    // With a known length the loop stops once total bytes have been copied, even
                    // if the source has more data; with an estimate it runs until a read returns
                    // 0.
                    if (!rebuild && copiedLength >= total)  //完成
                        break;
                }

                // After an estimated copy that was not cancelled and for which IsSuccess holds,
                // total is set to the bytes actually copied, so the result and TotalLength are
                // exact. A final 100% is then reported if it was not already sent.
                if (rebuild && !IsCancelled && IsSuccess)
                {
                    //非100%成功时，加上额外的容量从而进度未到100%，所以重新调整为成功的最终数据
                    total = copiedLength;

                    if (progressed < 100)
                    {
                        progressed = 100;
                        OnProgress(progressed, source);
                    }
                }
            }

            // True for an empty remainder, a complete known-length copy and a finished estimated
            // copy; a copy cut short by cancellation or by the source ending early gives false.
            return copiedLength == total;
        }

        #endregion

        /// <summary>
        /// Total Byte Length
        /// </summary>
        public long TotalLength { get { return total; } }

        /// <summary>
        /// Copied Byte Length
        /// </summary>
        public long CopiedLength { get { return copiedLength; } }
    }

    /// <summary>
    /// AsyncCopyStreamToFile
    /// </summary>
    public class AsyncCopyStreamToFile : AsyncCopyStreamTask
    {

        private string destPath;

        /// <summary>
        /// Passes a null destination to the base; OnWork opens the file and fills the protected
        /// field before the copy runs.
        /// </summary>
        public AsyncCopyStreamToFile(IStream source, string destPath, int bufferSize,
           AsyncTaskCompletedEventHandler complted, object userState)
            : base(source, null/*destination*/, bufferSize, complted, userState)
        {
            this.destPath = destPath;
        }

        /// <summary>
        /// Creates the parent directory when it is missing, then creates or overwrites the file and
        /// runs the base copy loop into it. The using block disposes the file when the loop ends or
        /// throws, and the field keeps referring to the disposed stream afterwards.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            // 创建所需的目录
            FileInfo fileInfo = new FileInfo(destPath);
            if (!fileInfo.Directory.Exists)
                fileInfo.Directory.Create();

            using (this.destination = fileInfo.Create())
            {
                return base.OnWork(workUserState);
            }
        }
    }

    #endregion
}
