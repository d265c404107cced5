/*
 * Common display data for an item: a name, a description and a picture location.
 */
namespace Syromex.AppFramework.Services
{
  public interface IBaseInfo
  {
    string Name { get; }
    string Description { get; }
    string PictureUrl { get; }
  }
}
