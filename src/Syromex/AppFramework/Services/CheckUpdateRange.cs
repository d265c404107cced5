/*
 * Selects whether update checks run manually or automatically, offering three automatic variants.
 */
namespace Syromex.AppFramework.Services
{
  public enum CheckUpdateRange
  {
    Manual = 0,
    Auto = 1,
    AutoNew = 2,
    AutoReady = 3
  }
}
