/*
 * Represents the result of an update check for one product. It holds reminder settings, the
 * UpdateProduction entries, an optional default host and, in narrowed copies, a separate list of
 * packages to download. An instance is built in one of four ways: by parsing a JSON node, by
 * wrapping one local setup file, by reloading the ready-update file at Config.GetReadyUpdatePath,
 * or by narrowing an existing response to chosen packages and versions. Changing NeverRemind, or
 * assigning IsRemind, rewrites that file through SaveToFile. The download methods pass this object
 * to task classes, and most other properties aggregate over every production's packages or
 * versions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

using Syromex.AppFramework.Common;
using Syromex.AppFramework.Configuration;
using Syromex.AppFramework.Tasks;

using Newtonsoft.Json.Linq;

namespace Syromex.AppFramework.Services
{
    internal class UpdateResponse : MarshalByRefLifetimeObject, IUpdateResponse, IDownloadable
    {
        private int useVersionCode;
        private bool neverRemind;
        private DateTime remidTime;
        private DateTime responseTime;
        private IProduction production;

        private UpdateProductionCollection productions;
        /// <summary>
        /// Set only by the narrowing constructor and null otherwise; DownloadPackageCount treats
        /// null as zero.
        /// </summary>
        private List<UpdatePackage> downloadPackages;
        private string defaultHost;

        /// <summary>
        /// Private base constructor; every public path chains here so productions is never null.
        /// </summary>
        private UpdateResponse(IProduction production) 
        {
            this.production = production;

            this.productions = new UpdateProductionCollection();
        }

        public UpdateResponse(IProduction production, JObject node) : this(production)
        {
            if (node != null)
            {
                JToken token;
                // When "use_version_code" is absent, the product's own current VersionCode is used
                // instead.
                if(node.TryGetValue("use_version_code", out token))
                {
                    this.useVersionCode = token.Value<int>();
                }
                else
                {
                    this.useVersionCode = production.VersionCode;
                }
                this.neverRemind = node.Value<bool>("never_remind");                
                this.remidTime = node.Value<DateTime>("remid_time");
                // Marks the parse moment; FromFile(Production) later replaces this with the file's
                // last write time.
                this.responseTime = OnlineDateTime.Now;

                // Each element of "apps" becomes an UpdateProduction owned by this response.
                JToken apps = node["apps"];
                if (apps != null)
                {
                    UpdateProduction product;
                    foreach (JObject n in apps)
                    {
                        product = new UpdateProduction(this, n);
                        this.productions.Add(product);
                    }                    
                }

                {
                    // Only the "default" entry of "sites" is kept. Save does not write defaultHost
                    // back, so a reloaded file has none.
                    JToken sites = node["sites"];
                    if (sites != null)
                    {
                        this.defaultHost = sites.Value<string>("default");
                    }
                }
            }
        }

        /// <summary>
        /// Copies the reminder settings and response time from an existing response but not its
        /// productions. It builds a single production from the given packages and versions, which
        /// that constructor filters by the highest package version code.
        /// </summary>
        public UpdateResponse(UpdateResponse response, List<UpdatePackage> updatePackages, List<UpdatePackage> downloadPackages,
            List<IUpdateVersion> versions)
            : this(response.production)
        {
            this.useVersionCode = response.UseVersionCode;
            this.neverRemind = response.NeverRemind;
            this.remidTime = response.remidTime;
            this.responseTime = response.responseTime;
           
            productions.Add(new UpdateProduction(this, this.production, updatePackages, versions));
            this.downloadPackages = downloadPackages;
        }

        /// <summary>
        /// Starts the task before returning it, unlike GetDownloadTask, which returns an unstarted
        /// task.
        /// </summary>
        public IDownloadAsyncTask Download(bool autoInstall, object userState)
        {
            UpdateDownloadTask task = new UpdateDownloadTask(this, autoInstall, false, userState);
            task.Start();
            return task;
        }

        public IAsyncTask DownloadComponent(object userState)
        {
            ComponentDownloadTask task = new ComponentDownloadTask(this, userState);
            task.Start();
            return task;
        }

        public IDownloadAsyncTask GetDownloadTask(bool autoInstall, bool autoDownloadOnly, object userState)
        {
            UpdateDownloadTask task = new UpdateDownloadTask(this, autoInstall, autoDownloadOnly, userState);
            return task;
        }

        #region Save

        /// <summary>
        /// Touches no file: wraps one local setup package in a new response stamped with the
        /// current online time.
        /// </summary>
        internal static UpdateResponse FromFile(Production production, string setupFilePath, string versionName, int versionCode)
        {
            UpdateResponse response = new UpdateResponse(production);
            response.useVersionCode = production.VersionCode;

            response.responseTime = OnlineDateTime.Now;

            response.productions.Add(new UpdateProduction(response, production, setupFilePath, versionName, versionCode));
            return response;
        }

        /// <summary>
        /// Reloads the saved ready-update file for the product. It returns null when the file is
        /// missing, when loading yields null, or on any exception, which is logged; a non-object
        /// root fails the cast and lands in that catch.
        /// </summary>
        internal static UpdateResponse FromFile(Production production)
        {
            try
            {
                string fileName = Config.GetReadyUpdatePath(production.Id);
                if (System.IO.File.Exists(fileName))
                {
                    JObject node = (JObject)JsonFileUtils.Load(fileName, Encoding.UTF8);
                    if (node != null)
                    {
                        UpdateResponse response = new UpdateResponse(production, node);
                        response.responseTime = System.IO.File.GetLastWriteTime(fileName);
                        return response;
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.Write("Load Ready update error: ", ex);
            }
            return null;
        }

        public void SaveToFile()
        {
            JObject node = ToJObject();
            // Writes the ToJObject shape to the per-product path that FromFile(Production) reads
            // back.
            JsonFileUtils.Save(node, Config.GetReadyUpdatePath(production.Id), Encoding.UTF8, FileEncryptAlgorithm.Base64);
        }

        internal void DeleteFile()        
        {
            string filePath = Config.GetReadyUpdatePath(production.Id);
            FileUtils.SafeDeleteFile(filePath);
        }

        /// <summary>
        /// Only the version code, reminder flags and apps are written. Response time, default host
        /// and download packages are not, and the node must not already contain "apps".
        /// </summary>
        public void Save(JObject node)
        {
            JArray apps = new JArray();
            node["use_version_code"] = this.useVersionCode;
            node["never_remind"] = this.neverRemind;
            node["remid_time"] = this.remidTime;
            node.Add("apps", apps);
            JObject appNode;
            foreach (UpdateProduction product in this.productions)
            {
                appNode = new JObject();
                product.Save(appNode);
                apps.Add(appNode);
            }
        }

        public JObject ToJObject()
        {
            JObject node = new JObject();
            Save(node);
            return node;
        }

        #endregion

        public UpdateProductionCollection Updates
        {
            get { return productions; }
        }

        IUpdateProductionCollection IUpdateResponse.Updates
        {
            get { return productions; }
        }        

        public List<UpdatePackage> DownloadPackages
        {
            get { return this.downloadPackages; }
        }

        public DateTime ResponseTime
        {
            get { return this.responseTime; }
        }

        /// <summary>
        /// The file is rewritten only when the value actually changes.
        /// </summary>
        public bool NeverRemind
        {
            get { return this.neverRemind; }
            set
            {
                if (value != this.neverRemind)
                {
                    this.neverRemind = value;
                    this.SaveToFile();
                }
            }
        }

        public bool IsRemind
        {
            // True when remidTime lies within one day of now in either direction. Example: stamped
            // 10 hours ago gives 0.42 days, which is true; 30 hours gives 1.25, which is false.
            get { return Math.Abs((OnlineDateTime.Now - this.remidTime).TotalDays) < 1; }
            // The assigned value is ignored: any assignment stamps the current online time and
            // saves the file.
            set
            {
                this.remidTime = OnlineDateTime.Now;
                this.SaveToFile();
            }
        }

        public bool HasNew
        {
            get
            {
                // Returns true as soon as any production has at least one package.
                foreach (UpdateProduction c in this.productions)
                {
                    foreach (UpdatePackage up in c.Packages)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public string WhatsNew
        {
            get 
            {
                StringBuilder builder = new StringBuilder();
                string value;
                // Per production, uses the highest version's text when non-empty; otherwise each
                // package's text, each followed by a line break.
                foreach (UpdateProduction p in this.productions)
                {
                    value = p.WhatsNew;
                    if (!string.IsNullOrEmpty(value))
                    {
                        builder.AppendLine(value);
                    }
                    else
                    {
                        foreach (UpdatePackage c in p.Packages)
                        {
                            builder.Append(c.WhatsNew);
                            builder.AppendLine();
                        }
                    }
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Matches product ids case-insensitively and stops at the first match; null if none
        /// matches or that production has no versions.
        /// </summary>
        public UpdateVersion HighestVersion(string productId)
        {
            foreach (UpdateProduction p in this.productions)
            {
                if (string.Equals(p.Id, productId, StringComparison.OrdinalIgnoreCase))
                {
                    return p.HighestVersion;
                }
            }
            return null;
        }

        public UpdateVersion GetVersion(string productId, int currentVersionCode)
        {
             foreach (UpdateProduction p in this.productions)
            {
                if (string.Equals(p.Id, productId, StringComparison.OrdinalIgnoreCase))
                {
                    return p.GetVersion(currentVersionCode);
                }
            }
            return null;
        }

        /// <summary>
        /// Same CompareTo scan as UpdateProduction.HighestVersion, but across every production;
        /// null when no versions exist.
        /// </summary>
        public string HighestVersionName
        {
            get
            {
                IUpdateVersion maxVersion = null;
                foreach (UpdateProduction p in this.productions)
                {
                    foreach (UpdateVersion v in p.Versions)
                    {
                        if (v.CompareTo(maxVersion) > 0)
                        {
                            maxVersion = v;
                        }                        
                    }
                }

                if (maxVersion != null)
                {
                    return maxVersion.VersionName;
                }
                return null;
            }
        }

        public IProduction Production
        {
            get { return this.production; }
        }

        public int UseVersionCode
        {
            get { return this.useVersionCode; }            
        }

        /// <summary>
        /// True if any package has a non-empty LocalFileName that currently exists on disk.
        /// </summary>
        public bool HasReadyPackage
        {
            get 
            {
                string filePath;
                foreach (UpdateProduction p in this.productions)
                {
                    foreach (UpdatePackage pack in p.Packages)
                    {
                        filePath = pack.LocalFileName;
                        if (!string.IsNullOrEmpty(filePath) && File.Exists(filePath))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public int ProductionCount
        {
            get
            {
                // Counted by enumeration rather than read from a Count property.
                int count = 0;
                foreach (UpdateProduction pack in this.productions)
                {
                    count++;
                }
                return count;
            }
        }

        public int DownloadPackageCount
        {
            get
            {               
                if (this.downloadPackages != null)
                {
                    return this.downloadPackages.Count;                    
                }
                return 0;
            }
        }

        public int UpdatePackageCount
        {
            get 
            {
                int count = 0;
                foreach (UpdateProduction p in this.productions)
                {
                    foreach (UpdatePackage u in p.Packages)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// A null argument is ignored. Every package in every production whose PackageType and Id
        /// both match is removed.
        /// </summary>
        public void RemoveUpdatePackage(UpdatePackage compack)
        {
            if (compack == null)
            {
                return;
            }

            foreach (UpdateProduction p in this.productions)
            {
                // Iterates a copy so removing from p.Packages does not disturb the enumeration.
                foreach (UpdatePackage u in new List<IUpdatePackage>(p.Packages))
                {
                    if ((compack.PackageType == u.PackageType) && ((compack.Id == u.Id)))
                    {
                        p.Packages.Remove(u);
                    }
                }
            }
        }

        public string DefaultHost
        {
            get { return this.defaultHost; }
        }

        public string Sku
        {
            get { return production.Sku; }
        }

        /// <summary>
        /// Sum of Size over all packages in all productions; 0 when there are none.
        /// </summary>
        public long Size
        {
            get 
            {
                long totalSize = 0;
                foreach (UpdateProduction p in this.productions)
                {
                    foreach (UpdatePackage u in p.Packages)
                    {
                        totalSize += u.Size;
                    }
                }
                return totalSize;
            }
        }

        /// <summary>
        /// Release date of the first package found, or the current online time when no package
        /// exists.
        /// </summary>
        public DateTime ReleaseDate
        {
            get
            {
                foreach (UpdateProduction p in this.productions)
                {
                    foreach (UpdatePackage pack in p.Packages)
                    {
                        return pack.ReleaseDate;
                    }
                }
                return OnlineDateTime.Now;
            }
        }

        /// <summary>
        /// Returns the first non-empty HTML, checking each production's highest version before its
        /// packages. If none is found, it falls back to the plain WhatsNew text.
        /// </summary>
        public string WhatsNewHtml
        {
            get
            {
                string value;
                foreach (UpdateProduction p in this.productions)
                {
                    value = p.WhatsNewHtml;
                    if (!string.IsNullOrEmpty(value))
                    {
                        return value;
                    }

                    foreach (UpdatePackage c in p.Packages)
                    {
                        value = c.WhatsNewHtml;
                        if (!string.IsNullOrEmpty(value))
                        {
                            return value;
                        }
                    }
                }
                
                return this.WhatsNew;
            }
        }

        /// <summary>
        /// True only if every package reports IsUpgrade; also true when there are no packages at
        /// all.
        /// </summary>
        public bool IsUpgrade
        {
            get
            {
                foreach (UpdateProduction p in this.productions)
                {
                    foreach (UpdatePackage pack in p.Packages)
                    {
                        if (!pack.IsUpgrade)
                        {
                            return false;
                        }
                    }
                }
                return true;
            }
        }
    }    
}
