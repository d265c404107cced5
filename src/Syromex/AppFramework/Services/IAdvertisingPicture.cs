/*
 * One advertisement image, with its display order, image link, click target and HTML page.
 */
using System.Xml.XPath;

namespace Syromex.AppFramework.Services
{
  public interface IAdvertisingPicture
  {
    int Order { get; }
    string HtmlUrl { get; }
    string ImageUrl { get; }
    string ImageHref { get; }
  }
}
