/*
 * Exposes the process id of an asynchronous process task.
 */
namespace Syromex.AppFramework.Tasks
{
	public interface IProcessAsyncTask
	{
		int ProcessId { get; }
	}
}
