/*
 * Wraps a Dictionary behind a ReaderWriterLock so many threads can read at once while Add and
 * Delete take exclusive access. Each method waits for the lock with an effectively unlimited
 * timeout and releases it in a finally block, so an exception inside never leaves the lock held.
 */
using System;
using System.Collections.Generic;
using System.Threading;


namespace Syromex.AppFramework.Common
{
    public class SynchronizedCache<TKey, TValue>
    {
        private ReaderWriterLock cacheLock = new ReaderWriterLock();
        private Dictionary<TKey, TValue> innerCache = new Dictionary<TKey, TValue>();

        public TValue Read(TKey key)
        {
            cacheLock.AcquireReaderLock(Int32.MaxValue);
            try
            {
                // A missing key yields default(TValue), such as null for reference types, so a
                // caller cannot tell a missing entry from a stored default value.
                if (innerCache.ContainsKey(key))
                {
                    return innerCache[key];
                }
                else
                {
                    return default(TValue);
                }
            }
            finally
            {
                cacheLock.ReleaseReaderLock();
            }
        }

        public void Add(TKey key, TValue value)
        {
            cacheLock.AcquireWriterLock(Int32.MaxValue);
            try
            {
                if (!innerCache.ContainsKey(key))
                {
                    innerCache.Add(key, value);
                }
            }
            finally
            {
                cacheLock.ReleaseWriterLock();
            }
        }

        public void Delete(TKey key)
        {
            cacheLock.AcquireWriterLock(Int32.MaxValue);
            try
            {
                innerCache.Remove(key);
            }
            finally
            {
                cacheLock.ReleaseWriterLock();
            }
        }
    }
}
