/*
 * Drives the member-account jobs (registration, login, token storage and refresh, auto-login, the
 * temporary id of an anonymous machine, profile save and load, avatar, password change, logout and
 * third-party login) through MemberServices against the test server. State is shared across tests
 * through statics: the member cached in MemberServices and the token files on disk. NewProcess
 * resets both, so each test can model a fresh start or a restart that keeps the stored tokens.
 * Every asynchronous call goes through Done, which waits up to 30 seconds, before its outcome is
 * checked.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using Stubs;
using Syromex.AppFramework.COM;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Configuration;
using Syromex.AppFramework.Services;
using Syromex.AppFramework.Tasks;
using Xunit;

namespace Syromex.AppFramework.Tests
{
    /// <summary>
    /// The member-account jobs through MemberServices and the member, against the web-service
    /// stand-in. Each test starts as a new process would: no member in memory, none stored.
    /// </summary>
    public class MemberTests : IDisposable
    {
        /// <summary>
        /// One per test instance; most of the state it works on is static, which is why NewProcess
        /// resets it.
        /// </summary>
        private readonly MemberServices services = new MemberServices();
        /// <summary>
        /// A GUID in "N" format is 32 hex digits, so every test instance registers a new account
        /// and never meets one left over from an earlier test or run.
        /// </summary>
        private readonly string email = "m" + Guid.NewGuid().ToString("N") + "@mail.example";

        public MemberTests()
        {
            // Fails the test at once if the test server has no address, before any request is
            // made.
            Assert.NotNull(TestServer.Address);
            // Starts every test with no member in memory and no stored tokens, whatever the
            // previous test left behind.
            NewProcess(true);
        }

        public void Dispose()
        {
            // Cleans up again so the next test does not start from this account's tokens.
            NewProcess(true);
        }

        /// <summary>
        /// Forgets the member in memory, as a new process starts, and the stored one if asked.
        /// </summary>
        private static void NewProcess(bool forgetStored)
        {
            if (forgetStored)
            {
                // Removes the main token store file; File.Delete does nothing when the file does
                // not exist.
                File.Delete(Config.TokenStorePath);
                // Also clears the fallback *.dat token files, so a later Assert.Single on that
                // folder counts only this test's file.
                foreach (string file in Directory.GetFiles(Config.NewTokenStoreFolder, "*.dat"))
                    File.Delete(file);
            }
            // Nulls the private static cache so the next MemberServices.CurrentMember builds a new
            // member; if the field is renamed, GetField returns null and this line throws.
            typeof(MemberServices).GetField("currentMember", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        private static IAsyncTask Done(IAsyncTask task)
        {
            // The assertion fails if the task has not finished within 30 seconds; the task is
            // returned so the caller can check its outcome in the same expression.
            Assert.True(task.WaitDone(30000));
            return task;
        }

        private void Register()
        {
            // The email is passed both as the account name and as the email address, so later
            // checks on member.Email can compare against the same string.
            IAsyncTask task = Done(services.Register(email, "pw1", "Nick", email, null));
            // ErrorText is the assertion message, so a failed registration shows the service's
            // reason.
            Assert.True(task.IsSuccessCompleted, task.ErrorText);
        }

        [Fact]
        public void RegisterLoginStoresTokensAndStartsTheOnlineClock()
        {
            Register();
            // Drops the session that registration left, so the login below has to build everything
            // itself.
            NewProcess(true);
            // Sets the online clock a day off: 86400 seconds from now. The check further down
            // passes only if login resets it to within 60 seconds of the local time.
            OnlineDateTime.Start(DateTime.Now.AddDays(-1));

            IAsyncTask task = Done(services.Login(email, "pw1", null));
            Assert.True(task.IsSuccessCompleted, task.ErrorText);
            IMember member = services.LogonMember;
            Assert.True(member.HasLogon);
            Assert.True(MemberServices.HasLogon);
            Assert.False(string.IsNullOrEmpty(member.Id));
            Assert.Equal(member.Id, MemberServices.LogonMemberId);
            Assert.Equal(email, member.Email);
            Assert.Equal("Nick", member.NickName);
            Assert.True(Math.Abs((OnlineDateTime.Now - DateTime.Now).TotalSeconds) < 60);

            // The tokens are kept for the next process.
            Assert.True(File.Exists(Config.TokenStorePath));
            // A new Member reads its id and tokens from the store, which shows what a later
            // process would get.
            Member stored = new Member();
            Assert.Equal(member.Id, stored.MemberId);
            Assert.True(stored.AccessToken.IsValid);
            Assert.True(stored.RefreshToken.IsValid);
        }

        [Fact]
        public void TokensGoToTheTokensFolderWhenTheStoreFileCannotBeWritten()
        {
            // A directory at the store file's path makes writing that file fail, which sends the
            // save to a *.dat file in the tokens folder.
            Directory.CreateDirectory(Config.TokenStorePath);
            try
            {
                Register();
                // Exactly one file, because NewProcess emptied the folder before the test.
                Assert.Single(Directory.GetFiles(Config.NewTokenStoreFolder, "*.dat"));
                Assert.Equal(services.LogonMember.Id, new Member().MemberId);
            }
            finally
            {
                // The directory is removed in finally; otherwise the NewProcess call in Dispose
                // would find a directory where it deletes a file.
                Directory.Delete(Config.TokenStorePath);
            }
        }

        [Fact]
        public void WrongPasswordFailsWithTheServiceErrorAndReportsIt()
        {
            Register();
            NewProcess(true);
            Directory.CreateDirectory(PathUtils.Combine(Config.RootFolder, "Log"));
            // Starts a local SMTP listener to receive the error report that the failed login
            // sends.
            SmtpStub smtp = new SmtpStub();
            // These settings are static, so they stay pointed at this listener for the rest of the
            // process.
            SendEmailHelper.email_host = "127.0.0.1";
            SendEmailHelper.email_port = smtp.Port;
            SendEmailHelper.isSSL = false;

            IAsyncTask task = Done(services.Login(email, "wrong", null));
            Assert.Equal(TaskCompletedStatus.Failed, task.CompletedStatus);
            // The error code and text come from the service's answer and are checked unchanged.
            Assert.Equal(2002, task.ErrorCode);
            Assert.Equal("wrong password", task.ErrorText);
            Assert.False(services.LogonMember.HasLogon);
            // After a failed login the id is the empty string, not null.
            Assert.Equal(string.Empty, MemberServices.LogonMemberId);
            // Waits up to 10 seconds for the report mail, because it may arrive after the login
            // task has finished.
            Assert.True(smtp.WaitMessage(10000));
            Assert.Contains("wrong password", smtp.Message);
        }

        [Fact]
        public void AutoLoginFromTheStoredTokenAndRefreshOfAnExpiredAccessToken()
        {
            Register();
            Member member = MemberServices.CurrentMember;
            string id = member.Id, oldAccess = member.AccessToken.Value;
            // Keeps the same token value but backdates its issue time by three hours, so the
            // stored access token is expired while the refresh token stays as issued.
            member.AccessToken = new WasToken(oldAccess, DateTime.Now.AddHours(-3), "60");
            // Persists the expired token so the next "process" loads it from the store.
            member.Save();
            // Clears only the in-memory member; the stored tokens are kept, as on a real restart.
            NewProcess(false);

            // Rebuilt from the store: it has the saved id, but it is not logged on until a load or
            // login runs.
            member = MemberServices.CurrentMember;
            Assert.Equal(id, member.Id);
            Assert.False(member.HasLogon);
            // A refresh load uses the stored refresh token to get a new access token; the value
            // differs from the old one.
            IAsyncTask task = Done(member.Load(SyncLoadKind.Refresh, null));
            Assert.True(task.IsSuccessCompleted, task.ErrorText);
            Assert.True(member.AccessToken.IsValid);
            Assert.NotEqual(oldAccess, member.AccessToken.Value);

            // Auto-login now succeeds with the refreshed tokens and keeps the same member id.
            task = Done(services.AutoLogin(null));
            Assert.True(task.IsSuccessCompleted, task.ErrorText);
            Assert.True(services.LogonMember.HasLogon);
            Assert.Equal(id, services.LogonMember.Id);
        }

        [Fact]
        public void AnAnonymousMachineGetsATemporaryMemberIdAtFirstStart()
        {
            // Runs with no stored tokens at all. The temporary id is written to the store in the
            // background, so the loop polls a new Member every 100 ms, up to 300 times (about 30
            // seconds).
            MemberServices.AutoLoginInternal();
            string stored = null;
            for (int i = 0; i < 300 && string.IsNullOrEmpty(stored); i++)
            {
                Thread.Sleep(100);
                stored = new Member().TempMemberId;
            }
            Assert.False(string.IsNullOrEmpty(stored));
            // The data-collection id is the stored temporary id, while the machine stays logged
            // off.
            Assert.Equal(stored, MemberServices.DataCollectionMemberId);
            Assert.False(services.LogonMember.HasLogon);
        }

        [Fact]
        public void SaveLoadAvatarPasswordAndLogout()
        {
            Register();
            IMember member = services.LogonMember;
            member.NickName = "Nick2";
            member.FirstName = "First";
            // The string passed to Save comes back as the task's AsyncState.
            IAsyncTask task = Done(member.Save("save"));
            Assert.True(task.IsSuccessCompleted, task.ErrorText);
            Assert.Equal("save", task.AsyncState);
            // A local edit that is never saved; the refresh load below must overwrite it with the
            // server's "Nick2".
            member.NickName = "local";
            Assert.True(Done(member.Load(SyncLoadKind.Refresh, null)).IsSuccessCompleted);
            Assert.Equal("Nick2", member.NickName);
            Assert.Equal("First", member.FirstName);

            // Without an avatar of its own the member gets the default one.
            IDownloadFileTask avatar = Done(member.GetAvatar(null)) as IDownloadFileTask;
            Assert.True(avatar.IsSuccessCompleted, avatar.ErrorText);
            // Byte-by-byte comparison with the avatar.png shipped in the app resources.
            Assert.Equal(File.ReadAllBytes(Path.Combine(Config.AppResourcesFolder, "avatar.png")), File.ReadAllBytes(avatar.DestFileName));

            // Seed 2 gives the same 3000 bytes on every run, so a failure can be reproduced.
            byte[] picture = new byte[3000];
            new Random(2).NextBytes(picture);
            // The MemoryStream is wrapped as a COM stream, which is the form SetAvatar takes.
            Assert.True(Done(member.SetAvatar(new ComStreamAdapter(new MemoryStream(picture)), "me.png", null)).IsSuccessCompleted);
            avatar = member.GetAvatar(null);
            Assert.True(Done(avatar).IsSuccessCompleted, avatar.ErrorText);
            // The downloaded file must now hold exactly the uploaded bytes.
            Assert.Equal(picture, File.ReadAllBytes(avatar.DestFileName));
            task = Done(member.SetAvatarInfo(new ComStreamAdapter(new MemoryStream(picture)), "me.png", "both"));
            Assert.True(task.IsSuccessCompleted, task.ErrorText);
            Assert.Equal("both", task.AsyncState);

            // A wrong old password fails with the same text as a failed login.
            task = Done(member.ResetPassword("bad", "pw2", null));
            Assert.Equal("wrong password", task.ErrorText);
            Assert.True(Done(member.ResetPassword("pw1", "pw2", null)).IsSuccessCompleted);

            task = Done(member.Logout("out"));
            Assert.True(task.IsSuccessCompleted, task.ErrorText);
            Assert.Equal("out", task.AsyncState);
            Assert.False(member.HasLogon);
            // Logout clears the stored member id to the empty string.
            Assert.Equal(string.Empty, new Member().MemberId);
            // Logging in with the new password proves that the reset reached the service.
            task = Done(services.Login(email, "pw2", null));
            Assert.True(task.IsSuccessCompleted, task.ErrorText);
        }

        [Fact]
        public void RegistrationCodeIsRefusedThirdPartyLinksAreBuiltAndTheirAnswerLogsOn()
        {
            // The registration-code login overload; the test expects it to fail with code 4001 and
            // to leave nobody logged on.
            IAsyncTask task = Done(services.Login(7, email, "CODE-7", null));
            Assert.Equal(TaskCompletedStatus.Failed, task.CompletedStatus);
            Assert.Equal(4001, task.ErrorCode);
            Assert.False(services.LogonMember.HasLogon);

            // Goes through every value of the enum, so a new login type is covered without
            // changing the test.
            foreach (ThirdPartyLoginType type in Enum.GetValues(typeof(ThirdPartyLoginType)))
            {
                task = Done(services.GetLoginLinkUri(type, null));
                // Unknown has no link and its task fails; every other type must produce one.
                if (type == ThirdPartyLoginType.Unknown)
                {
                    Assert.False(task.IsSuccessCompleted);
                    continue;
                }
                string link = (string)task.Result;
                // Facebook is the only type whose name in the link differs from its lowercased
                // enum name; it uses "fb".
                string name = type == ThirdPartyLoginType.Facebook ? "fb" : type.ToString().ToLowerInvariant();
                Assert.StartsWith(Config.WasServiceUrl + "?method=oauth." + name + ".login&request_token=", link);
                // The link carries the client signature as its fingerprint.
                Assert.Contains("&fingerprint=" + ProductionManager.ClientSignStr, link);
            }

            // The login answer that the third-party page hands back, here with a session of the stand-in.
            Register();
            // Registration gives a real session, whose id and tokens are copied into the answer.
            Member member = MemberServices.CurrentMember;
            JObject data = new JObject(new JProperty("member_id", member.Id), new JProperty("access_token", member.AccessToken.Value),
                new JProperty("access_token_expires", "600"), new JProperty("refresh_token", member.RefreshToken.Value), new JProperty("refresh_token_expires", "600"));
            // The answer has code 0, the current epoch time and the session under "data", in the
            // shape the third-party page returns.
            string answer = new JObject(new JProperty("code", 0), new JProperty("time", DateTimeUtils.ToEpoch(DateTime.Now)), new JProperty("data", data)).ToString();
            // Wipes the session so the login below can rely only on the answer string.
            NewProcess(true);
            task = Done(services.Login(answer, null));
            Assert.True(task.IsSuccessCompleted, task.ErrorText);
            // A login from an answer is marked as a third-party login, and the member's email is
            // still resolved to the registered one.
            Assert.True(services.LogonMember.IsThirdPartyLogin);
            Assert.Equal(email, services.LogonMember.Email);
        }
    }
}
