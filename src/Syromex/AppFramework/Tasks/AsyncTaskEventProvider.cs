/*
 * Bridges task events delivered through a COM connection point to ordinary .NET events. The
 * constructor finds the IAsyncTaskHandlers connection point on the given container and subscribes
 * to it. A COM container gets a COM interface pointer; any other container gets this object
 * directly. The returned cookie is kept for unsubscribing. Each IAsyncTaskHandlers callback
 * forwards to a matching On method that raises the public event, and Dispose or the finalizer
 * unsubscribes and releases the connection point.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

using Syromex.AppFramework.COM;

namespace Syromex.AppFramework.Tasks
{
    #region ### provider ###

    class AsyncTaskEventProvider : IAsyncTaskEvents, IAsyncTaskHandlers, IDisposable
    {
        int cookie; 
        IConnectionPoint connectionPoint;
        IConnectionPointContainer connectionPointContainer;

        public AsyncTaskEventProvider(IConnectionPointContainer container)
        {
            InProcComObjectHelper.HandleQueryInterface(this, typeof(IAsyncTaskHandlers));

            connectionPointContainer = container;
            Guid connectionPointGuid = typeof(IAsyncTaskHandlers).GUID;
            connectionPointContainer.FindConnectionPoint(ref connectionPointGuid, out connectionPoint);

            // A COM container needs a COM-callable object. The IAsyncTaskHandlers interface
            // pointer is fetched and wrapped back into an object for Advise. The extra reference
            // taken by GetComInterfaceForObject is then released.
            if (Marshal.IsComObject(container))
            {
                IntPtr connectionUnknown
                    = Marshal.GetComInterfaceForObject(this, typeof(IAsyncTaskHandlers));

                object connectionObject
                    = Marshal.GetObjectForIUnknown(connectionUnknown);

                if (connectionPoint != null && connectionObject != null)
                    connectionPoint.Advise(connectionObject, out cookie);

                Marshal.Release(connectionUnknown);
            }
            else
                connectionPoint.Advise(this, out cookie);
        }

        ~AsyncTaskEventProvider()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Holds a Monitor lock on this object and nulls connectionPoint, so repeated calls
        /// unsubscribe at most once. Exceptions from Unadvise or the release are swallowed. Both
        /// values of disposing run the same steps.
        /// </summary>
        protected void Dispose(bool disposing)
        {
            Monitor.Enter(this);
            try
            {
                if (connectionPoint != null)
                {
                    connectionPoint.Unadvise(cookie);
                    Marshal.ReleaseComObject(connectionPoint);
                    connectionPoint = null;
                }
            }
            catch (Exception) { }
            finally
            {
                Monitor.Exit(this);
            }
        }

        #region ### IAsyncTaskHandlers Members ###

        void IAsyncTaskHandlers.ProgressChanged(object sender, IProgressChangedEventArgs e)
        {
            OnProgressChanged(sender, e);
        }

        void IAsyncTaskHandlers.Completed(object sender, AsyncTaskCompletedEventArgs e)
        {
            OnCompleted(sender, e);
        }

        void IAsyncTaskHandlers.StateChanged(object sender, EventArgs e)
        {
            OnStateChanged(sender, e);
        }

        void IAsyncTaskHandlers.Canceling(object sender, EventArgs e)
        {
            OnCanceling(sender, e);
        }

        #endregion

        #region ### Events ###

        /// <summary>
        /// OneWay is a remoting attribute: a caller reaching this method through remoting does not
        /// wait for the handlers to finish.
        /// </summary>
        [System.Runtime.Remoting.Messaging.OneWay]
        protected void OnProgressChanged(object sender, IProgressChangedEventArgs e)
        {
            // The handler is copied to a local before the null check, so an unsubscribe on another
            // thread between check and call cannot cause a null invocation.
            IProgressChangedEventHandler target = ProgressChanged;
            // A sender that is not a COM object is replaced by the container, so subscribers get
            // the container as sender for managed senders. A COM sender passes through unchanged.
            if (!Marshal.IsComObject(sender)) sender = connectionPointContainer;
            if (target != null)
                target(sender, e);
        }

        [System.Runtime.Remoting.Messaging.OneWay]
        protected void OnCompleted(object sender, AsyncTaskCompletedEventArgs e)
        {
            AsyncTaskCompletedEventHandler target = Completed;
            if (!Marshal.IsComObject(sender)) sender = connectionPointContainer;
            if (target != null)
                target(sender, e);
        }

        [System.Runtime.Remoting.Messaging.OneWay]
        protected void OnStateChanged(object sender, EventArgs e)
        {
            EventHandler target = StateChanged;
            if (!Marshal.IsComObject(sender)) sender = connectionPointContainer;
            if (target != null)
                target(sender, e);
        }

        [System.Runtime.Remoting.Messaging.OneWay]
        protected void OnCanceling(object sender, EventArgs e)
        {
            EventHandler target = Canceling;
            if (!Marshal.IsComObject(sender)) sender = connectionPointContainer;
            if (target != null)
                target(sender, e);
        } 

        /// <summary>
        /// These four events mirror the IAsyncTaskHandlers callbacks one to one.
        /// </summary>
        public event IProgressChangedEventHandler ProgressChanged;
        public event AsyncTaskCompletedEventHandler Completed;

        public event EventHandler Canceling;
        public event EventHandler StateChanged;

        #endregion
    }

    #endregion
}
