/*
 * Copies a stream into another stream or into a file. The synchronous path is a plain read/write
 * loop in InternalCopyTo, and the asynchronous path builds a task object that does the copying in
 * its OnWork. The public CopyTo and CopyToAsync overloads fill in the default buffer size and
 * check their arguments before handing off. The async overloads only validate and construct an
 * AsyncCopyStreamTask or AsyncCopyStreamToFile, then return it to the caller. AsyncCopyStreamTask
 * measures how much of the source remains, copies it in chunks while raising percentage progress,
 * and stops on cancellation. AsyncCopyFileToStream opens a file as the source and reuses that same
 * loop.
 */
using System;
using System.IO;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Common
{
    public static class StreamHelper
    {
        /// <summary>
        /// Buffer size in bytes for the overloads that take no size argument.
        /// </summary>
        public const int DefaultBufferSize = 81920;
        public static void CopyTo(this Stream This, Stream destination)
        {
            CopyTo(This, destination, DefaultBufferSize);
        }

        /// <summary>
        /// Creates or truncates the file at destinationPath and copies the rest of this stream into
        /// it. The using block closes the file even when the copy throws.
        /// </summary>
        public static void CopyTo(this Stream This, String destinationPath, Int32 bufferSize)
        {
            using (Stream output = File.Create(destinationPath))
            {
                CopyTo(This, output);
            }
        }

        /// <summary>
        /// Checks run in a fixed order: buffer size, null destination, closed streams, then
        /// capabilities. A stream reporting neither CanRead nor CanWrite counts as disposed, so a
        /// closed stream raises ObjectDisposedException rather than NotSupportedException.
        /// </summary>
        public static void CopyTo(this Stream This, Stream destination, Int32 bufferSize)
        {
            if (bufferSize <= 0)
            {
                throw (new ArgumentOutOfRangeException("bufferSize", "Argument Out Of Range NeedPosNum"));
            }
            if (destination == null)
            {
                throw (new ArgumentNullException("destination"));
            }
            if (!This.CanRead && !This.CanWrite)
            {
                throw (new ObjectDisposedException("Source", "Stream Closed"));
            }
            if (!destination.CanRead && !destination.CanWrite)
            {
                throw (new ObjectDisposedException("destination", "Stream Closed"));
            }
            if (!This.CanRead)
            {
                throw (new NotSupportedException("Not Supported Unreadable Stream"));
            }
            if (!destination.CanWrite)
            {
                throw (new NotSupportedException("Not Supported Unwritable Stream"));
            }
            InternalCopyTo(This, destination, bufferSize);
        }

        /// <summary>
        /// Reads up to bufferSize bytes at a time and writes exactly the count returned, looping
        /// until Read returns 0. For example, 200000 bytes with an 81920-byte buffer copy as 81920,
        /// 81920 and 36160 when each read fills. Copying starts at the source's current position,
        /// and neither stream is closed.
        /// </summary>
        private static void InternalCopyTo(Stream sourceStream, Stream destStream, int bufferSize)
        {
            int Len;
            byte[] buffers = new byte[bufferSize];
            while ((Len = sourceStream.Read(buffers, 0, buffers.Length)) != 0)
            {
                destStream.Write(buffers, 0, Len);
            }
        }

        public static AsyncTask CopyToAsync(this Stream This, Stream destination)
        {
            return CopyToAsync(This, destination, DefaultBufferSize);
        }

        public static AsyncTask CopyToAsync(this Stream This, String destinationPath, Int32 bufferSize)
        {
            return This.CopyToAsync(destinationPath, bufferSize, null, null);
        }
        /// <summary>
        /// Applies the same source checks as the Stream overload but only checks the path for null,
        /// because the destination is a file path handed to the task.
        /// </summary>
        public static AsyncTask CopyToAsync(this Stream This, String destinationPath, Int32 bufferSize, AsyncTaskCompletedEventHandler complted, Object userState)
        {
            if (bufferSize <= 0)
            {
                throw (new ArgumentOutOfRangeException("bufferSize", "Argument Out Of Range NeedPosNum"));
            }
            if (destinationPath == null)
            {
                throw (new ArgumentNullException("destinationPath"));
            }
            if (!This.CanRead && !This.CanWrite)
            {
                throw (new ObjectDisposedException("Source", "Stream Closed"));
            }
            if (!This.CanRead)
            {
                throw (new NotSupportedException("Not Supported Unreadable Stream"));
            }
            AsyncCopyStreamToFile asyncTask = new AsyncCopyStreamToFile(This, destinationPath, bufferSize
                , complted, userState);
            return asyncTask;
        }

        public static AsyncTask CopyToAsync(this Stream This, Stream destination
            , AsyncTaskCompletedEventHandler complted, Object userState)
        {
            return This.CopyToAsync(destination, DefaultBufferSize, complted, userState);
        }

        public static AsyncTask CopyToAsync(this Stream This, Stream destination, Int32 bufferSize)
        {
            return This.CopyToAsync(destination, DefaultBufferSize, null, null);
        }
        /// <summary>
        /// The checks match the synchronous CopyTo; the copy itself happens in
        /// AsyncCopyStreamTask.OnWork.
        /// </summary>
        public static AsyncTask CopyToAsync(this Stream This, Stream destination, Int32 bufferSize
            , AsyncTaskCompletedEventHandler complted, Object userState)
        {
            if (bufferSize <= 0)
            {
                throw (new ArgumentOutOfRangeException("bufferSize", "Argument Out Of Range NeedPosNum"));
            }
            if (destination == null)
            {
                throw (new ArgumentNullException("destination"));
            }
            if (!This.CanRead && !This.CanWrite)
            {
                throw (new ObjectDisposedException("Source", "Stream Closed"));
            }
            if (!destination.CanRead && !destination.CanWrite)
            {
                throw (new ObjectDisposedException("destination", "Stream Closed"));
            }
            if (!This.CanRead)
            {
                throw (new NotSupportedException("Not Supported Unreadable Stream"));
            }
            if (!destination.CanWrite)
            {
                throw (new NotSupportedException("Not Supported Unwritable Stream"));
            }
            AsyncCopyStreamTask asyncTask = new AsyncCopyStreamTask(This, destination, bufferSize
                    , complted, userState);
            return asyncTask;
        }

    }

    /// <summary>
    /// Copies source to destination inside OnWork and reports integer percentage progress.
    /// TotalLength and CopiedLength expose the expected and copied byte counts.
    /// </summary>
    public class AsyncCopyStreamTask : AsyncTask
    {
        /// <summary>
        /// Protected so AsyncCopyFileToStream can assign the file it opens before the base loop
        /// runs.
        /// </summary>
        protected Stream source;
        protected Stream destination;
        /// <summary>
        /// May be shrunk by OnWork for small sources, and that change stays on the field.
        /// </summary>
        private Int32 bufferSize;
        /// <summary>
        /// Expected number of bytes, either measured from the source or a fixed estimate that grows
        /// while copying.
        /// </summary>
        private Int64 total;
        private Int64 copiedLength;

        public AsyncCopyStreamTask(Stream source, Stream destination, Int32 bufferSize)
            : this(source, destination, bufferSize, null, null)
        {
        }

        public AsyncCopyStreamTask(Stream source, Stream destination, Int32 bufferSize
            , AsyncTaskCompletedEventHandler complted, Object userState)
            : base(complted, userState)
        {
            this.source = source;
            this.destination = destination;
            this.bufferSize = bufferSize;
            
        }

        /// <summary>
        /// Works out how many bytes to expect, then copies until the source ends, the expected
        /// count is reached or the task is cancelled. It returns whether the copied count equals
        /// the expected total.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            Boolean estimate = false;
            // Fallback expected size, kept when the source length cannot be read.
            total = 20971520L;
            try
            {
                // For seekable streams only the bytes from the current position onward are
                // counted. On a stream that cannot seek, Length normally throws
                // NotSupportedException, which sends control to the catch and into estimate mode.
                if (source.CanSeek)
                {
                    total = source.Length - source.Position;
                }
                else
                {
                    total = source.Length;
                }
            }
            catch (Exception ex)
            {
                // In estimate mode total becomes a moving target, and the loop runs until Read
                // returns 0 instead of stopping at total.
                estimate = true;
                Loger.Write("CopyStream GetLength Error: ", ex);
            }

            copiedLength = 0L;
            // A total of zero or less skips copying with copiedLength at 0, so the result is true
            // only when total is exactly 0.
            if (total > 0L)
            {
                int count;
                int progressValue = 0;
                // Shrinks the buffer for small sources, but never below 4096 bytes. For example, a
                // total of 1000 with a buffer of 81920 gives a 4096-byte buffer.
                if (bufferSize > total)
                {
                    bufferSize = (int)System.Math.Max(4096, total);
                }
                byte[] buffers = new byte[bufferSize];
                // Cancellation is checked before each Read, so a cancelled task stops after at
                // most the chunk in progress.
                while (!this.IsCancelled && (count = source.Read(buffers, 0, buffers.Length)) > 0L)
                {
                    destination.Write(buffers, 0, count);
                    copiedLength += count;
                    // Computed in Int64 so copiedLength*100 cannot overflow for large files; for
                    // example, 40960 of 163840 bytes gives 25.
                    int progress = (int)(copiedLength * 100L / total);
                    // When an estimated copy reaches 90%, the estimate grows by the same fixed
                    // step and progress is recomputed. If 90% of the initial estimate has been
                    // copied, total doubles and progress falls to 45, so it cannot reach 100
                    // before the real end.
                    if (estimate && progress >= 90)
                    {
                        total += 20971520L;
                        progress = (int)(copiedLength * 100L / total);
                    }
                    // OnProgress fires only when the percentage rises above the highest value
                    // reported so far. After the estimate lowers progress, nothing is reported
                    // until the old peak is passed.
                    if (progress > progressValue)
                    {
                        if (!this.IsCancelled)
                        {
                            OnProgress(progress, source);
                        }
                        progressValue = progress;
                    }
                    // With a known length, the loop stops once that many bytes are copied, even if
                    // the source holds more data.
                    if (!estimate && copiedLength >= total)
                    {
                        break;
                    }
                }
                // After an estimated copy that was not cancelled and where IsSuccess holds, the
                // real length replaces the estimate. This makes the return check and TotalLength
                // agree, and a final 100% report is sent if it was not yet reached.
                if (estimate && !this.IsCancelled && this.IsSuccess)
                {
                    this.total = copiedLength;
                    if (progressValue < 100)
                    {
                        progressValue = 100;
                        this.OnProgress(progressValue, this.source);
                    }
                }
            }
            // Returns false for a cancelled copy or for a known-length source that ends early.
            return copiedLength == total;
        }

        public Int64 TotalLength 
        {
            get { return total; }
        }

        public Int64 CopiedLength
        {
            get { return this.copiedLength; }
        }
    }

    /// <summary>
    /// Copy task whose source is a file opened when the work starts, instead of a stream supplied
    /// by the caller.
    /// </summary>
    public class AsyncCopyFileToStream : AsyncCopyStreamTask
    {
        private String sourcePath;

        public AsyncCopyFileToStream(String sourcePath, Stream destination, int bufferSize
             , AsyncTaskCompletedEventHandler complted, Object userState)
            : base(null, destination, bufferSize, complted, userState)
        {
            this.sourcePath = sourcePath;
        }

        protected override bool OnWork(object workUserState)
        {
            // Stores the opened file in the inherited source field for the base loop, and closes
            // it when that loop returns or throws. The destination is left open.
            using(source = File.OpenRead(sourcePath))
            {
                return base.OnWork(workUserState);
            }
        }
    }

}
