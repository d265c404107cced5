namespace Syromex.AppFramework.Services
{
  /// <summary>Specifies the validity of the authorization.</summary>
  public enum AuthorizationStatus
  {
    /// <summary>
    /// Unknown is 0, so it is the default before any check.
    /// </summary>
    Unknown = 0,
    OK,
    Warning,
    Refund,
    Trial,
    Expired,
    ExceedDevices,
    ExceedTimes,
    Blacklist,
  }
}
