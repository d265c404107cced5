/*
 * Download task list: Add creates and returns a task from folder, names, URLs, size and type,
 * Remove and Clear drop tasks, and Find looks one up by int id.
 */
using System.Collections.Generic;
using System.Collections;

namespace Syromex.AppFramework.Services
{
	public interface IDownloadTaskCollection : ICollection
	{
		IDownloadTask Add(string folder, string name, string fileName, string sourceUrl, string pageUrl, long fileSize, DownloadTaskType taskType, object userState);
		void Remove(IDownloadTask task);
		void Clear();
		IDownloadTask Find(int id);

        IDownloadTask this[int index] { get; }
    }
}
