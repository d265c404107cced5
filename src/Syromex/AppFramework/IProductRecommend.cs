/*
 * One recommendation entry with an id, title, location key, image and target URLs, width and
 * height.
 */
namespace Syromex.AppFramework
{
   public interface IProductRecommend
    {
       int Id { get; }
       string Title { get; }
       string Location { get; }

       string ImgUrl { get; }
       string Url { get; }

       int Width { get; }
       int Height { get; }
    }
}
