/*
 * Settable start settings of a process: file, arguments, working directory, and window and
 * shell-execute flags.
 */
namespace Syromex.AppFramework.Tasks
{
	public interface IProcessAsyncTaskInfo
	{
		string FileName { get; set; }
		string Arguments { get; set; }
		string WorkingDirectory { get; set; }
		bool CreateNoWindow { get; set; }
		bool UseShellExecute { get; set; }
	}
}
