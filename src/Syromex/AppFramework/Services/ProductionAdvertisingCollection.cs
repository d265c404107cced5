/*
 * Builds a production's advertising from one app.show.get answer. The collection schedules
 * AdvertisingListTask on the shared WAS request scheduler, and its completion handler turns each
 * recognised location property holding an array into a ProductionAdvertising. Each of those wraps
 * the array's objects as pictures sorted by their order field. Unrecognised location names and
 * non-array values are dropped. The base load handling runs after parsing whether the request
 * succeeded or not.
 */
using System;
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// One picture of an advertising location.
    /// </summary>
    internal class AdvertisingPicture : IAdvertisingPicture
    {
        public AdvertisingPicture(JObject node)
        {
            // A missing or null order becomes 0, so such pictures sort ahead of positive orders.
            Order = node.Value<int?>("order") ?? 0;
            HtmlUrl = node.Value<string>("html_url");
            ImageUrl = node.Value<string>("image_url");
            ImageHref = node.Value<string>("image_href");
        }

        public int Order { get; private set; }
        public string HtmlUrl { get; private set; }
        public string ImageUrl { get; private set; }
        public string ImageHref { get; private set; }
    }

    internal class AdvertisingPictureCollection : CustomCollection<AdvertisingPicture, IAdvertisingPicture>, IAdvertisingPictureCollection
    {
        public IAdvertisingPicture this[int index]
        {
            get { return list[index]; }
        }
    }

    /// <summary>
    /// The pictures of one location, in display order.
    /// </summary>
    internal class ProductionAdvertising : IProductionAdvertising
    {
        private AdvertisingLocation location;
        private AdvertisingPictureCollection pictures = new AdvertisingPictureCollection();

        public ProductionAdvertising(AdvertisingLocation location, JToken items)
        {
            this.location = location;
            // Entries that are not JSON objects are skipped rather than failing the load.
            foreach (JToken item in items)
            {
                JObject node = item as JObject;
                if (node != null)
                    pictures.Add(new AdvertisingPicture(node));
            }
            // Sorting once at construction means Pictures reads in ascending order; orders 3, 1, 2
            // come out as 1, 2, 3.
            pictures.Sort(delegate(IAdvertisingPicture x, IAdvertisingPicture y) { return x.Order.CompareTo(y.Order); });
        }

        public AdvertisingLocation Location
        {
            get { return location; }
        }

        public IAdvertisingPictureCollection Pictures
        {
            get { return pictures; }
        }
    }

    /// <summary>
    /// The advertisements of one production. app.show.get answers every location at once, keyed
    /// by its type: "index" (the login page), "upgrade" and "footer".
    /// </summary>
    internal class ProductionAdvertisingCollection : SyncCustomCollection<ProductionAdvertising, IProductionAdvertising>, IProductionAdvertisingCollection
    {
        private Production owner;

        public ProductionAdvertisingCollection(Production owner)
        {
            this.owner = owner;
            this.languageSensitive = true;
        }

        public IProductionAdvertising this[int index]
        {
            get { return list[index]; }
        }

        public IProductionAdvertising Find(AdvertisingLocation location)
        {
            // Returns the first entry with that location, or null when that location was absent
            // from the answer or not yet loaded.
            foreach (IProductionAdvertising item in this)
            {
                if (item.Location == location)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// All locations come with one request, so this loads them all unless they are loaded.
        /// </summary>
        public IAsyncTask Load(AdvertisingLocation location)
        {
            // DoLoad ignores its userState, so the location does not narrow the request.
            return Load(SyncLoadKind.Load, location);
        }

        protected override IAsyncTask DoLoad(SyncLoadKind loadkind, object userState)
        {
            // The task carries no user state; the handler recovers the data by casting sender back
            // to AdvertisingListTask.
            AdvertisingListTask task = new AdvertisingListTask(owner);
            task.Completed += new AsyncTaskCompletedEventHandler(OnLoad);
            WasRequestTask.Scheduler.Add(task);
            return task;
        }

        private void OnLoad(object sender, AsyncTaskCompletedEventArgs e)
        {
            if (e.Status == TaskCompletedStatus.Success)
            {
                JObject result = ((AdvertisingListTask)sender).ResultObject;
                if (result != null)
                {
                    foreach (JProperty p in result.Properties())
                    {
                        AdvertisingLocation location = LocationFromString(p.Name);
                        // For example {"index": [...], "footer": {}} yields only a Login entry,
                        // because footer is not an array.
                        if (location != AdvertisingLocation.Unknown && p.Value is JArray)
                            Add(new ProductionAdvertising(location, p.Value));
                    }
                }
            }
            // Called on every outcome, including failure or a null result, so the base class sees
            // the end of every load, not only successful ones.
            BaseOnLoad(sender, e);
        }

        private static AdvertisingLocation LocationFromString(string value)
        {
            switch (value)
            {
                case "index":
                    return AdvertisingLocation.Login;
                case "upgrade":
                    return AdvertisingLocation.Upgrade;
                case "footer":
                    return AdvertisingLocation.Footer;
                default:
                    return AdvertisingLocation.Unknown;
            }
        }
    }
}
