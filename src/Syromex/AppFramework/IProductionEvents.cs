/*
 * Production events in two forms: IProductionEvents declares them as .NET events, and
 * IProductionEventsHandler lists matching methods with fixed DispIds for COM late-bound sinks.
 */
using System;
using System.Runtime.InteropServices;
using Syromex.AppFramework.Tasks;
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework
{
	/// <summary>
	/// Delegate named like an interface; it is the handler type for ProductionAdded and
	/// ProductionRemoved.
	/// </summary>
	public delegate void IProductionEventHandler(object sender, IProductionEventArgs e);

    public interface IProductionEvents
    {
		event ICancelEventHandler Updating;
        event EventHandler Install;
        event EventHandler Remove;
		event EventHandler CheckUpdated;
		event EventHandler Execution;
        event IWsCancelEventHandler FeatureShowing;
        event EventHandler Exit;
        event EventHandler LastExit;
    }

	public interface IProductionEventsHandler
    {
		/// <summary>
		/// DispIds 1 to 8 follow the event order above; dispatch clients call by these numbers, so
		/// changing them breaks existing sinks.
		/// </summary>
		[DispId(1)]
		void Updating(object sender, ICancelEventArgs e);
		[DispId(2)]
		void Install(object sender, EventArgs e);
		[DispId(3)]
		void Remove(object sender, EventArgs e);
		[DispId(4)]
		void CheckUpdated(object sender, EventArgs e);
		[DispId(5)]
		void Execution(object sender, EventArgs e);
        /// <summary>
        /// Unlike the others, FeatureShowing receives the window handle and function id instead of
        /// a sender, and its event uses IWsCancelEventHandler.
        /// </summary>
        [DispId(6)]
        void FeatureShowing(IntPtr hwnd, string functionId, ICancelEventArgs e);        
        [DispId(7)]
        void Exit(object sender, EventArgs e);
        [DispId(8)]
        void LastExit(object sender, EventArgs e);
    }
}
