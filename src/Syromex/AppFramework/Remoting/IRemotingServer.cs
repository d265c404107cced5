using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting;


namespace Syromex.AppFramework.Remoting
{
  /// <summary>The RemotingServer boundary interface for object locking.</summary>
  /// <seealso cref="IRemotingObject"/>
  public interface IRemotingServer
  {
    /// <summary>
    /// Lock and UnLock calls should be paired, so that each Lock is balanced.
    /// </summary>
    void Lock();
    void UnLock();
  }


}
