/*
 * Lets an object start a download, returning an IDownloadAsyncTask for the caller to track.
 */
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework
{
	public interface IDownloadable
	{
		IDownloadAsyncTask Download(bool install, object userState);
	}
}
