using System.Runtime.InteropServices;

namespace Syromex.AppFramework.COM
{
    /// <summary>
    /// Coclass of IUpdateServices, served by the out-of-process updater. The repository does not
    /// hold the updater's CLSID, so this declaration carries none (no ComImport): creating it by
    /// typeof(CoUpdateServices).GUID fails as an unregistered class, and ElevationProcessExecuteTask
    /// then reports the task as failed.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class CoUpdateServices
    {
    }

    /// <summary>
    /// Coclass of IUpdateServicesOld, served by older updaters; like CoUpdateServices, without the
    /// CLSID that the repository lacks.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    public class CoUpdateServicesOld
    {
    }
}
