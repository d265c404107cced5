/*
 * Extension methods that set a file's creation, last-access or last-write time through an already
 * open FileStream. Each local-time overload converts its argument with ToUniversalTime and passes
 * it to the matching Utc overload. The Utc overloads take one of two routes. For a writable stream
 * they call the native SetFileTime on the stream's own handle, passing a pointer for the one time
 * being changed and null for the other two. For a read-only stream they fall back to the
 * path-based File methods, using the stream's Name.
 */
using System;
using System.IO;
using System.ComponentModel;

namespace Syromex.AppFramework.Common
{
    public static class FileStreamHelper
    {
        /// <summary>
        /// 设置当前流的创建时间
        /// </summary>
        public static void SetCreationTime(this FileStream This, DateTime creationTime)
        {
            SetCreationTimeUtc(This, creationTime.ToUniversalTime());
        }

        /// <summary>
        /// 设置当前流的最后访问时间
        /// </summary>
        public static void SetLastAccessTime(this FileStream This, DateTime lastAccessTime)
        {
            SetLastAccessTimeUtc(This, lastAccessTime.ToUniversalTime());
        }

        /// <summary>
        /// 设置当前流的最后写时间
        /// </summary>
        public static void SetLastWriteTime(this FileStream This, DateTime lastWriteTime)
        {
            SetLastWriteTimeUtc(This, lastWriteTime.ToUniversalTime());
        }

        /// <summary>
        /// 设置当前流的创建时间
        /// </summary>
        unsafe public static void SetCreationTimeUtc(this FileStream This, DateTime creationTimeUtc)
        {
            // A writable stream's handle is used directly; a read-only one goes through the path,
            // so the File API opens its own handle.
            if (This.CanWrite)
            {
                NativeMethods.FILE_TIME fileTime = new NativeMethods.FILE_TIME(creationTimeUtc.ToFileTimeUtc());
                // Null pointers for the access and write times leave those two values as they are,
                // so only the creation time changes.
                if (!NativeMethods.SetFileTime(This.SafeFileHandle, &fileTime, null, null))
                {
                    // With no arguments, the exception takes its code and message from the last
                    // Win32 error.
                    throw new Win32Exception();
                }
            }
            else
            {
                File.SetCreationTimeUtc(This.Name, creationTimeUtc);
            }
        }

        /// <summary>
        /// 设置当前流的最后访问时间
        /// </summary>
        unsafe public static void SetLastAccessTimeUtc(this FileStream This, DateTime lastAccessTimeUtc)
        {
            if (This.CanWrite)
            {
                NativeMethods.FILE_TIME fileTime = new NativeMethods.FILE_TIME(lastAccessTimeUtc.ToFileTimeUtc());

                if (!NativeMethods.SetFileTime(This.SafeFileHandle, null, &fileTime, null))
                {
                    throw new Win32Exception();
                }
            }
            else
            {
                File.SetLastAccessTimeUtc(This.Name, lastAccessTimeUtc);
            }
        }

        /// <summary>
        /// 设置当前流的最后写时间
        /// </summary>
        unsafe public static void SetLastWriteTimeUtc(this FileStream This, DateTime lastWriteTimeUtc)
        {
            if (This.CanWrite)
            {
                NativeMethods.FILE_TIME fileTime = new NativeMethods.FILE_TIME(lastWriteTimeUtc.ToFileTimeUtc());

                if (!NativeMethods.SetFileTime(This.SafeFileHandle, null, null, &fileTime))
                {
                    throw new Win32Exception();
                }
            }
            else
            {
                File.SetLastWriteTimeUtc(This.Name, lastWriteTimeUtc);
            }
        }
    }
}
