/*
 * Task change events as .NET events, plus a COM dispatch sink whose DispIds 1 and 2 match
 * InfoChanged and StepChanged.
 */
using System;
using Syromex.AppFramework.Tasks;
using System.Runtime.InteropServices;

namespace Syromex.AppFramework.Services
{
	public interface IDownloadTaskEvents
	{
		event EventHandler InfoChanged;
		event EventHandler StepChanged;
	}

	public interface IDownloadTaskHandlers
	{
		[DispId(1)]
		void InfoChanged(object sender, EventArgs e);
		[DispId(2)]
		void StepChanged(object sender, EventArgs e);
	}
}
