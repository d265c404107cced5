using System;
using System.IO;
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
