/*
 * Exercises the update flow of ProductionManager from start to end. Each test registers the demo
 * product in a temporary install folder, runs a manual update check against the test server, and
 * then downloads, installs or edits the returned response. The tests share the registry key, the
 * ready-update file and the download folder, so the constructor and Dispose both clear them. The
 * collection attribute keeps other tests of that xUnit collection from running at the same time.
 * Small shell scripts, made executable with chmod, act as the product program and its setup
 * programs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Configuration;
using Syromex.AppFramework.Services;
using Syromex.AppFramework.Tasks;
using Xunit;

namespace Syromex.AppFramework.Tests
{
    /// <summary>
    /// Checking for, downloading and installing an update of a registered product, as a product
    /// calls it. The stand-in offers version 1.1.0 (code 110) of com.syromex.demo as a full package.
    /// </summary>
    [Collection("ProductionManager")]
    public class UpdateTests : IDisposable
    {
        internal const string Demo = "com.syromex.demo";
        /// <summary>
        /// Each test instance gets its own folder, named with a dashless GUID, so instances never
        /// share install files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "upd-" + Guid.NewGuid().ToString("N"));
        private readonly ProductionManager manager = new ProductionManager();

        public UpdateTests()
        {
            Directory.CreateDirectory(dir);
            // Asserting the server address here makes a missing server fail in the constructor
            // rather than as a timed-out check later.
            Assert.NotNull(TestServer.Address);
            // CreateSubKey opens the key if it exists and creates it if not; only its existence
            // matters, so the returned handle is closed at once.
            Registry.LocalMachine.CreateSubKey(ProductionManager.Instance.Productions.ProductionKeyPath).Close();
            // Cleanup also runs before each test, so a ready-update file or setup left by an
            // earlier test can't make HasUpdateReady or the file checks pass.
            Cleanup();
        }

        public void Dispose()
        {
            manager.OnRemove(Demo, "test");
            Cleanup();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Polls up to 200 times at 50 ms, about 10 seconds, then deletes the files whether or not
        /// the background tasks have ended.
        /// </summary>
        internal static void Cleanup()
        {
            // OnInstall fetches the service's configuration in the background; let it end here.
            for (int i = 0; i < 200 && WasRequestTask.Scheduler.WorkingTaskCount > 0; i++)
                System.Threading.Thread.Sleep(50);
            // File.Delete treats a missing file as no error, so this works when nothing was
            // downloaded.
            File.Delete(Config.GetReadyUpdatePath(Demo));
            File.Delete(Path.Combine(Config.DownloadFolder, "demo_setup_1.1.0.exe"));
            File.Delete(Path.Combine(Config.DownloadFolder, "viewer_setup_2.0.0.exe"));
        }

        internal static string MakeProgram(string path, string script)
        {
            // The shebang line lets the system run the text file directly through sh once it is
            // executable.
            File.WriteAllText(path, "#!/bin/sh\n" + script + "\n");
            // Waits for chmod to exit, so the program is executable before the caller starts it.
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return path;
        }

        private Production Install(string version, int code)
        {
            // The product program is a script that sleeps 60 seconds. The cast to Production gives
            // the tests the members they need beyond IProduction.
            return (Production)manager.OnInstall(0, Demo, "Syromex", "Demo", version, code, dir, MakeProgram(Path.Combine(dir, "demo.sh"), "sleep 60"));
        }

        private static UpdateResponse Check(IProduction production)
        {
            // Waits up to 30 seconds and shows ErrorText if the check did not succeed.
            IAsyncTask check = production.CheckUpdate(CheckUpdateRange.Manual, null);
            Assert.True(check.WaitDone(30000));
            Assert.True(check.IsSuccessCompleted, check.ErrorText);
            return (UpdateResponse)check.Result;
        }

        private static string Md5(string path)
        {
            // Gives lowercase hex without dashes, 16 bytes as 32 characters, the same form as
            // UpdatePackage.MD5.
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(path))).Replace("-", "").ToLowerInvariant();
        }

        [Fact]
        public void CheckUpdateFindsTheNewerVersionOrNoneAndFailsOnTheServiceError()
        {
            // Its tool component is installed at the offered version: only the product's package.
            Production production = Install("1.0.0", 100);
            // The tool is registered at 2.0.0, code 200, under the demo product, so only the
            // product's own package counts.
            manager.OnPackageInstall(Demo, "com.syromex.demo.tool", "Tool", "2.0.0", 200, dir, Path.Combine(dir, "demo.sh"));
            UpdateResponse response = Check(production);
            Assert.True(response.HasNew);
            Assert.Equal(1, response.UpdatePackageCount);
            Assert.Equal("1.1.0", response.HighestVersionName);
            UpdatePackage package = Assert.Single(response.DownloadPackages);
            Assert.Equal(110, package.VersionCode);
            Assert.Equal(1200000, package.Size);
            // 32 characters is the length of an MD5 hash in hex.
            Assert.Equal(32, package.MD5.Length);

            // At the newest version the service offers nothing newer.
            Assert.False(Check(Install("1.1.0", 110)).HasNew);

            // A product the service does not know gets its error answer.
            string unknown = "com.syromex.test." + Guid.NewGuid().ToString("N");
            // A fresh GUID in the id means the service cannot know this product.
            IAsyncTask failed = manager.OnInstall(0, unknown, "Syromex", "Test", "1.0", 1, dir, Path.Combine(dir, "demo.sh")).CheckUpdate(CheckUpdateRange.Manual, null);
            Assert.True(failed.WaitDone(30000));
            // Removal comes before the asserts, so a failing assert still leaves no unknown
            // product in the manager or the registry.
            manager.OnRemove(unknown, "test");
            manager.Productions.Remove(manager.Productions.Find(unknown));
            Registry.LocalMachine.DeleteSubKeyTree(ProductionManager.Instance.Productions.ProductionKeyPath + @"\" + unknown, false);
            Assert.False(failed.IsSuccessCompleted);
            Assert.Equal(4004, failed.ErrorCode);
        }

        [Fact]
        public void DownloadBringsTheCheckedPackageAndSavesTheReadyUpdate()
        {
            Production production = Install("1.0.0", 100);
            UpdateResponse response = Check(production);
            // Downloading may take longer than a check, so it gets 60 seconds.
            IAsyncTask download = response.Download(false, null);
            Assert.True(download.WaitDone(60000));
            Assert.True(download.IsSuccessCompleted, download.ErrorText);

            string file = Path.Combine(Config.DownloadFolder, "demo_setup_1.1.0.exe");
            // The file size must equal the Size that the check reported, 1200000 bytes.
            Assert.Equal(1200000, new FileInfo(file).Length);
            Assert.Equal(response.DownloadPackages[0].MD5, Md5(file));
            Assert.True(File.Exists(Config.GetReadyUpdatePath(Demo)));
            Assert.True(production.HasUpdateReady);
            // Read back from the file: the install step of the saved update, not started yet.
            IAsyncTask install = production.GetReadyUpdateTask(false, null);
            Assert.IsType<UpdateInstallTask>(install);
            Assert.False(install.IsCompleted);
        }

        [Fact]
        public void InstallReadyUpdateRunsTheSetupInTheInstallFolderAndLogsIt()
        {
            // A setup that exits with an error fails the install and leaves the update ready.
            Production production = Install("1.0.0", 100);
            // The script exits with status 3. The version code must stay 100 and the update must
            // stay ready.
            production.AddReadyUpdate(MakeProgram(Path.Combine(dir, "bad.sh"), "exit 3"), "1.1.0", 110);
            IAsyncTask install = production.InstallReadyUpdate(false, null);
            Assert.True(install.WaitDone(30000));
            Assert.False(install.IsSuccessCompleted);
            Assert.Equal(100, production.VersionCode);
            Assert.True(production.HasUpdateReady);

            // The setup writes its arguments to installed.txt in its working directory. Finding
            // the file in the install folder shows where it ran, and "/S" must be its only
            // argument.
            string setup = MakeProgram(Path.Combine(dir, "setup.sh"), "echo \"$@\" > installed.txt");
            production.AddReadyUpdate(setup, "1.1.0", 110);
            install = production.InstallReadyUpdate(false, null);
            Assert.True(install.WaitDone(30000));
            Assert.True(install.IsSuccessCompleted, install.ErrorText);
            Assert.Equal("/S", File.ReadAllText(Path.Combine(dir, "installed.txt")).Trim());
            Assert.Equal(110, production.VersionCode);
            // After a successful install the ready-update file is gone and the version is the
            // update's.
            Assert.False(File.Exists(Config.GetReadyUpdatePath(Demo)));

            // A new collection filled by Refresh reads the records back from the log file, not
            // from memory.
            UpdateInstallLogCollection fresh = new UpdateInstallLogCollection();
            fresh.Refresh();
            // Any one record with the demo id, code 110 and this folder is enough.
            bool logged = false;
            foreach (UpdateInstallLog log in fresh)
                logged |= log.ProductionId == Demo && log.VersionCode == 110 && log.InstallPath == dir;
            Assert.True(logged);

            // Removing the product removes its records from the log file too.
            manager.OnRemove(Demo, "test");
            // The log is read again after removal, and no record may keep the demo id.
            fresh = new UpdateInstallLogCollection();
            fresh.Refresh();
            foreach (UpdateInstallLog log in fresh)
                Assert.NotEqual(Demo, log.ProductionId);
        }

        [Fact]
        public void RemovingAnInstalledPackageLeavesNoUpdate()
        {
            // wafUpdaterPackageTask drops the updater package it has installed from the response.
            UpdateResponse response = Check(Install("1.0.0", 100));
            // The response had one package, so removing it leaves nothing new.
            response.RemoveUpdatePackage(response.DownloadPackages[0]);
            Assert.False(response.HasNew);
        }

        [Fact]
        public void AnIncrementWithNoBaseVersionCannotInstall()
        {
            Production production = Install("1.0.0", 100);
            // ToJObject turns the response into JSON, so a field can be edited and a new
            // UpdateResponse built from it.
            JObject node = Check(production).ToJObject();
            // An increment package needs a base version that this package doesn't have, so it must
            // refuse to install on 1.0.0, code 100.
            node["apps"][0]["packages"][0]["type"] = "increment";
            UpdatePackage package = (UpdatePackage)new UpdateResponse(production, node).Updates[0].Packages[0];
            Assert.False(package.CanInstallOnProduct("1.0.0", 100));
        }

        [Fact]
        public void DownloadWithAWrongMd5FailsAndKeepsNoFile()
        {
            Production production = Install("1.0.0", 100);
            JObject node = Check(production).ToJObject();
            node["apps"][0]["packages"][0]["md5"] = new string('0', 32);
            // With the expected hash changed, the download must fail, delete its file and save no
            // ready update.
            IAsyncTask download = new UpdateResponse(production, node).Download(false, null);
            Assert.True(download.WaitDone(60000));
            Assert.False(download.IsSuccessCompleted);
            Assert.Equal(10000, download.ErrorCode);
            Assert.False(File.Exists(Path.Combine(Config.DownloadFolder, "demo_setup_1.1.0.exe")));
            Assert.False(production.HasUpdateReady);
        }
    }
}
