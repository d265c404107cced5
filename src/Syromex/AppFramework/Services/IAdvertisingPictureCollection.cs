/*
 * Non-generic collection of advertisement pictures that adds typed, read-only access by index.
 */
using System.Collections;
using System.Xml.XPath;

namespace Syromex.AppFramework.Services
{
  public interface IAdvertisingPictureCollection : ICollection
  {
    IAdvertisingPicture this[int index] { get; }
  }
}
