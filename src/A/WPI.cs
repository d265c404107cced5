using System;
using System.Runtime.InteropServices;
namespace A
{
	/// <summary>
	/// ComEventInterface maps these .NET events onto a COM source interface, through the provider
	/// type AsyncTaskEventSink, so connection-point clients can subscribe.
	/// </summary>
	[InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("07112A3F-35FD-43CD-838C-8EF617AF78FC"), ComEventInterface(typeof(IAsyncTaskHandlers), typeof(AsyncTaskEventSink)), ComVisible(false)]
	public interface WPI
    {
        /// <summary>
        /// Event names and delegate signatures must match the COM source interface, or event wiring
        /// fails when it runs.
        /// </summary>
        event SPI ProgressChanged;
        event NPI Completed;
        event EventHandler Canceling;
        event EventHandler StateChanged;
	}
}
