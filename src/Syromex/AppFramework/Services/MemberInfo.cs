/*
 * Extends the token store with a member's profile. Load and Save read and write the profile fields
 * as child values of the same XML element the base class persists, and they call the base first so
 * tokens and member id are handled before the profile. LoadTokens fills the tokens, member id and
 * forum links from a JSON response instead. OnLogout blanks the profile and then hands off to the
 * base, which resets the tokens and saves the file, so the file that gets written holds the
 * cleared profile.
 */
using System;
using System.Xml;
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
    internal class MemberInfo : WasTokenManager, IMemberInfo
    {
        protected string uid;
        protected string nickName;
        protected string email;
        protected string firstName;
        protected string lastName;
        protected string avatarUrl;
        protected DateTime createdDate;
        protected string forumLoginUrl;
        protected string forumLogoutUrl;
        protected string tmpMemberID;

        /// <summary>
        /// Internal, so other framework code can set it directly; it is persisted as "1" or "0".
        /// </summary>
        internal bool isThirdPartyLogin;

        protected override void Load(XmlElement node)
        {
            // Runs first; if the base throws, for example on a Blacklist value that bool.Parse
            // rejects, none of the profile fields below are read.
            base.Load(node);

            uid = XmlElementHelper.GetValue(node, "uid");
            nickName = XmlElementHelper.GetValue(node, "NickName");
            email = XmlElementHelper.GetValue(node, "Email");
            firstName = XmlElementHelper.GetValue(node, "FirstName");
            lastName = XmlElementHelper.GetValue(node, "LastName");
            avatarUrl = XmlElementHelper.GetValue(node, "AvatarUrl");
            // A missing or unparsable CreatedDate falls back to DateTime.MinValue, the same value
            // OnLogout resets it to.
            createdDate = DateTimeUtils.DateTimeFromString(XmlElementHelper.GetValue(node, "CreatedDate"), DateTime.MinValue);
            forumLoginUrl = XmlElementHelper.GetValue(node, "ForumLoginUrl");
            forumLogoutUrl = XmlElementHelper.GetValue(node, "ForumLogoutUrl");
            tmpMemberID = XmlElementHelper.GetValue(node, "TempMemberId");
            // Only the exact text "1" counts as true; "0", "true" or a missing element all give
            // false.
            isThirdPartyLogin = XmlElementHelper.GetValue(node, "IsThirdPartyLogin", "0") == "1";
        }

        protected override void Save(XmlElement node)
        {
            base.Save(node);

            XmlElementHelper.SetValue(node, "uid", uid);
            XmlElementHelper.SetValue(node, "NickName", nickName);
            XmlElementHelper.SetValue(node, "Email", email);
            XmlElementHelper.SetValue(node, "FirstName", firstName);
            XmlElementHelper.SetValue(node, "LastName", lastName);
            XmlElementHelper.SetValue(node, "AvatarUrl", avatarUrl);
            // This must stay in a format that DateTimeFromString in Load accepts, or the date
            // reloads as DateTime.MinValue.
            XmlElementHelper.SetValue(node, "CreatedDate", DateTimeUtils.ToWasString(createdDate));
            XmlElementHelper.SetValue(node, "ForumLoginUrl", forumLoginUrl);
            XmlElementHelper.SetValue(node, "ForumLogoutUrl", forumLogoutUrl);
            XmlElementHelper.SetValue(node, "TempMemberId", tmpMemberID);
            XmlElementHelper.SetValue(node, "IsThirdPartyLogin", isThirdPartyLogin ? "1" : "0");
        }

        public override void OnLogout()
        {
            // tmpMemberID is not reset here, so the temporary id survives a logout.
            uid = string.Empty;
            email = string.Empty;
            firstName = string.Empty;
            lastName = string.Empty;
            lastName = string.Empty;
            nickName = string.Empty;
            avatarUrl = string.Empty;
            forumLoginUrl = string.Empty;
            forumLogoutUrl = string.Empty;
            createdDate = DateTime.MinValue;
            isThirdPartyLogin = false;

            // Called last because the base saves the token file; clearing the profile first means
            // the written file no longer holds it.
            base.OnLogout();
        }

        /// <summary>
        /// Missing keys read through Value&lt;T&gt; come back as null, false or 0, so an absent
        /// is_blacklist clears the blacklist flag.
        /// </summary>
        public void LoadTokens(JObject node, DateTime lastModifiedTime)
        {
            // Each token is built from the response value, the caller's timestamp and the matching
            // expiry value; the AccessToken and RefreshToken setters also clear the logged-out
            // flag.
            AccessToken = new WasToken(node.Value<string>("access_token"), lastModifiedTime, node.Value<string>("access_token_expires"));
            RefreshToken = new WasToken(node.Value<string>("refresh_token"), lastModifiedTime, node.Value<string>("refresh_token_expires"));
            MemberId = node.Value<string>("member_id");
            Blacklist = node.Value<bool>("is_blacklist");
            forumLoginUrl = node.Value<string>("forum_login_url");
            // An empty or missing forum_login_url is replaced by a fixed default; forum_logout_url
            // gets no such fallback.
            if (string.IsNullOrEmpty(forumLoginUrl))
            {
                forumLoginUrl = "http://community.example/forum/";
            }
            forumLogoutUrl = node.Value<string>("forum_logout_url");
            // Set after MemberId, whose setter cleared the logged-out flag: an empty member_id
            // turns the flag back on, so HasLogon reports false.
            HasLogon = !string.IsNullOrEmpty(memberId);
            // is_tuser must equal 1; any other number, or a missing key read as 0, gives false.
            isThirdPartyLogin = node.Value<int>("is_tuser") == 1;
        }

        public string UID
        {
            get
            {
                return uid;
            }
        }

        /// <summary>
        /// Returns the member id held by the base class, not the uid read from XML.
        /// </summary>
        public string Id
        {
            get { return this.memberId; }
        }

        public string TempMemberId
        {
            get { return tmpMemberID; }
            internal set { tmpMemberID = value; }
        }

        public string FirstName
        {
            get
            {
                return this.firstName;
            }
            set
            {
                this.firstName = value;
            }
        }

        public string LastName
        {
            get
            {
                return lastName;
            }
            set
            {
                lastName = value;
            }
        }

        public string NickName
        {
            get { return this.nickName; }
            set { this.nickName = value; }
        }

        public string Email
        {
            get
            {
                return this.email;
            }
            set
            {
                this.email = value;
            }
        }

        public string AvatarUrl
        {
            get { return this.avatarUrl; }
            set { this.avatarUrl = value; }
        }

        public DateTime CreateDate
        {
            get { return this.createdDate; }
        }

        public string ForumLoginUrl
        {
            get { return forumLoginUrl; }
        }

        public string ForumLogoutUrl
        {
            get { return forumLogoutUrl; }
        }

        public bool IsThirdPartyLogin
        {
            get { return isThirdPartyLogin; }
        }
    }
}
