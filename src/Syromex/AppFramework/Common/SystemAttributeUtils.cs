/*
 * Holds one process-wide set of proxy and server connection settings, read from the JSON file at
 * Configuration.Config.SystemConfigPath when the single instance is built. Load(JObject) and
 * Save(JObject) map the nine fields to same-named JSON keys, and the parameterless Load and Save
 * add the file access around them. Both of those take the same lock, so a reload and a save cannot
 * interleave. A missing file is replaced at once by defaults that are written out, while read and
 * write errors are only logged, so callers never get an exception but may get partly filled
 * fields.
 */
using System;
using System.Text;

using Newtonsoft.Json.Linq;
using System.IO;

namespace Syromex.AppFramework.Common
{
    public class SystemAttributeUtils
    {
        /// <summary>
        /// Private so the static field is the only instance; loading here means the settings are
        /// ready the first time Instance is read.
        /// </summary>
        private SystemAttributeUtils()
        {
            Load();
        }
        public static SystemAttributeUtils Instance
        {
            get
            {
                return instance;
            }
        }

        private int proxyType;
        public int ProxyType
        {
            get
            {
                return this.proxyType;
            }
            set
            {
                this.proxyType = value;
            }
        }

        private string proxyServer;
        public string ProxyServer
        {
            get
            {
                return this.proxyServer;
            }
            set
            {
                this.proxyServer = value;
            }
        }

        private int proxyPort;
        public int ProxyPort
        {
            get
            {
                return this.proxyPort;
            }
            set
            {
                this.proxyPort = value;
            }
        }

        private string userName;
        public string UserName
        {
            get
            {
                return this.userName;
            }
            set
            {
                this.userName = value;
            }
        }

        private string password;
        public string Password
        {
            get
            {
                return this.password;
            }
            set
            {
                this.password = value;
            }
        }

        private string domain;
        public string Domain
        {
            get
            {
                return this.domain;
            }
            set
            {
                this.domain = value;
            }
        }

        private int serverType;
        public int ServerType
        {
            get
            {
                return this.serverType;
            }
            set
            {
                this.serverType = value;
            }
        }

        private string serverAddr;
        public string ServerAddr
        {
            get
            {
                return this.serverAddr;
            }
            set
            {
                this.serverAddr = value;
            }
        }

        private int serverPort;
        public int ServerPort
        {
            get
            {
                return this.serverPort;
            }
            set
            {
                this.serverPort = value;
            }
        }



        /// <summary>
        /// Reads every field from its key with Newtonsoft's Value&lt;T&gt; conversion; the key
        /// names must match those Save(JObject) writes, or a saved value will not be read back.
        /// </summary>
        internal void Load(JObject node)
        {
            proxyType = node.Value<int>("proxyType");
            proxyServer = node.Value<string>("proxyServer");
            proxyPort = node.Value<int>("proxyPort");
            userName = node.Value<string>("userName");
            password = node.Value<string>("password");
            domain = node.Value<string>("domain");
            serverType = node.Value<int>("serverType");
            serverAddr = node.Value<string>("serverAddr");
            serverPort = node.Value<int>("serverPort");
        }

        /// <summary>
        /// Writes all nine fields, replacing any existing keys of the same names.
        /// </summary>
        internal void Save(JObject node)
        {
            node["proxyType"] = proxyType;
            node["proxyServer"] = proxyServer;
            node["proxyPort"] = proxyPort;
            node["userName"] = userName;
            node["password"] = password;
            node["domain"] = domain;
            node["serverType"] = serverType;
            node["serverAddr"] = serverAddr;
            node["serverPort"] = serverPort;
        }

        /// <summary>
        /// Under the lock, fills the fields from the file, or, when no file exists, sets defaults
        /// and creates the file.
        /// </summary>
        private void Load()
        {
            try
            {
                string filePath;
                JObject node;
                lock (SyncObject)
                {
                    filePath = Configuration.Config.SystemConfigPath;
                    if (File.Exists(filePath))
                    {
                        node = (JObject)JsonFileUtils.Load(filePath, Encoding.UTF8);
                        // A file that exists but yields no object leaves the fields as they were;
                        // on first construction that is 0 and null, not the values Init sets.
                        if (node != null)
                        {
                            Load(node);
                        }
                    }
                    else
                    {
                        // Init must come first so the new file holds defaults; Save takes the same
                        // lock again, which the C# lock allows for the thread already holding it.
                        Init();
                        Save();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, including a file root that is not a JObject and
                // so fails the cast, leaving whatever fields were already assigned.
                Loger.Write("Load SystemAttribute Error:" , ex);
            }
        }

        /// <summary>
        /// Defaults used only when no settings file exists: proxy type 2, empty strings and zero
        /// ports.
        /// </summary>
        private void Init()
        {
            proxyType = 2;
            proxyServer = string.Empty;
            proxyPort = 0;
            userName = string.Empty;
            password = string.Empty;
            domain = string.Empty;
            serverType = 0;
            serverAddr = string.Empty;
            serverPort = 0;
        }

        /// <summary>
        /// Builds a fresh object from the current fields, so the written file holds only the keys
        /// Save(JObject) produces.
        /// </summary>
        public void Save()
        {
            try
            {
                string filePath;
                JObject node;
                lock (SyncObject)
                {
                    filePath = Configuration.Config.SystemConfigPath;
                    node = new JObject();
                    Save(node);
                    // Sealed, as the file holds the proxy password; Load reads sealed and plain files.
                    JsonFileUtils.Save(node, filePath, Encoding.UTF8, FileEncryptAlgorithm.AES);
                }
            }
            catch (Exception ex)
            {
                Loger.Write("Save SystemAttributeUtils Error:" , ex);
            }
        }
        /// <summary>
        /// Re-reads the file into this same instance; if the file has been removed, defaults are
        /// restored and written.
        /// </summary>
        public void Reload()
        {
            Load();
        }
        /// <summary>
        /// Instance field initializers run before the constructor body, so this lock object already
        /// exists when the constructor calls Load.
        /// </summary>
        private object SyncObject = new object();

        /// <summary>
        /// Built during type initialization; construction cannot throw because Load catches
        /// everything, so Instance is always non-null.
        /// </summary>
        private readonly static SystemAttributeUtils instance = new SystemAttributeUtils();
    }
}
