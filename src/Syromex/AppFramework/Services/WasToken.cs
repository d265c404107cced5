using System;
using System.Xml;
using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// A token of the web service: its value, when it was issued (the server time of the answer
    /// that carried it) and how many seconds it stays valid.
    /// </summary>
    internal class WasToken
    {
        private string value;
        private DateTime issued;
        private long expires;

        public WasToken()
        {
            Reset();
        }

        public WasToken(string value, DateTime issued, string expires)
        {
            Init(value, issued, expires);
        }

        /// <summary>
        /// expires is the number of seconds of validity; text that is no number gives 0, a token
        /// that is never valid.
        /// </summary>
        public void Init(string value, DateTime issued, string expires)
        {
            this.value = value ?? string.Empty;
            this.issued = issued;
            if (!long.TryParse(expires, out this.expires))
            {
                this.expires = 0;
            }
        }

        public void Reset()
        {
            this.value = string.Empty;
            this.issued = DateTime.MinValue;
            this.expires = 0;
        }

        public void Assign(WasToken token)
        {
            if (token == null)
            {
                Reset();
                return;
            }

            this.value = token.value;
            this.issued = token.issued;
            this.expires = token.expires;
        }

        public string Value
        {
            get { return value; }
        }

        /// <summary>
        /// Valid while it has a value and the online clock is before issue time plus expires.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return !string.IsNullOrEmpty(value) && issued != DateTime.MinValue
                    && OnlineDateTime.Now < issued.AddSeconds(expires);
            }
        }

        /// <summary>
        /// A missing node leaves an empty token.
        /// </summary>
        public void Load(XmlElement node)
        {
            Reset();
            if (node != null)
            {
                Init(XmlElementHelper.GetValue(node, "Value"),
                    DateTimeUtils.DateTimeFromString(XmlElementHelper.GetValue(node, "Issued"), DateTime.MinValue),
                    XmlElementHelper.GetValue(node, "Expires"));
            }
        }

        public void Save(XmlElement node)
        {
            XmlElementHelper.SetValue(node, "Value", value);
            XmlElementHelper.SetValue(node, "Issued", issued == DateTime.MinValue ? string.Empty : DateTimeUtils.ToWasString(issued));
            XmlElementHelper.SetValue(node, "Expires", expires.ToString());
        }
    }
}
