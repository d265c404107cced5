/*
 * Holds one application's entry in an update response: its id and name, the downloadable packages
 * and the version records, with lookups by version code and by version id. It is built in one of
 * three ways. From a JSON node, it reads "app_id", "app_name", a "versions" object and a
 * "packages" array. It can also wrap a single local setup file, or take package and version lists
 * that were already prepared. Save writes back the same JSON shape the node constructor reads. The
 * two lookup dictionaries are filled only when parsing JSON, so GetVersion finds nothing on
 * objects built the other ways.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

namespace Syromex.AppFramework.Services
{
    internal class UpdateProduction : IUpdateProduction
    {
        private UpdateResponse owner;
        private string id;
        private string name;

        private UpdatePackageCollection packages;
        private IUpdateVersionCollection versions;        
        /// <summary>
        /// Indexes are filled only by the JSON constructor; a later version with the same
        /// VersionCode or Id overwrites the earlier dictionary entry, while the versions list keeps
        /// both.
        /// </summary>
        private Dictionary<int, UpdateVersion> versionsDict = new Dictionary<int, UpdateVersion>();
        private Dictionary<string, UpdateVersion> versionIdDict = new Dictionary<string, UpdateVersion>();
        /// <summary>
        /// Base constructor that every other constructor chains to, so packages and versions are
        /// never null.
        /// </summary>
        public UpdateProduction(UpdateResponse owner)
        {
            this.owner = owner;

            this.packages = new UpdatePackageCollection();
            this.versions = new UpdateVersionCollection();
        }

        public UpdateProduction(UpdateResponse owner, JObject node) : this(owner)
        {
            this.id = Convert.ToString(node["app_id"]);
            this.name = Convert.ToString(node["app_name"]);
            
            {
                // The "versions" key is optional; each property's name and object value are handed
                // to UpdateVersion together.
                JToken versions = node["versions"];
                if (versions != null)
                {
                    UpdateVersion v;
                    foreach (JProperty p in versions)
                    {
                        v = new UpdateVersion(this, p.Name, (JObject)p.Value);
                        this.versions.Add(v);
                        this.versionsDict[v.VersionCode] = v;
                        this.versionIdDict[v.Id] = v;
                    }
                }
            }

            {
                UpdatePackage pack;
                // Each array element is cast to JObject and wrapped in an UpdatePackage that keeps
                // this production as its parent.
                foreach (JObject n in node["packages"])
                {
                    pack = new UpdatePackage(this, n);
                    this.packages.Add(pack);
                }
            }
        }

        /// <summary>
        /// Produces a production with exactly one package for a local setup file and no version
        /// records.
        /// </summary>
        public UpdateProduction(UpdateResponse owner, Production production, string setupFilePath, string versionName, int versionCode)
            : this(owner)
        {
            this.id = production.Id;
            this.name = production.Name;
            this.packages.Add(new UpdatePackage(this, setupFilePath, versionName, versionCode));
        }

        public UpdateProduction(UpdateResponse owner, IProduction production, List<UpdatePackage> packages,
            List<IUpdateVersion> updateVersions)
            : this(owner)
        {
            this.id = production.Id;
            this.name = production.Name;
            // Tracks the highest ProductVersionCode among the packages. Example: packages with
            // codes 5 and 7 give 7, so versions coded 3, 7 and 9 keep only 3 and 7.
            int currentVersionCode = 0;
            foreach (UpdatePackage p in packages)
            {
                if (p.ProductVersionCode > currentVersionCode)
                {
                    currentVersionCode = p.ProductVersionCode;
                }

                this.packages.Add(p);
            }

            foreach (IUpdateVersion uv in updateVersions)
            {
                if (currentVersionCode > 0)
                {
                    if (uv.VersionCode <= currentVersionCode)
                    {
                        this.versions.Add(uv);                        
                    }
                }
            }

            // If filtering kept nothing, every supplied version is added unfiltered. This happens
            // when no package had a positive code or all versions were newer than the packages.
            if (versions.Count == 0)
            {
                foreach (IUpdateVersion uv in updateVersions)
                {
                    this.versions.Add(uv);
                }
            }
        }        

        /// <summary>
        /// Packages are written as an array and versions as an object keyed by each version's Id.
        /// The node must not already hold "packages" or "versions", since JObject.Add fails on an
        /// existing key.
        /// </summary>
        public void Save(JObject node)
        {
            node["app_id"] = this.id;
            node["app_name"] = this.name;

            JArray packs = new JArray();
            node.Add("packages", packs);

            JObject packNode;
            foreach (UpdatePackage pack in this.packages)
            {
                packNode = new JObject();
                pack.Save(packNode);
                packs.Add(packNode);
            }

            {
                JObject versions = new JObject();
                node.Add("versions", versions);
                JObject verNode;
                foreach (UpdateVersion v in this.versions)
                {
                    verNode = new JObject();
                    v.Save(verNode);
                    versions.Add(v.Id, verNode);
                }
            }
        }

        public UpdateResponse Owner
        {
            get { return owner; }
        }

        public string Id
        {
            get { return this.id; }
        }

        public string Name
        {
            get { return this.name; }
        }

        /// <summary>
        /// Empty string when there are no versions; otherwise the text of the version
        /// HighestVersion picks.
        /// </summary>
        public string WhatsNew
        {
            get
            {                
                UpdateVersion version = this.HighestVersion;
                if (version != null)
                {
                    return version.WhatsNew;
                }

                return string.Empty;
            }
        }

        public IUpdateVersionCollection Versions
        {
            get { return this.versions; }
        }

        public UpdatePackageCollection Packages
        {
            get { return this.packages; }
        }

        IUpdatePackageCollection IUpdateProduction.Packages
        {
            get { return this.packages; }
        }

        public string WhatsNewHtml
        {
            get 
            {
                UpdateVersion version = this.HighestVersion;
                if (version != null)
                {
                    return version.WhatsNewHtml;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns null when the code was not indexed, including for productions not parsed from
        /// JSON.
        /// </summary>
        public UpdateVersion GetVersion(int currentVersionCode)
        {
            UpdateVersion v;
            this.versionsDict.TryGetValue(currentVersionCode, out v);
            return v;
        }

        public UpdateVersion GetVersion(string versionId)
        {
            if (!string.IsNullOrEmpty(versionId))
            {
                UpdateVersion v;
                this.versionIdDict.TryGetValue(versionId, out v);
                return v;                
            }
            return null;
        }

        /// <summary>
        /// Linear scan that keeps any version whose CompareTo against the current maximum is
        /// positive, starting from null; returns null for an empty list.
        /// </summary>
        public UpdateVersion HighestVersion
        {
            get 
            {
                UpdateVersion maxVersion = null;
                foreach (UpdateVersion c in this.versions)
                {
                    if (c.CompareTo(maxVersion) > 0)
                    {
                        maxVersion = c;
                    }
                }
                return maxVersion;
            }
        }
    }
}
