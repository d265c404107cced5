namespace Syromex.AppFramework
{
    /// <summary>
    /// Coclasses of the out-of-process updater that implements IUpdateServices and
    /// IUpdateServicesOld. The updater is not part of this repository and neither are its CLSIDs,
    /// so these only name the classes for [CoClass] and COMHelper.CreateInstance.
    /// </summary>
    public class CoUpdateServices
    {
    }

    public class CoUpdateServicesOld
    {
    }
}
