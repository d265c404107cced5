/*
 * Event data carrying the download task an event concerns.
 */
namespace Syromex.AppFramework.Services
{
	public interface IDownloadTaskEventArgs
	{
		IDownloadTask Task { get; }
	}
}
