/*
 * Plain data holders for pop-up and usage records. WafPopUp carries the shared pop-up settings:
 * address, id, title, size, user type, recommendation list and show count. Three subclasses add an
 * app id with a start count, an app id alone, or Duration and Before values for a bubble pop-up.
 * ProductionUsed and TipShow copy their fields to and from Json.NET objects under fixed key names.
 */
using System.Collections.Generic;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Configuration;
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
    internal class WafPopUp
    {
        public WafPopUp()
        {
            // Recommend has no setter, so this list is the only one and callers fill it in place.
            this.recommend = new List<string>();
        }

        public string URL
        {
            get { return this.url; }
            set { this.url = value; }
        }
        public int ID
        {
            get { return this.id; }
            set { this.id = value; }
        }
        public string TITLE
        {
            get { return this.title; }
            set { this.title = value; }
        }
        public int Width
        {
            get { return this.width; }
            set { this.width = value; }
        }
        public int Height
        {
            get { return this.height; }
            set { this.height = value; }
        }
        public int UserType
        {
            get { return this.usertype; }
            set { this.usertype = value; }
        }
        public List<string> Recommend
        {
            get { return this.recommend; }
        }
        /// <summary>
        /// UserType starts at 2 until it is assigned; the other fields start at their type
        /// defaults.
        /// </summary>
        int usertype=2;
        string url;
        int id;
        string title;
        int width;
        int height;
        List<string> recommend;
        public int ShowCount { get; set; }
    }
    internal class ProductionStartPopUp : WafPopUp, IPopUp
    {

        /// <summary>
        /// The app id is fixed at construction; only the start count and the inherited settings
        /// change later.
        /// </summary>
        public ProductionStartPopUp(string appid)
        {
            this.appid = appid;
        }
       
        public string AppID
        {
            get { return this.appid; }
        }
        public int Times
        {
            get { return this.startTimes; }
            set { this.startTimes = value; }
        }
        string appid;
        int startTimes;
    }
    internal class ProductionUnInstallPopUp : WafPopUp, IPopUp
    {
      
        public ProductionUnInstallPopUp(string appid)
        {
            this.appid = appid;
        }

        public string AppID
        {
            get { return this.appid; }
        }
        string appid;
    }

    internal class PowerOnPopUp : WafPopUp, IBubblePop, IPopUp
    {
        public int Duration
        {
            get { return this.duration; }
            set { this.duration = value; }
        }
        public int Before
        {
            get { return this.before; }
            set { this.before = value; }
        }

        int duration;
        int before;
    }

    internal class ProductionUsed
    {
        public ProductionUsed()
        {
        }
        public ProductionUsed(string appid)
        {
            this.appid = appid;
        }

        public string Appid
        {
            get { return this.appid; }
        }
        public long StartTime
        {
            get { return this.startTime; }
            set { this.startTime = value; }
        }
        public int Count
        {
            get { return this.count; }
            set { this.count = value; }
        }
        long startTime;
        int count;
        string appid;

        /// <summary>
        /// Load and Save use the same case-sensitive keys, "appid", "startTime" and "count", so a
        /// record saved to a node reads back the same.
        /// </summary>
        internal void Load(JObject node)
        {
            this.appid = node.Value<string>("appid");
            this.startTime = node.Value<long>("startTime");
            this.count = node.Value<int>("count");
        }

        /// <summary>
        /// Overwrites any values already stored under these keys in node.
        /// </summary>
        internal void Save(JObject node)
        {
            node["appid"] = this.appid;
            node["startTime"] = this.startTime;
            node["count"] = this.count;
        }
    }

    internal class TipShow
    {
        public int TipID { get; set; }
        public int ShowCount { get; set; }

        /// <summary>
        /// Reads "tipId" and "showCount", the same keys Save writes.
        /// </summary>
        public void Load(JObject node)
        {
            this.TipID = node.Value<int>("tipId");
            this.ShowCount = node.Value<int>("showCount");
        }

        public void Save(JObject node)
        {
            node["tipId"] = TipID;
            node["showCount"] = this.ShowCount;
        }
    }
}
