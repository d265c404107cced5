using Syromex.AppFramework.Tasks;
using System.Runtime.InteropServices;

namespace Syromex.AppFramework.Services
{
  /// <summary>This interface defines the sinkable event handlers for scripting. They
  /// match the events of <see cref="IDownloadEvents"/>.</summary>
  public interface IDownloadHandlers
  {
    /// <summary>
    /// DispIds must match the event order in IDownloadEvents for script sinks.
    /// </summary>
    [DispId(1)]
    void TaskAdded(object sender, IDownloadTaskEventArgs e);
    [DispId(2)]
    void TaskRemoved(object sender, IDownloadTaskEventArgs e);
  }

}
