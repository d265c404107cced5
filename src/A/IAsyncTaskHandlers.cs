using System;
using System.Runtime.InteropServices;

namespace A
{
    /// <summary>
    /// The COM source interface of WPI's events; AsyncTaskEventSink receives them through it.
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IAsyncTaskHandlers
    {
        [DispId(1)]
        void ProgressChanged(object sender, XPI e);

        [DispId(2)]
        void Completed(object sender, IPI e);

        [DispId(3)]
        void StateChanged(object sender, EventArgs e);

        [DispId(4)]
        void Canceling(object sender, EventArgs e);
    }
}
