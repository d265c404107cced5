using System;
using System.IO;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Configuration;
using Xunit;

// The framework keeps static state (service addresses, the logged-on member, Config files), so
// test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Syromex.AppFramework.Tests
{
    /// <summary>
    /// One web-service stand-in (stubs/WasStub) for the whole run, with the framework's web-service
    /// and shop addresses pointed at it.
    /// </summary>
    static class TestServer
    {
        static string address;

        public static string Address
        {
            get
            {
                lock (typeof(TestServer))
                {
                    if (address == null)
                    {
                        address = Stubs.WasStub.Start();
                        Config.WasServiceUrl = address + "v1/";
                        Config.ShopServiceUrl = address + "shop/index.php?";
                        // A refused login mails a crash report (CollectExceptionTask): it goes to
                        // this machine, where nothing takes it unless a test starts the SMTP stand-in.
                        SendEmailHelper.email_host = "127.0.0.1";
                        SendEmailHelper.isSSL = false;
                        // ExecutableInfo.BuildRealPath expands {windows} and {fonts} from WINDIR.
                        if (Environment.GetEnvironmentVariable("WINDIR") == null)
                            Environment.SetEnvironmentVariable("WINDIR", Path.GetTempPath());
                    }
                    return address;
                }
            }
        }
    }
}
