/*
 * Parses recommendation tips from JSON into a collection that can be searched by site code.
 * Loading runs on a background AsyncTask: DoLoad starts the task, LoadWorker checks that the state
 * is a JObject, and Load adds either each object in its items array or the object itself as a
 * single recommendation. Items accumulate across loads until Clear empties the list. GetImage
 * looks up a recommendation by location and requests the download of its image.
 */
using System;
using Syromex.AppFramework.Configuration;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Tasks;
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// Read-only after construction; each property comes from one JSON key, and a missing key gives
    /// 0 or null.
    /// </summary>
    internal class ProductRecommend : IProductRecommend
    {

        public ProductRecommend(JObject node)
        {
            Load(node);
        }

        private void Load(JObject node)
        {
            this.Id = node.Value<int>("tip_id");
            this.Title = node.Value<string>("title");
            this.Location = node.Value<string>("site_code");
            this.ImgUrl = node.Value<string>("image_url");
            this.Url = node.Value<string>("url");
            this.Width = node.Value<int>("tip_width");
            this.Height = node.Value<int>("tip_height");
        }

        public int Id { get; private set; }
        public string Title { get; private set; }
        public string Location { get; private set; }
        public string ImgUrl { get; private set; }
        public string Url { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
    }

    internal class ProductRecommendCollection : SyncCustomCollection<ProductRecommend, IProductRecommend>, IProductRecommendCollection
    {
        private Production owner;

        public ProductRecommendCollection(Production owner)
        {
            this.owner = owner;
        }

        protected override IAsyncTask DoLoad(SyncLoadKind loadkind, object userState)
        {
            // userState is passed in two argument positions; LoadWorker expects it to be the
            // JObject to parse.
            AsyncTask task = new AsyncTask(LoadWorker, userState, null, userState);
            task.Start();
            return task;
        }

        #region public method

        /// <summary>
        /// A linear scan that returns the first item whose Location matches, ignoring case, or null
        /// when none does.
        /// </summary>
        public IProductRecommend Find(string location)
        {
            foreach (IProductRecommend nt in this)
            {
                if (string.Equals(nt.Location, location, StringComparison.OrdinalIgnoreCase))
                {
                    return nt;
                }
            }
            return null;
        }

        #endregion

        /// <summary>
        /// Hides the base indexer so the stored item comes back typed as IProductRecommend.
        /// </summary>
        public new IProductRecommend this[int index]
        {
            get
            {
                return list[index];
            }
        }

        #region task worker

        private bool LoadWorker(AsyncTask task, object userState)
        {
            JObject node = userState as JObject;
            // Any other state, including null, makes the task report false and adds nothing.
            if (node != null)
            {
                Load(node);
                return true;
            }

            return false;
        }

        private void Load(JObject node)
        {
            //作为AB测试的。无AB测试看下去的数据为jobject类型，有的话会是jarray   这里进行判断，是否是AB测试的数据
            if (node["items"] != null)
            {
                // Each element of items is cast to JObject, so an element that is not an object
                // throws.
                foreach (JObject itemNode in node["items"])
                {
                    ProductRecommend pr = new ProductRecommend(itemNode);
                    Add(pr);
                }
            }
            else
            {
                // Nothing is cleared first, so loading again appends to the items already held.
                Add(new ProductRecommend(node));
            }
        }

        #endregion

        #region timage

        public IDownloadFileTask GetImage(string location, object userState)
        {
            string imgUrl = string.Empty;
            IProductRecommend relocate = Find(location);
            if (relocate != null)
            {
                imgUrl = relocate.ImgUrl;
            }
            // When no location matches, imgUrl stays string.Empty and the download task is still
            // requested with it.
            DownloadImageFileTask task =
                DownloadImageFileTask.Get(imgUrl, DownloadFileExistBehavior.ExistSkip, userState);

            return task;
        }

        #endregion


        public void Clear()
        {
            // RequestWasConfigTask calls this to drop the recommendations of a production whose
            // tips are disabled.
            if (list != null)
            {
                list.Clear();
            }
        }
    }
}
