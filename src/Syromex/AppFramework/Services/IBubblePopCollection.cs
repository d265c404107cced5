using System.Collections;

namespace Syromex.AppFramework.Services
{
  /// <summary>
  /// The bubble pop-ups fetched with the WAS configuration.
  /// </summary>
  public interface IBubblePopCollection : ICollection
  {
  }
}
