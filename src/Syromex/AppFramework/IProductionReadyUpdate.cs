/*
 * Handles a setup file waiting to be installed: AddReadyUpdate records its path and version,
 * InstallReadyUpdate runs it asynchronously, and HasUpdateReady and NoUpdateReady report state.
 */
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework
{
    public interface IProductionReadyUpdate
    {
        void AddReadyUpdate(string setupFilePath, string versionName, int versionCode);
        IAsyncTask InstallReadyUpdate(bool autolaunch, object userState);

        bool HasUpdateReady { get; }
        bool NoUpdateReady { get; }
    }

    /// <summary>
    /// Separate interface offering a task for the ready update; IProduction does not inherit it.
    /// </summary>
    public interface IProductionReadyUpdate2
    {
        IAsyncTask GetReadyUpdateTask(bool autolaunch, object userState);
    }
}
