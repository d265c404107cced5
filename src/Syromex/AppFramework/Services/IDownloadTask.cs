/*
 * One download managed by the service, with id, name, type, current step and error reason. Start
 * begins it, and Remove drops it and can also delete the file.
 */
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
	public interface IDownloadTask : IDownloadFileTask, IDownloadTaskEvents
	{
		int Id { get; }
		string Name { get; }
		DownloadTaskType TaskType { get; }
		DownloadTaskStep TaskStep { get; }

		DownloadErrorReason ErrorReason { get; }

		bool IsRemoved { get; }

		bool Start();
		bool Remove(bool deleteFile);
	}
}
