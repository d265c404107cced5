/*
 * COM-alive, disposable download service exposing its task list, download events and a settable
 * limit on parallel tasks.
 */
using System;
using Syromex.AppFramework.Remoting;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
	public interface IDownloadServices : IDownloadEvents, IComObjectAlive, IDisposable
	{
		IDownloadTaskCollection Tasks { get; }
		int MaxParallelTaskCount { get; set; }
	}
}
