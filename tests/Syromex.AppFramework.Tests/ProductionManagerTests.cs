/*
 * Plays both sides of the product registry: the installer's calls (install, package install,
 * remove) and the running product's own calls (start report, kill), all through ProductionManager.
 * It then checks the result in memory, in the store file and in the registry. Each test uses a
 * fresh product id and temporary folder, so registrations never collide. Dispose undoes the
 * registration, saves the store and deletes the registry key and the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Syromex.AppFramework;
using Syromex.AppFramework.Configuration;
using Syromex.AppFramework.Services;
using Syromex.AppFramework.Tasks;
using Xunit;

namespace Syromex.AppFramework.Tests
{
    /// <summary>
    /// The product registry through ProductionManager, as a product's installer and the
    /// product itself call it. Runs as root under Mono: HKLM and CommonApplicationData are
    /// writable there. Web requests go to the WasStub on 127.0.0.1.
    /// </summary>
    [Collection("ProductionManager")]
    public class ProductionManagerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "pm-" + Guid.NewGuid().ToString("N"));
        private readonly string id = "com.syromex.test." + Guid.NewGuid().ToString("N");
        /// <summary>
        /// A separate instance per test; the registry path and the collection that reloads it come
        /// from ProductionManager.Instance.
        /// </summary>
        private readonly ProductionManager manager = new ProductionManager();

        public ProductionManagerTests()
        {
            Directory.CreateDirectory(dir);
            Assert.NotNull(TestServer.Address);
            // The product key that the installer creates.
            Registry.LocalMachine.CreateSubKey(ProductionManager.Instance.Productions.ProductionKeyPath).Close();
        }

        public void Dispose()
        {
            // Removing the product is followed by Save, so the store file no longer holds the test
            // id.
            manager.OnRemove(id, "test");
            manager.Productions.Remove(manager.Productions.Find(id));
            manager.Save();
            Registry.LocalMachine.DeleteSubKeyTree(ProductionManager.Instance.Productions.ProductionKeyPath + @"\" + id, false);
            Directory.Delete(dir, true);
        }

        private string MakeProgram(string name)
        {
            string path = Path.Combine(dir, name);
            // A shell script that sleeps 60 seconds, so a started product stays alive long enough
            // to be found and killed.
            File.WriteAllText(path, "#!/bin/sh\nsleep 60\n");
            // Marks the script executable and waits until chmod has finished, so the script can be
            // run as soon as this returns.
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return path;
        }

        [Fact]
        public void InstallPackagesSaveReloadAndRemove()
        {
            string exe = MakeProgram("app.sh");
            IProduction production = manager.OnInstall(0, id, "Syromex", "Test App", "1.2.3", 7, dir, exe);
            Assert.True(production.IsInstalled);
            // Install returns the same instance that both lookups give back; there is no copy.
            Assert.Same(production, manager.GetProduction(0, id));
            Assert.Same(production, manager.Productions.Find(id));

            IProductionPackage package = manager.OnPackageInstall(id, "tool", "Tool", "2.0", 3, dir, MakeProgram("tool.sh"));
            Assert.True(package.IsInstalled);
            Assert.Same(package, production.Packages.Find("tool"));

            // Save writes both the store file and the product's registry values, which the next
            // lines check.
            Assert.True(manager.Save());
            Assert.True(File.Exists(Config.ProductionStorePath));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(ProductionManager.Instance.Productions.ProductionKeyPath + @"\" + id))
            {
                Assert.Equal("1.2.3", key.GetValue("Version"));
            }

            // A fresh load reads the same product and its package back.
            ProductionCollection fresh = new ProductionCollection(ProductionManager.Instance);
            fresh.Refresh();
            Production loaded = fresh.Find(id);
            Assert.Equal("Test App", loaded.Name);
            Assert.Equal("1.2.3", loaded.VersionName);
            Assert.Equal(7, loaded.VersionCode);
            Assert.Equal(exe, loaded.ExecutablePath);
            Assert.True(loaded.IsInstalled);
            // Packages are loaded on demand, so they must be loaded before Find can see "tool".
            loaded.Packages.Load();
            Assert.Equal(3, loaded.Packages.Find("tool").VersionCode);

            manager.OnPackageRemove(id, "tool", "test");
            // Removal marks the objects already handed out as not installed.
            Assert.False(package.IsInstalled);
            manager.OnRemove(id, "test");
            Assert.False(production.IsInstalled);

            fresh = new ProductionCollection(ProductionManager.Instance);
            fresh.Refresh();
            // After removal the stored product is still found, but marked as not installed.
            Assert.False(fresh.Find(id).IsInstalled);
        }

        [Fact]
        public void PackageFromTheModuleListKeepsItsDetailsInTheStore()
        {
            Production production = (Production)manager.OnInstall(0, id, "Syromex", "Test App", "1.0", 1, dir, MakeProgram("app.sh"));
            // Gets the package "mod" from the collection with an empty second argument, then fills
            // it from module-list JSON; Newtonsoft accepts the single quotes.
            ProductionPackage package = (ProductionPackage)production.Packages.Get("mod", string.Empty);
            package.Load(Newtonsoft.Json.Linq.JObject.Parse(@"{ 'module_id': 'mod', 'module_name': { 'en-US': 'Mod' },
                'description': { 'en-US': 'A module' }, 'background': { 'url': '', 'width': 1, 'height': 2, 'color': '' },
                'type': 'exe', 'group_name': { 'en-US': 'Tools' }, 'group_id': 4, 'status': 1, 'is_new': 0, 'order_index': 2,
                'dependencies': [ { 'module_id': 'dep', 'version_name': '1.5', 'version_code': 15 } ] }"));
            // RequestSave writes the package to the package store, which the fresh collection
            // reads back.
            Assert.True(production.Packages.RequestSave(package));

            ProductionPackageCollection fresh = new ProductionPackageCollection(production);
            // Reads only the saved XML, so every detail checked below must have survived the
            // store.
            fresh.LoadFromXml();
            IProductionPackage2 loaded = fresh.Find("mod");
            // The "exe" type from the JSON comes back as PackageType.Executable.
            Assert.Equal(PackageType.Executable, loaded.Type);
            Assert.Equal("Tools", loaded.GroupNames["en-US"]);
            Assert.Equal("A module", loaded.Descriptions["en-US"]);
            Assert.Equal(15, loaded.Dependencies.Find("dep").VersionCode);
        }

        [Fact]
        public void ExecuteRunsAndKillStops()
        {
            IProduction production = manager.OnInstall(0, id, "Syromex", "Test App", "1.0", 1, dir, MakeProgram("app.sh"));
            // Other products may already be running, so the count is compared relative to this
            // value.
            int before = manager.RuningProductionCount;

            // NoWait returns without waiting for the process; its id appears later, so the loop
            // polls 100 times at 50 ms, up to 5 seconds.
            AsyncExecuteProcessTask task = (AsyncExecuteProcessTask)production.Execute(IntPtr.Zero, ExecuteWait.NoWait);
            Assert.NotNull(task);
            for (int i = 0; i < 100 && task.ProcessId == 0; i++)
                Thread.Sleep(50);
            int pid = task.ProcessId;
            Assert.NotEqual(0, pid);
            // The started product reports itself, as a product linked to the framework does.
            Assert.True(production.OnStart(pid, "en-US"));
            Assert.True(production.IsRunning);
            Assert.Equal(before + 1, manager.RuningProductionCount);

            Assert.True(production.Kill());
            // Waits up to 5 seconds (50 polls of 100 ms) for the kill to be noticed.
            for (int i = 0; i < 50 && production.IsRunning; i++)
                Thread.Sleep(100);
            Assert.False(production.IsRunning);
            Assert.Equal(before, manager.RuningProductionCount);
            // Process.GetProcessById throws ArgumentException when no process has that id, which
            // proves the script has gone.
            Assert.Throws<ArgumentException>(() => Process.GetProcessById(pid));
        }
    }
}
