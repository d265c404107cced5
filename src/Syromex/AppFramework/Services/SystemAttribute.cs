/*
 * A single instance loads two settings from a JSON file when the type is first used and rewrites
 * the whole file on every property set. A lock serializes the file reads and writes.
 */
using System;
using System.IO;
using System.Text;

using Newtonsoft.Json.Linq;

using Syromex.AppFramework.Common;
using Syromex.AppFramework.Configuration;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// Process-wide pop-up settings kept in Config.SystemAttribPath: the language of the WAS
    /// configuration and whether system pop-ups are forbidden. Each change is written at once.
    /// </summary>
    internal class SystemAttribute
    {
        private string language;
        private bool popforbidden;
        /// <summary>
        /// Guards only Load and Save; the property setters assign their fields outside it.
        /// </summary>
        private object syncObject = new object();

        private SystemAttribute()
        {
            Load();
        }

        public static SystemAttribute Instance
        {
            get { return instance; }
        }

        public string Language
        {
            // An unset or empty stored language falls back to the current language, but Save
            // writes the stored field, so the fallback itself is never saved.
            get { return string.IsNullOrEmpty(language) ? ProductionManager.CurrentLanguage : language; }
            set
            {
                language = value;
                Save();
            }
        }

        public bool Popforbidden
        {
            get { return popforbidden; }
            set
            {
                popforbidden = value;
                Save();
            }
        }

        /// <summary>
        /// Any failure is logged and leaves the defaults, a null language and popforbidden false; a
        /// missing "popforbidden" key also gives false.
        /// </summary>
        private void Load()
        {
            try
            {
                lock (syncObject)
                {
                    string filePath = Config.SystemAttribPath;
                    if (File.Exists(filePath))
                    {
                        JObject node = JsonFileUtils.Load(filePath, Encoding.UTF8) as JObject;
                        if (node != null)
                        {
                            language = node.Value<string>("language");
                            popforbidden = node.Value<bool?>("popforbidden") ?? false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.Write("Load SystemAttribute Error:", ex);
            }
        }

        public void Save()
        {
            try
            {
                lock (syncObject)
                {
                    JObject node = new JObject();
                    node["language"] = language;
                    node["popforbidden"] = popforbidden;
                    // Both fields are written every time, so setting one property also saves the
                    // current value of the other.
                    JsonFileUtils.Save(node, Config.SystemAttribPath, Encoding.UTF8, FileEncryptAlgorithm.None);
                }
            }
            catch (Exception ex)
            {
                Loger.Write("Save SystemAttribute Error:", ex);
            }
        }

        /// <summary>
        /// Built by the static initializer, so Load runs once, before the first use of Instance.
        /// </summary>
        private readonly static SystemAttribute instance = new SystemAttribute();
    }
}
