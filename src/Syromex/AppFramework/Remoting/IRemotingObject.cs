namespace Syromex.AppFramework.Remoting
{
  /// <summary>Defines the property implemented by objects to get a reference to the server instance.</summary>
  /// <seealso cref="IRemotingServer"/>
  public interface IRemotingObject
  {
    /// <summary>Provides a reference to the server instance</summary>
    IRemotingServer Server { get; }
  }
}
