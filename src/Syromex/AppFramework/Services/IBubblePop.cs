/*
 * A pop-up that adds two timing values, Duration and Before.
 */
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework.Services
{
  public interface IBubblePop:IPopUp
  {
    int Duration { get; }
    int Before { get; }
  }
}
