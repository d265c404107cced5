using System;

namespace Syromex.AppFramework.COM
{
    /// <summary>
    /// Base of the objects that a COM server process hands out. Each instance is counted by
    /// ComServer from construction until Dispose, so the server knows when its last object is gone
    /// and can dispose the remaining ones when it quits.
    /// </summary>
    public class ComObject : IDisposable
    {
        private int disposed;

        public ComObject()
        {
            ComServer.CountObject(this, true);
        }

        ~ComObject()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Uncounts the object the first time only.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (System.Threading.Interlocked.Exchange(ref disposed, 1) == 0)
            {
                ComServer.CountObject(this, false);
            }
        }
    }
}
