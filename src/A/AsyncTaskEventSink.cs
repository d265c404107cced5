/*
 * Subscribes this object to a connection point for the IAsyncTaskHandlers interface and re-raises
 * the four callbacks it receives (progress, completion, state change, canceling) as the events it
 * exposes through WPI. The constructor looks up the connection point on the given container,
 * advises it and keeps the returned cookie. Dispose, or the finalizer, unadvises with that cookie
 * and releases the connection point; until then callbacks keep arriving. Each callback is
 * forwarded to an On* method, which swaps a COM sender for the stored container and then invokes
 * the subscribers. Subscriptions are added and removed with lock-free compare-and-swap loops.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

namespace A
{
    /// <summary>
    /// 处理异步任务事件
    /// </summary>
    /// <remarks>
    /// 2011-10-17
    /// </remarks>
    internal class AsyncTaskEventSink : WPI, IAsyncTaskHandlers, IDisposable
    {
        # region 事件成员

        /// <summary>
        /// The four private event fields back the explicit WPI accessors below and are read by the
        /// On* methods; each holds the combined delegate chain, or null when there are no
        /// subscribers.
        /// </summary>
        private event SPI ProgressChangedEvent;

        private event NPI CompletedEvent;

        private event EventHandler StateChangedEvent;

        private event EventHandler CancelingEvent;

        #endregion


        # region COM事件通讯成员

        /// <summary>
        /// 事件处理的COM句柄
        /// </summary>
        private int cookie;

        /// <summary>
        /// 连接点
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint connectionPoint;

        /// <summary>
        /// 连接点容器
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer connectionPointContainer;
        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// 构造函数
        /// </summary>
        public AsyncTaskEventSink(System.Runtime.InteropServices.ComTypes.IConnectionPointContainer o_iConnectionPointContainer)
        {
            OII.I(this, Type.GetTypeFromHandle(AsyncTaskHandlersTypeHandle.Get()));
            this.connectionPointContainer = o_iConnectionPointContainer;
            // The IID of IAsyncTaskHandlers selects which connection point is looked up; the
            // result is stored in connectionPoint, which Advise uses here and Unadvise uses in
            // Dispose.
            Guid riid = Type.GetTypeFromHandle(AsyncTaskHandlersTypeHandle.Get()).GUID;
            connectionPointContainer.FindConnectionPoint(ref riid, out connectionPoint);
            if (Marshal.IsComObject(o_iConnectionPointContainer))
            {
                // For a COM container the sink is handed over through a COM-callable wrapper:
                // GetComInterfaceForObject yields an interface pointer for IAsyncTaskHandlers,
                // GetObjectForIUnknown turns it into the object passed to Advise, and Release
                // balances the reference count that GetComInterfaceForObject added.
                IntPtr ptrSink = Marshal.GetComInterfaceForObject(this, Type.GetTypeFromHandle(AsyncTaskHandlersTypeHandle.Get()));
                object iSink = Marshal.GetObjectForIUnknown(ptrSink);
                // The cookie identifies this subscription and is the value Unadvise needs in
                // Dispose.
                connectionPoint.Advise(iSink, out this.cookie);
                Marshal.Release(ptrSink);
            }
            else
            {
                // A managed container gets the sink object directly, with no COM wrapper.
                connectionPoint.Advise(this, out this.cookie);
            }
        }

        /// <summary>
        /// 析构函数
        /// </summary>
        ~AsyncTaskEventSink()
        {
            // The finalizer passes false, but Dispose(bool) does the same work for either value,
            // so the connection point is still unadvised when the owner never calls Dispose.
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            // After an explicit Dispose the finalizer is suppressed, since the connection point
            // has already been released.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// <para>释放.NET与COM的互操作事件,及内存及回收资源</para>
        /// 互操作事件参考连接：http://www.google.com.hk/search?hl=zh-CN&amp;source=hp&amp;q=c%23%20ConnectableCallableWrapper&amp;aq=f&amp;aqi=g10&amp;aql=&amp;oq=&amp;gs_rfai=
        /// </summary>
        /// <param name="disposing">
        /// <c>true</c>Free both managed and unmanaged resources; 
        /// 其他释放非托管资源.
        /// </param>
        protected void Dispose(bool disposing)
        {
            // The monitor serializes concurrent Dispose calls; once a call has cleared
            // connectionPoint, later calls find null and do nothing.
            Monitor.Enter(this);
            try
            {
                if (this.connectionPoint != null)
                {
                    // Unadvise has to run before ReleaseComObject, because it is a call on the
                    // connection point that is about to be released.
                    this.connectionPoint.Unadvise(this.cookie);
                    int num = Marshal.ReleaseComObject(this.connectionPoint);
                    this.connectionPoint = null;
                }
            }

            catch (Exception)
            { }
            finally
            {
                // The monitor is released even when Unadvise or ReleaseComObject throws; those
                // exceptions end in the empty catch, so Dispose does not pass them on.
                Monitor.Exit(this);
            }
        }

        #endregion

        #region IAsyncTaskHandlers 成员

        /// <summary>
        /// IAsyncTaskHandlers 
        /// </summary>
        /// <param name="sender">事件源</param>
        /// <param name="e">进度参数.</param>
        void IAsyncTaskHandlers.ProgressChanged(object sender, XPI e)
        {
            // The explicit IAsyncTaskHandlers methods are the entry points that the connection
            // point calls; each forwards its arguments unchanged to the matching On* method.
            this.OnProgressChanged(sender, e);
        }


        void IAsyncTaskHandlers.Completed(object sender, IPI e)
        {
            this.OnCompleted(sender, e);
        }


        void IAsyncTaskHandlers.StateChanged(object sender, EventArgs e)
        {
            this.OnStateChanged(sender, e);
        }


        void IAsyncTaskHandlers.Canceling(object sender, EventArgs e)
        {
            this.OnCanceling(sender, e);
        }

        #endregion

        #region public method

        protected void OnProgressChanged(object sender, XPI e)
        {
            // The event field is copied to a local before the null test, so a handler removed on
            // another thread between the test and the call cannot cause a null invocation.
            SPI eventDelegate = this.ProgressChangedEvent;
            if (eventDelegate != null)
            {
                // 如果是COM
                if (Marshal.IsComObject(sender))
                {
                    // 特殊处理下
                    sender = connectionPointContainer;
                }
                // By this point a COM sender has been replaced with the container passed to the
                // constructor, so subscribers receive that container object rather than the COM
                // object that made the callback.
                eventDelegate(sender, e);
            }
        }


        /// <summary>
        /// Completion follows the same pattern as progress: with no subscribers the callback is
        /// dropped, and otherwise a COM sender is swapped for the container.
        /// </summary>
        protected void OnCompleted(object sender, IPI e)
        {
            NPI eventDelegate = this.CompletedEvent;
            if (eventDelegate != null)
            {
                // 如果是COM
                if (Marshal.IsComObject(sender))
                {
                    // 特殊处理下
                    sender = connectionPointContainer;
                }
                eventDelegate(sender, e);
            }
        }


        protected void OnStateChanged(object sender, EventArgs e)
        {
            EventHandler eventDelegate = this.StateChangedEvent;

            if (eventDelegate != null)
            {
                // Same sender swap as for progress and completion.
                if (Marshal.IsComObject(sender))
                {
                    sender = connectionPointContainer;
                }

                eventDelegate(sender, e);
            }
        }


        protected void OnCanceling(object sender, EventArgs e)
        {
            EventHandler eventDelegate = this.CancelingEvent;

            if (eventDelegate != null)
            {
                // The canceling callback follows the same copy, null-test and swap steps.
                if (Marshal.IsComObject(sender))
                {
                    sender = connectionPointContainer;
                }

                eventDelegate(sender, e);
            }
        }
        #endregion

        #region WPI 成员


        event SPI WPI.ProgressChanged
        {
            add
            {
                SPI handler2;
                SPI progressChangedEvent = this.ProgressChangedEvent;
                // Lock-free add: read the current chain, build a new one with Delegate.Combine,
                // and store it only if the field still holds the chain that was read. Example: the
                // field holds A; this thread builds A+B, but another thread stores A+C first;
                // CompareExchange returns A+C, which is not A, so the loop retries and stores
                // A+C+B.
                do
                {
                    handler2 = progressChangedEvent;
                    SPI handler3 =
                        (SPI)Delegate.Combine((Delegate)handler2, (Delegate)value);

                    // The casts to object in the loop test make it a reference comparison; the
                    // delegate equality operator would treat an equal but different chain as
                    // unchanged.
                    progressChangedEvent = Interlocked.CompareExchange<SPI>(
                        ref this.ProgressChangedEvent, handler3, handler2);

                }
                while ((object)progressChangedEvent != (object)handler2);
            }
            remove
            {
                SPI handler2;
                SPI progressChangedEvent = this.ProgressChangedEvent;
                // Delegate.Remove drops the last occurrence of value from the chain; a handler
                // that is not present leaves the chain unchanged, and removing the only handler
                // stores null.
                do
                {
                    handler2 = progressChangedEvent;
                    SPI handler3 =
                        (SPI)Delegate.Remove((Delegate)handler2, (Delegate)value);

                    progressChangedEvent = Interlocked.CompareExchange<SPI>(
                        ref this.ProgressChangedEvent, handler3, handler2);
                }
                while ((object)progressChangedEvent != (object)handler2);
            }
        }


        /// <summary>
        /// Completed uses the same compare-and-swap add and remove loops as ProgressChanged.
        /// </summary>
        event NPI WPI.Completed
        {
            add
            {
                NPI handler2;
                NPI completedEvent = this.CompletedEvent;
                do
                {
                    handler2 = completedEvent;
                    NPI handler3 =
                        (NPI)Delegate.Combine((Delegate)handler2, (Delegate)value);

                    completedEvent = Interlocked.CompareExchange<NPI>(
                        ref this.CompletedEvent, handler3, handler2);

                }
                while ((object)completedEvent != (object)handler2);
            }
            remove
            {
                NPI handler2;
                NPI completedEvent = this.CompletedEvent;
                do
                {
                    handler2 = completedEvent;
                    NPI handler3 =
                        (NPI)Delegate.Remove((Delegate)handler2, (Delegate)value);

                    completedEvent = Interlocked.CompareExchange<NPI>(
                        ref this.CompletedEvent, handler3, handler2);
                }
                while ((object)completedEvent != (object)handler2);
            }
        }


        /// <summary>
        /// Canceling and StateChanged repeat the same loops on their own fields.
        /// </summary>
        event EventHandler WPI.Canceling
        {
            add
            {
                EventHandler handler2;
                EventHandler cancelingEvent = this.CancelingEvent;
                do
                {
                    handler2 = cancelingEvent;
                    EventHandler handler3 =
                        (EventHandler)Delegate.Combine((Delegate)handler2, (Delegate)value);

                    cancelingEvent = Interlocked.CompareExchange<EventHandler>(
                        ref this.CancelingEvent, handler3, handler2);

                }
                while ((object)cancelingEvent != (object)handler2);
            }
            remove
            {
                EventHandler handler2;
                EventHandler cancelingEvent = this.CancelingEvent;
                do
                {
                    handler2 = cancelingEvent;
                    EventHandler handler3 =
                        (EventHandler)Delegate.Remove((Delegate)handler2, (Delegate)value);

                    cancelingEvent = Interlocked.CompareExchange<EventHandler>(
                        ref this.CancelingEvent, handler3, handler2);
                }
                while ((object)cancelingEvent != (object)handler2);
            }
        }


        event EventHandler WPI.StateChanged
        {
            add
            {
                EventHandler handler2;
                EventHandler stateChangedEvent = this.StateChangedEvent;
                do
                {
                    handler2 = stateChangedEvent;
                    EventHandler handler3 =
                        (EventHandler)Delegate.Combine((Delegate)handler2, (Delegate)value);

                    stateChangedEvent = Interlocked.CompareExchange<EventHandler>(
                        ref this.StateChangedEvent, handler3, handler2);

                }
                while ((object)stateChangedEvent != (object)handler2);
            }
            remove
            {
                EventHandler handler2;
                EventHandler stateChangedEvent = this.StateChangedEvent;
                do
                {
                    handler2 = stateChangedEvent;
                    EventHandler handler3 =
                        (EventHandler)Delegate.Remove((Delegate)handler2, (Delegate)value);

                    stateChangedEvent = Interlocked.CompareExchange<EventHandler>(
                        ref this.StateChangedEvent, handler3, handler2);
                }
                while ((object)stateChangedEvent != (object)handler2);
            }
        }

        #endregion

    }

}
