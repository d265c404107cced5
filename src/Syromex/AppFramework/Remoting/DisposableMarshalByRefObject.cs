/*
 * Base for remotable objects: implements the dispose pattern around an empty overridable
 * Dispose(bool), returns a null lease so remoting never expires the object, and offers IsAlive,
 * which returns 0.
 */
using System;
using System.Runtime.Remoting;

namespace Syromex.AppFramework.Remoting
{
    public class DisposableMarshalByRefObject : MarshalByRefObject, IDisposable
    {
        ~DisposableMarshalByRefObject()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public int IsAlive()
        {
            return 0;
        }
    }
}
