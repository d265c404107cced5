/*
 * Installs a product into a temporary folder and checks what the framework builds from the
 * server's answers for it: start, uninstall and bubble pop-ups and footer recommendations from the
 * tips config, adverts with their cached pictures, and the usage and tip-show counts that
 * ProductionUsedRecords saves and reads back. Install writes Customization.xml before OnInstall,
 * because the install reads the tips switch from it and fetches the config. Every test gets its
 * own folder and manager. Dispose removes the product from the manager, the store and the
 * registry.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Configuration;
using Syromex.AppFramework.Foundation;
using Syromex.AppFramework.Services;
using Syromex.AppFramework.Tasks;
using Xunit;

namespace Syromex.AppFramework.Tests
{
    /// <summary>
    /// Pop-ups and recommendations from the tips config (common.init.get), usage records and
    /// adverts (app.show.get), for the stand-in's product com.syromex.popups.
    /// </summary>
    public class PopUpTests : IDisposable
    {
        private const string App = "com.syromex.popups";
        private readonly string dir = Path.Combine(Path.GetTempPath(), "pop-" + Guid.NewGuid().ToString("N"));
        private readonly ProductionManager manager = new ProductionManager();
        /// <summary>
        /// Queries and changes pop-up state for the test product, such as the system pop-up switch
        /// and the queued pop-ups.
        /// </summary>
        private readonly UserOperationsManager operations = new UserOperationsManager();

        public PopUpTests()
        {
            Directory.CreateDirectory(dir);
            Assert.NotNull(TestServer.Address);
            // The product key path must exist before a product registers under it; CreateSubKey
            // opens the key if it is already there, and Close releases the handle.
            Registry.LocalMachine.CreateSubKey(ProductionManager.Instance.Productions.ProductionKeyPath).Close();
        }

        public void Dispose()
        {
            // Order matters: the product is unregistered, then dropped from the collection, then
            // the store is saved. After that its registry key is deleted, with false so a missing
            // key is not an error, and finally the folder.
            manager.OnRemove(App, "test");
            manager.Productions.Remove(manager.Productions.Find(App));
            manager.Save();
            Registry.LocalMachine.DeleteSubKeyTree(ProductionManager.Instance.Productions.ProductionKeyPath + @"\" + App, false);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Installs the product, with tips on or off in its Customization.xml; the install fetches
        /// the tips config.
        /// </summary>
        private IProduction Install(bool tips)
        {
            // With tips on, TipsEnable is 1; with tips off, an empty root element leaves the
            // setting unset.
            File.WriteAllText(Path.Combine(dir, "Customization.xml"), tips
                ? "<Customization><AgentSettings><Setting name='CustomizeType'>None</Setting></AgentSettings><Languages><Setting name='TipsEnable'>1</Setting></Languages></Customization>"
                : "<Customization/>");
            // app.exe is only a path; no file is written there.
            return manager.OnInstall(0, App, "Syromex", "Pop-ups", "1.0", 1, dir, Path.Combine(dir, "app.exe"));
        }

        [Fact]
        public void TipsConfigQueuesPopUpsAndRecommendsForAProductWithTips()
        {
            // Forbidden system pop-ups are kept in the system attributes file (and no bubble client starts).
            operations.ForbidSystemPop();
            // The switch is read back from the system attributes JSON file.
            Assert.True(((JObject)JsonFileUtils.Load(Config.SystemAttribPath, Encoding.UTF8)).Value<bool>("popforbidden"));

            IProduction production = Install(true);
            IPopUp uninstall = operations.GetUnInstallPopUp(App);
            Assert.Equal("Uninstall tip", uninstall.TITLE);
            Assert.Equal(600, uninstall.Width);
            IPopUp start = operations.GetStartPopUp(App);
            Assert.Equal("Start tip", start.TITLE);
            Assert.Contains(operations.BubblePops.Cast<IBubblePop>(), b => b.TITLE == "Bubble" && b.Duration == 15 && b.Before == 5);
            // Recommendations fill in asynchronously after the install, so this polls for up to 5
            // seconds.
            Assert.True(SpinWait.SpinUntil(() => production.Recommends.Find("footer") != null, 5000));
            // Found as "footer" above and as "FOOTER" here, so the lookup ignores case.
            Assert.Equal("Try Pro", production.Recommends.Find("FOOTER").Title);

            // The start pop-up is shown at most max_number (2) times.
            ProductionUsedRecords.Instance.RefreshTip(start.ID);
            // After one recorded show, the count is 1 and below the limit of 2, so the pop-up is
            // still offered.
            Assert.NotNull(operations.GetStartPopUp(App));
            ProductionUsedRecords.Instance.RefreshTip(start.ID);
            // After the second show the count reaches 2 and the pop-up is no longer offered.
            Assert.Null(operations.GetStartPopUp(App));

            // With tips off, the next config clears the product's pop-ups and recommendations.
            Install(false);
            Assert.Null(operations.GetUnInstallPopUp(App));
            Assert.Equal(0, production.Recommends.Count);
        }

        [Fact]
        public void UsageRecordsPersistAndReload()
        {
            // A fresh product id and a random tip id (from 2000000 up to int.MaxValue - 1) keep
            // these counts apart from records saved by earlier runs.
            string app = "com.syromex.test." + Guid.NewGuid().ToString("N");
            int tip = new Random().Next(2000000, int.MaxValue);
            try
            {
                ProductionUsedRecords records = ProductionUsedRecords.Instance;
                // Each RefreshRecord call adds one use and returns the record: 1 after the first
                // call, 2 after the second.
                Assert.Equal(1, records.RefreshRecord(app).Count);
                Assert.Equal(2, records.RefreshRecord(app).Count);
                records.RefreshTip(tip);
                records.RefreshTip(tip);

                // The true argument lets Activator call the non-public constructor, giving a
                // second instance that reads the saved records instead of the singleton's memory.
                ProductionUsedRecords reloaded = (ProductionUsedRecords)Activator.CreateInstance(typeof(ProductionUsedRecords), true);
                Assert.Equal(2, reloaded.GetTipShowCount(tip));
                JArray used = new JArray();
                reloaded.LoadUsedProds(used);
                // LoadUsedProds adds the saved use counts to the array; one entry must map the
                // product id to 2.
                Assert.Contains(used, j => j.Value<int?>(app) == 2);
            }
            finally
            {
                // Removes any entry under the test id from the product collection, even when an
                // assertion has failed.
                manager.Productions.Remove(manager.Productions.Find(app));
            }
        }

        [Fact]
        public void AdvertisingsLoadAndTheirPicturesDownloadToTheImageCache()
        {
            IProduction production = Install(false);
            // Loads only the Login location; the Footer advert is expected to be present as well.
            IAsyncTask load = production.Advertisings.Load(AdvertisingLocation.Login);
            Assert.True(load.WaitDone(30000));
            Assert.True(load.IsSuccessCompleted, load.ErrorText);

            IProductionAdvertising login = production.Advertisings.Find(AdvertisingLocation.Login);
            Assert.Equal(2, login.Pictures.Count);
            Assert.Equal(1, login.Pictures[0].Order);
            Assert.NotNull(production.Advertisings.Find(AdvertisingLocation.Footer));

            string url = login.Pictures[0].ImageUrl;
            // Starts the picture download; the first argument is null.
            LoadImageTask image = LoadImageTask.Load(null, url);
            Assert.True(image.WaitDone(30000));
            Assert.True(image.IsSuccessCompleted, image.ErrorText);
            // The cache file name is derived from the URL and lies under the image cache folder.
            string path = DownloadImageFileTask.GetImageCacheFilePath(url);
            Assert.StartsWith(Config.ImageCachePath, path);
            // The server's picture is 2048 bytes; the cached file must be that whole size.
            Assert.Equal(2048, new FileInfo(path).Length);
        }
    }
}
