/*
 * Fills a GImage control from a URL through a local image cache. If the cached file for the URL
 * exists, the control is pointed at it straight away and no download runs. Otherwise the
 * DownloadImageFileTask download runs, and the control is updated once it completes. Each control
 * update is posted through SafeBeginInvoke to SetImage.
 */
using System;
using Syromex.AppFramework.Tasks;
using System.IO;
using WUL.Ctrls;
using System.Windows.Forms;

namespace Syromex.AppFramework.Foundation
{
    public class LoadImageTask : DownloadImageFileTask
    {
        private GImage image;

        public LoadImageTask(GImage image, String imageUrl, Object userState)
            : base(imageUrl, DownloadFileExistBehavior.ExistSkip, userState)
        {
            this.image = image;
        }

        /// <summary>
        /// Without a GImage the task only fills the cache, and every control update is skipped.
        /// </summary>
        public LoadImageTask(String imageUrl, Object userState)
            : base(imageUrl, DownloadFileExistBehavior.ExistSkip, userState)
        {
        }

        /// <summary>
        /// Returns null and creates no task unless the URL is a non-empty, well-formed absolute
        /// URI.
        /// </summary>
        public static LoadImageTask Load(GImage image, String imageUrl)
        {
            if (!String.IsNullOrEmpty(imageUrl) && Uri.IsWellFormedUriString(imageUrl,UriKind.Absolute))
            {
                return new LoadImageTask(image, imageUrl, null);
            }
            return null;
        }

        /// <summary>
        /// A cache hit returns true without calling the base download.
        /// </summary>
        protected override bool OnWork(object workUserState)
        {
            String imagePath = DownloadImageFileTask.GetImageCacheFilePath(this.SourceUrl);
            if (File.Exists(imagePath))
            {
                if (image!=null)
                {
                    image.SafeBeginInvoke(new MethodInvoker(this.SetImage));
                }
                return true;
            }
            else
            {
                return base.OnWork(workUserState);
            }
        }

        protected override void OnCompleted(AsyncTaskCompletedEventArgs e)
        {
            base.OnCompleted(e);
            // Updates the control only when IsChange is set, the status is Success and the
            // downloaded file exists.
            if (this.IsChange && e.Status==TaskCompletedStatus.Success 
                && image != null &&
                File.Exists(this.DestFileName))
            {
                image.SafeBeginInvoke(new MethodInvoker(this.SetImage));
            }
        }

        private void SetImage()
        {
            image.SkinName = String.Empty;
            image.ImageLocation = this.DestFileName;
        }
    }
}
