using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using Syromex.AppFramework.Modules;
using Syromex.AppFramework.Services;
using Syromex.AppFramework.Tasks;
using Xunit;

namespace Syromex.AppFramework.Tests
{
    /// <summary>
    /// Tool modules: the module_info XML of an update version (stand-in product com.syromex.toolbox)
    /// read through ToolBoxManager, with dependencies, versions and the files that make a module
    /// installed.
    /// </summary>
    public class ModuleTests : IDisposable
    {
        private const string App = "com.syromex.toolbox";
        private readonly string dir = Path.Combine(Path.GetTempPath(), "mod-" + Guid.NewGuid().ToString("N"));
        private readonly ProductionManager manager = new ProductionManager();

        public ModuleTests()
        {
            Directory.CreateDirectory(dir);
            Assert.NotNull(TestServer.Address);
            Registry.LocalMachine.CreateSubKey(ProductionManager.Instance.Productions.ProductionKeyPath).Close();
        }

        public void Dispose()
        {
            manager.OnRemove(UpdateTests.Demo, "test");
            manager.OnRemove(App, "test");
            manager.Productions.Remove(manager.Productions.Find(App));
            manager.Save();
            Registry.LocalMachine.DeleteSubKeyTree(ProductionManager.Instance.Productions.ProductionKeyPath + @"\" + App, false);
            Directory.Delete(dir, true);
        }

        private void MakeFile(string path)
        {
            path = Path.Combine(dir, path);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "x");
        }

        [Fact]
        public void UpdateModulesGiveDependenciesAndInstalledState()
        {
            MakeFile("toolbox.exe");
            Production production = (Production)manager.OnInstall(0, App, "Syromex", "Toolbox", "1.0.0", 100, dir, Path.Combine(dir, "toolbox.exe"));
            UpdateCheckTask check = new UpdateCheckTask(production, string.Empty);
            Assert.True(check.Start(true));
            Assert.True(check.IsSuccessCompleted, check.ErrorText);
            UpdateProduction update = (UpdateProduction)check.Response.Updates[0];
            UpdatePackage editor = update.Packages.Cast<UpdatePackage>().Single(p => p.Id == App + ".editor");

            // The package takes its dependency from the module of its version.
            IPackageDependency dependency = editor.Dependencies.Find(App + ".runtime");
            Assert.Equal("1.5.0", dependency.VersionName);
            Assert.Equal(150, dependency.VersionCode);

            // A module is installed when all its files are in its search path for that version.
            Assert.False(editor.IsInstalled);
            MakeFile("editor/2.0.0/editor.exe");
            MakeFile("editor/2.0.0/editor.dll");
            Assert.True(editor.IsInstalled);

            // With its dependencies, it also needs the runtime at the version it depends on (150), not the runtime's own (160).
            ToolModule module = update.GetVersion("v200").Modules.Find(App + ".editor");
            Assert.Equal(Modules.ModuleType.Executable, module.ModuleType);
            Assert.Equal("Editor", module.Name);
            MakeFile("runtime/160/runtime.dll");
            Assert.False(module.IsInstalled);
            MakeFile("runtime/150/runtime.dll");
            Assert.True(module.IsInstalled);

            // A runtime that depends on the editor in turn makes a cycle; the checks and searches still end.
            update.GetVersion("v200").Modules.Find(App + ".runtime").Dependencies.Add(new ModuleDependency(App + ".editor", "2.0.0", 200));
            Assert.True(module.IsInstalled);
            UpdatePackage runtime = update.Packages.Cast<UpdatePackage>().Single(p => p.Id == App + ".runtime");
            ((PackageDependencyCollection)runtime.Dependencies).Add(new PackageDependency(App + ".editor", "2.0.0", 200));
            ((PackageDependencyCollection)editor.Dependencies).Add(new PackageDependency(App + ".runtime", "1.6.0", 160));
            var found = new System.Collections.Generic.Dictionary<string, UpdatePackage>();
            update.Packages.FindUpgradePackages(200, App + ".editor", string.Empty, 0, found);
            update.Packages.FindDownloadPackages(200, App + ".editor", "2.0.0", 200, found);
            Assert.Equal(2, found.Count);
        }

        private static void Run(IExecutable package, string output)
        {
            AsyncExecuteProcessTask run = (AsyncExecuteProcessTask)package.Execute(IntPtr.Zero, ExecuteWait.WaitUntilTerminated);
            Assert.True(run.WaitDone(30000));
            Assert.True(run.IsSuccessCompleted, run.ErrorText);
            Assert.Equal(output, run.ResultStr.Trim());
        }

        [Fact]
        public void InstalledToolsStartAlsoAfterAFreshStart()
        {
            // The demo tool is downloaded after its product's first start has loaded the module list.
            string tool = UpdateTests.Demo + ".tool";
            Production demo = (Production)manager.OnInstall(0, UpdateTests.Demo, "Syromex", "Demo", "1.0.0", 100, dir, Path.Combine(dir, "demo.exe"));
            Assert.True(demo.Packages.Load(SyncLoadKind.Load, null).WaitDone(30000));
            IDownloadAsyncTask download = demo.DownloadPackages(new[] { tool }, true, null);
            Assert.True(download.WaitDone(60000));
            Assert.True(download.IsSuccessCompleted, download.ErrorText);
            Run(demo.Packages.Find(tool), "Demo tool 2.0.0 /from:waf");

            // The editor is reported by the toolbox's installer before its module list was loaded.
            MakeFile("toolbox.exe");
            Production toolbox = (Production)manager.OnInstall(0, App, "Syromex", "Toolbox", "2.0.0", 200, dir, Path.Combine(dir, "toolbox.exe"));
            MakeFile("editor/2.0.0/editor.exe");
            File.Copy(Path.Combine(dir, "tool", "tool.exe"), Path.Combine(dir, "editor", "2.0.0", "editor.exe"), true);
            manager.OnPackageInstall(App, App + ".editor", "Editor", "2.0.0", 200, dir, string.Empty);
            Assert.True(toolbox.Packages.Load(SyncLoadKind.Load, null).WaitDone(30000));
            Run(toolbox.Packages.Find(App + ".editor"), "Demo tool 2.0.0");

            // A fresh start reads the installed packages; the module list says how to start them.
            ProductionManagerImp restarted = new ProductionManagerImp();
            foreach (string id in new[] { UpdateTests.Demo, App })
                Assert.True(restarted.Productions.Find(id).Packages.Load(SyncLoadKind.Refresh, null).WaitDone(30000));
            ProductionPackage installed = restarted.Productions.Find(UpdateTests.Demo).Packages.Find(tool);
            Run(installed, "Demo tool 2.0.0 /from:waf");
            Run(restarted.Productions.Find(App).Packages.Find(App + ".editor"), "Demo tool 2.0.0");

            // The installed tool is downloaded again as a component.
            download = installed.Download(true, null);
            Assert.True(download.WaitDone(60000));
            Assert.True(download.IsSuccessCompleted, download.ErrorText);
        }

        [Fact]
        public void ModuleListLoadsTheProductsPackages()
        {
            MakeFile("toolbox.exe");
            Production production = (Production)manager.OnInstall(0, App, "Syromex", "Toolbox", "1.0.0", 100, dir, Path.Combine(dir, "toolbox.exe"));
            // A product's first start loads its packages from app.info.modulelist.
            IAsyncTask load = ((ProductionPackageCollection)production.Packages).Load(SyncLoadKind.Load, null);
            Assert.True(load.WaitDone(30000));
            IProductionPackage2 editor = (IProductionPackage2)production.Packages.Find(App + ".editor");
            Assert.Equal(PackageType.Executable, editor.Type);
            Assert.Equal(150, editor.Dependencies.Find(App + ".runtime").VersionCode);
        }
    }
}
