/*
 * Tests the support services against a local test server: sending feedback with attachments, the
 * coupon-price email notice, and setting the process-wide web proxy from saved settings. Each
 * request test calls a service and waits for its task. It then asks the server for the fields of
 * the last call to that method and checks them. The proxy test changes shared settings and the
 * global default proxy, so it restores both in a finally block.
 */
using System;
using System.IO;
using System.Net;
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Services;
using Syromex.AppFramework.Tasks;
using Xunit;

namespace Syromex.AppFramework.Tests
{
    /// <summary>
    /// SupportServices: feedback, coupon-price notice and the proxy settings, against the WasStub.
    /// </summary>
    public class SupportTests
    {
        private readonly SupportServices support = new SupportServices();

        public SupportTests()
        {
            // Every test in the class fails early when the server address is null.
            Assert.NotNull(TestServer.Address);
        }

        /// <summary>
        /// The fields of the last request of a method, as the stand-in received them.
        /// </summary>
        internal static JObject LastRequest(string method)
        {
            using (WebClient client = new WebClient())
            {
                // The server wraps the received request fields in a data property, and that object
                // is what gets returned.
                return (JObject)JObject.Parse(client.DownloadString(TestServer.Address + "stub/last?method=" + method))["data"];
            }
        }

        private static IAsyncTask Done(IAsyncTask task)
        {
            // The wait lasts up to 30 seconds and fails the test on timeout, then returns the same
            // task so calls can be chained.
            Assert.True(task.WaitDone(30000));
            return task;
        }

        [Fact]
        public void FeedBackSendsFieldsAndBothFiles()
        {
            string dir = Path.Combine(Path.GetTempPath(), "fb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "shot.png"), "PNGDATA");
                File.WriteAllText(Path.Combine(dir, "app.log"), "log line");
                // Both file paths are given, so two attachments are sent with the request.
                IAsyncTask task = Done(support.SendFeedBack(null, "user@example.com", "It works", Path.Combine(dir, "shot.png"), Path.Combine(dir, "app.log"), null));
                Assert.True(task.IsSuccessCompleted, task.ErrorText);

                JObject sent = LastRequest("support.feedback.send");
                Assert.Equal("user@example.com", (string)sent["email"]);
                Assert.Equal("It works", (string)sent["content"]);
                Assert.Equal("com.syromex.waf", (string)sent["app_id"]);
                // Attachments are compared as text, and the second file under the same field name
                // shows up with a #1 suffix.
                Assert.Equal("PNGDATA", (string)sent["upload_attach[]"]);
                Assert.Equal("log line", (string)sent["upload_attach[]#1"]);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void CouponNoticeSendsItsLicenceAndEmptyEmailFails()
        {
            IProduction waf = ProductionManager.Instance.GetWAFProduction();
            IAsyncTask task = Done(support.NotifyEmailCouponPrice(waf, "com.syromex.demo.pro", "tester@example.com", "normal", 11, null));
            Assert.True(task.IsSuccessCompleted, task.ErrorText);
            JObject sent = LastRequest("support.notify.emailCouponPrice");
            // The licence id is passed as the int 11 and arrives as the string "11".
            Assert.Equal("11", (string)sent["license_id"]);
            Assert.Equal("com.syromex.demo.pro", (string)sent["function_id"]);

            // The service refuses an empty address; the task reports its error.
            task = Done(support.NotifyEmailCouponPrice(waf, "com.syromex.demo.pro", string.Empty, "normal", 0, null));
            Assert.False(task.IsSuccessCompleted);
            // Both services report error code 1001 for an empty address.
            Assert.Equal(1001, task.ErrorCode);
            task = Done(support.SendFeedBack(null, string.Empty, "text", null, null, null));
            Assert.Equal(1001, task.ErrorCode);
        }

        [Fact]
        public void GlobalProxyComesFromTheSavedSettings()
        {
            // ProxyType 2 (the IE settings) waits for explorer.exe, which Linux does not have.
            IWebProxy before = WebRequest.DefaultWebProxy;
            SystemAttributeUtils settings = SystemAttributeUtils.Instance;
            try
            {
                // With ProxyType 1 the proxy is built from the server, port and credential fields
                // set next.
                settings.ProxyType = 1;
                settings.ProxyServer = "127.0.0.1";
                settings.ProxyPort = 3128;
                settings.UserName = "proxyuser";
                settings.Password = "secret";
                settings.Domain = string.Empty;
                settings.Save();
                // The saved config file must not contain the password text as it was entered.
                Assert.DoesNotContain("secret", File.ReadAllText(Syromex.AppFramework.Configuration.Config.SystemConfigPath));
                // This reads the saved settings and replaces WebRequest.DefaultWebProxy.
                support.SetGlobalWebProxy();

                WebProxy proxy = Assert.IsType<WebProxy>(WebRequest.DefaultWebProxy);
                // The address is formed as an http URI from the server and port.
                Assert.Equal(new Uri("http://127.0.0.1:3128/"), proxy.Address);
                Assert.Equal("proxyuser", ((NetworkCredential)proxy.Credentials).UserName);
                Assert.Equal("secret", ((NetworkCredential)proxy.Credentials).Password);

                // ProxyType 0 sets the global proxy to null.
                settings.ProxyType = 0;
                settings.Save();
                support.SetGlobalWebProxy();
                Assert.Null(WebRequest.DefaultWebProxy);
            }
            finally
            {
                // The type is reset and the previous proxy restored, so later tests see the
                // original state even after a failed assert.
                settings.ProxyType = 0;
                settings.Save();
                WebRequest.DefaultWebProxy = before;
            }
        }
    }
}
