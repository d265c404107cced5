namespace Syromex.AppFramework.Services
{
  /// <summary>Specifies how long the caller should wait before process termination.</summary>
  public enum ExecWait
  {
    /// <summary>Use the process completion event to determine when the operation has completed.</summary>
    NoWait,

    /// <summary>Wait until the operation has completed before returning.</summary>
    WaitUntilTerminated,

    /// <summary>
    /// Wait only until the new process is done starting up and is idle,
    /// before returning to the caller
    /// </summary>
    WaitUntilIdle
  }
}
