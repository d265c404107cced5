/*
 * Downloads images into the configured image cache under names derived from their URLs. Each
 * instance registers with one shared AsyncTaskParallelScheduler created with 2, and Get reuses a
 * task already in that scheduler for the same URL, compared case-insensitively, instead of
 * creating another.
 */
using System.IO;
using System;

namespace Syromex.AppFramework.Tasks
{
    public class DownloadImageFileTask : DownloadFileTask
    {

        private static readonly AsyncTaskParallelScheduler scheduler = new AsyncTaskParallelScheduler(2);

        public DownloadImageFileTask(string imageUrl, DownloadFileExistBehavior existBehavior, object userState) : base(Syromex.AppFramework.Configuration.Config.ImageCachePath, GetImageCacheFileName(imageUrl), imageUrl, string.Empty, existBehavior, userState)
        {
            // Each construction adds the task to the scheduler, including tasks made directly
            // rather than through Get.
            scheduler.Add(this);
        }

        /// <summary>
        /// A reused task keeps its own existBehavior and userState; the arguments given here apply
        /// only to a newly created task.
        /// </summary>
        public static DownloadImageFileTask Get(string imageUrl, DownloadFileExistBehavior existBehavior, object userState)
        {
            DownloadImageFileTask downloadImageFile = scheduler.Find<DownloadImageFileTask>(item =>
            {
                return string.Equals(item.SourceUrl, imageUrl, StringComparison.CurrentCultureIgnoreCase);
            });
            if (downloadImageFile != null)
            {
                return downloadImageFile;
            }
            else
            {
                downloadImageFile = new DownloadImageFileTask(imageUrl, existBehavior, userState);
            }
            return downloadImageFile;
        }

        public static string GetImageCacheFileName(string imageUrl)
        {
            if (!string.IsNullOrEmpty(imageUrl))
            {
                try
                {
                    string fileName;
                    Uri uri = new Uri(imageUrl);
                    if (uri.Segments.Length > 0)
                    {
                        fileName = Uri.UnescapeDataString(uri.Segments[uri.Segments.Length - 1]);
                    }
                    else
                    {
                        fileName = uri.GetComponents(UriComponents.Path, UriFormat.Unescaped);
                    }

                    string fileExtension = Path.GetExtension(fileName).TrimStart(new char[]{'.'});
                    string imageName = Path.GetFileNameWithoutExtension(fileName);
                    return string.Format("{0}_{1}.{2}", imageName, imageUrl.GetHashCode(), fileExtension);
                }
                catch (Exception)
                {
                }
            }
            return string.Empty;
        }

        public static string GetImageCacheFilePath(string imageUrl, string cachePath)
        {
            string filePath;
            filePath = Path.Combine(cachePath, GetImageCacheFileName(imageUrl));
            return filePath;
        }

        public static string GetImageCacheFilePath(string imageUrl)
        {
            string filePath;
            filePath = Path.Combine(Syromex.AppFramework.Configuration.Config.ImageCachePath, GetImageCacheFileName(imageUrl));
            return filePath;
        }
    }
}
