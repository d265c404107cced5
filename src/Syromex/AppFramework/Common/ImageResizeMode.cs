/*
 * Chooses how an image is fitted into its display area.
 */
namespace Syromex.AppFramework.Common
{
  public enum ImageResizeMode
  {
    Normal,
    Center,
    Stretch,
    Zoom,
    PanScan
  }
}
