/*
 * Keeps the signed-in member's access and refresh tokens, member id, user name and blacklist flag,
 * and persists them as an XML file with a TokenStore root, saved with FileEncryptAlgorithm.AES.
 * The constructor loads the stored file at once; Save and OnLogout write it back, and the virtual
 * Load and Save on an XmlElement let subclasses add their own values to the same root.
 * TokenStorePath picks the .dat file with the largest numeric name and deletes the others. The
 * hasLogoutOrError flag is set by logout and cleared by the token and member id setters, and it
 * gates HasLogon.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Configuration;
using Syromex.AppFramework.Tasks;
namespace Syromex.AppFramework.Services
{
    internal class WasTokenManager : MarshalByRefLifetimeObject
    {
        /// <summary>
        /// Static, so reads and writes by every instance in the process are serialized on one lock;
        /// only the file access itself is inside it.
        /// </summary>
        private static readonly object rwSyncObject = new object();

        private WasToken accessToken;
        private WasToken refreshToken;

        protected string userName;
        protected string memberId;
        protected bool blacklist;
        /// <summary>
        /// True after logout or after HasLogon is set false; HasLogon then reports false whatever
        /// the tokens say.
        /// </summary>
        private bool hasLogoutOrError;
        public WasTokenManager()
            : base()
        {
            this.accessToken = new WasToken();
            this.refreshToken = new WasToken();
            this.memberId = string.Empty;
            this.userName = string.Empty;

            // Load(XmlElement) is virtual, so a subclass override already runs here, before the
            // subclass constructor body.
            Load();
        }

        private long ToUnixTime(DateTime date)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Milliseconds since the Unix epoch in UTC; for example 1970-01-01 00:00:01 UTC gives
            // 1000. Save uses it to name fallback token files.
            return Convert.ToInt64((date.ToUniversalTime() - epoch).TotalMilliseconds);
        }

        //以最新时间文件为准,用来过来掉老版本token文件没删除导致读出多个文件的问题
        private string TokenStorePath()
        {

            // Used when the folder holds no .dat file whose name parses to a number above 0.
            string fileName = Config.TokenStorePath;

            // Throws if the folder does not exist; Load and Save catch that, and Save then creates
            // the folder.
            string[]  fileNames = Directory.GetFiles(Config.NewTokenStoreFolder, "*.dat");
            long lasttime = 0;
            foreach (string file in fileNames)
            {
                string filename=System.IO.Path.GetFileNameWithoutExtension(file);
                long curTime = 0;
                // A name that does not parse stays 0 and, because the test below is strictly
                // greater, can never be chosen.
                long.TryParse(filename, out curTime);

                if (lasttime < curTime)
                {
                    lasttime = curTime;
                    fileName = file;
                }
                
            }

            try
            {
                foreach (string file in fileNames)
                {
                    // Every other .dat file in the folder is deleted, so even Load can remove
                    // files; one failed delete silently stops the rest.
                    if (string.Compare(fileName, file) != 0)
                    {
                        File.Delete(file);
                    }
                }
            }
            catch { }

            return fileName;
        }

        public void Load()
        {
            try
            {
                string fileName = TokenStorePath();
                if (File.Exists(fileName))
                {
                    XmlDocument doc;
                    lock (rwSyncObject)
                    {
                        doc = XmlFileUtils.Load(fileName, System.Text.Encoding.UTF8);
                    }
                    XmlElement root = doc.DocumentElement;
                    if (root != null)
                    {
                        Load(root);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a partly read file can leave some fields
                // loaded and others at their earlier values.
                Loger.Write("Load Token Error: ", ex);
            }

        }



        public void Save()
        {
            try
            {
                string fileName = TokenStorePath();

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;

                XmlElement root = doc.CreateElement("TokenStore");
                doc.AppendChild(root);
                Save(root);
                 
                lock (rwSyncObject)
                {
                    // The file name comes from TokenStorePath, so it is either the newest numbered
                    // file or Config.TokenStorePath.
                    XmlFileUtils.Save(doc, fileName, System.Text.Encoding.UTF8, FileEncryptAlgorithm.AES);
                }
            }
            catch (Exception ex)
            {
                Loger.Write("Save Token Error: ", ex);

                try
                {
                    try
                    {
                        // Fallback path: make sure the folder exists, then write a fresh file
                        // named by the current Unix time in milliseconds, which TokenStorePath
                        // will pick as the newest on its next call.
                        if (!Directory.Exists(Config.NewTokenStoreFolder))
                            Directory.CreateDirectory(Config.NewTokenStoreFolder);
                    }
                    catch (Exception e)
                    {
                        Loger.Write("new Save CreateDirectory  Error: ", e);
                    }


                    long unixtime = ToUnixTime(System.DateTime.Now);
                    string newfilename = System.IO.Path.Combine(Config.NewTokenStoreFolder, unixtime.ToString() + ".dat");

                    XmlDocument newdoc = new XmlDocument();
                    newdoc.XmlResolver = null;

                    XmlElement newroot = newdoc.CreateElement("TokenStore");
                    newdoc.AppendChild(newroot);
                    Save(newroot);

                    XmlFileUtils.Save(newdoc, newfilename, System.Text.Encoding.UTF8, FileEncryptAlgorithm.AES);
                }
                catch (Exception e)
                {
                    Loger.Write("new Save Token Error: ", e);
                }
            }
        }


        protected virtual void Load(XmlElement node)
        {
            this.accessToken.Load((XmlElement)XmlElementHelper.FindChild(node, "AccessToken"));
            this.refreshToken.Load((XmlElement)XmlElementHelper.FindChild(node, "RefreshToken"));

            this.memberId = XmlElementHelper.GetValue(node, "MemberId");
            this.userName = XmlElementHelper.GetValue(node, "UserName");

            // Only text that bool.Parse accepts is allowed; anything else throws and aborts Load
            // with the fields above already set.
            this.blacklist = bool.Parse(XmlElementHelper.GetValue(node, "Blacklist", "False"));
        }

        protected virtual void Save(XmlElement node)
        {
            this.accessToken.Save(XmlElementHelper.AddChild(node, "AccessToken"));
            this.refreshToken.Save(XmlElementHelper.AddChild(node, "RefreshToken"));

            XmlElementHelper.SetValue(node, "MemberId", this.memberId);
            XmlElementHelper.SetValue(node, "UserName", this.userName);

            XmlElementHelper.SetValue(node, "Blacklist", this.blacklist);
        }

        public virtual void OnLogout()
        {
            this.memberId = string.Empty;
            this.userName = string.Empty;

            this.accessToken.Reset();
            this.refreshToken.Reset();

            // The flag itself is not written by Save; the file only ends up with empty ids and
            // reset tokens.
            this.hasLogoutOrError = true;

            this.Save();
        }

        public bool HasLogon
        {
            get
            {
                // True only when the flag is not set, a member id is present and the access token
                // reports IsValid.
                return !hasLogoutOrError && !string.IsNullOrEmpty(memberId) && this.accessToken.IsValid;
            }
            set
            {
                // Setting true only clears the flag; it cannot make HasLogon true without a member
                // id and a valid token.
                this.hasLogoutOrError = !value;
            }
        }

        public WasToken AccessToken
        {
            get { return this.accessToken; }
            set
            {
                // Assigns into the existing token object rather than replacing the field, then
                // clears the logged-out flag.
                this.accessToken.Assign(value);

                this.hasLogoutOrError = false;
            }
        }

        public WasToken RefreshToken
        {
            get { return this.refreshToken; }
            set
            {
                this.refreshToken.Assign(value);

                this.hasLogoutOrError = false;
            }
        }

        internal string MemberId
        {
            get { return this.memberId; }
            set
            {
                this.memberId = value;

                this.hasLogoutOrError = false;
            }
        }

        public string UserName
        {
            get { return this.userName; }
            set { this.userName = value; }
        }

        public bool Blacklist
        {
            get { return blacklist; }
            set { blacklist = value; }
        }
    }
}
