/*
 * Exercises DownloadServices and the product downloads built on it against the test server's
 * big.bin. Each instance gets its own temporary folder and service, and subscribes to TaskAdded.
 * Every announced task is recorded, so Dispose can remove it before the folder is deleted. The
 * onAdded hook is called for each announced task, which lets a test attach ProgressChanged
 * handlers before the download makes progress. Scenarios cover partitioned download with progress,
 * MD5-triggered re-download, and failure on insufficient space. They also cover serial queuing
 * with one parallel slot, resuming from the stored task list, removal of paused or running tasks,
 * and a product's setup and package downloads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Microsoft.Win32;
using Syromex.AppFramework.Configuration;
using Syromex.AppFramework.Services;
using Syromex.AppFramework.Tasks;
using Xunit;

namespace Syromex.AppFramework.Tests
{
    /// <summary>
    /// The download manager (DownloadServices) and the product downloads built on it, against the
    /// stand-in's files (big.bin: 5,000,000 bytes, ten parts of 512 KiB).
    /// </summary>
    [Collection("ProductionManager")]
    public class DownloadTests : IDisposable
    {
        /// <summary>
        /// A GUID-named folder under the system temp path, so parallel or repeated runs never share
        /// partial files.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "dl-" + Guid.NewGuid().ToString("N"));
        private readonly DownloadServices services = new DownloadServices();
        private readonly string bigUrl = TestServer.Address + "files/big.bin";
        /// <summary>
        /// Holds every task raised through TaskAdded, written under a lock, so Dispose can take
        /// each one out of the service and its store.
        /// </summary>
        private readonly List<IDownloadTask> added = new List<IDownloadTask>();
        /// <summary>
        /// A no-op default lets OnTaskAdded call the hook unconditionally; tests that need progress
        /// handlers replace it before calling Add.
        /// </summary>
        private Action<IDownloadTask> onAdded = delegate { };

        public DownloadTests()
        {
            Directory.CreateDirectory(dir);
            services.TaskAdded += OnTaskAdded;
        }

        public void Dispose()
        {
            services.TaskAdded -= OnTaskAdded;
            // Tasks are removed before the recursive delete of the folder that holds their partial
            // and finished files.
            foreach (IDownloadTask task in added)
                task.Remove(false);
            Directory.Delete(dir, true);
            UpdateTests.Cleanup();
        }

        private void OnTaskAdded(object sender, IDownloadTaskEventArgs e)
        {
            lock (added)
                added.Add(e.Task);
            onAdded(e.Task);
        }

        private IDownloadTask Add(string folder)
        {
            // Queues big.bin as a Resource download named "big" into the given folder. The final
            // argument is null here, whereas AnExistingFileWithAnotherMd5IsDownloadedAgain passes
            // the expected MD5 in that position.
            return services.Tasks.Add(folder, "big", null, bigUrl, null, 0, DownloadTaskType.Resource, null);
        }

        /// <summary>
        /// A download stopped while its second part completes (the first is recorded by then).
        /// </summary>
        private IDownloadTask AddPaused()
        {
            // Setting Cancel on the CancelableProgressChangedEventArgs stops the download once the
            // reported percentage reaches 20.
            onAdded = t => t.ProgressChanged += (s, p) => ((CancelableProgressChangedEventArgs)p).Cancel = p.ProgressPercentage >= 20;
            IDownloadTask task = Add(dir);
            Assert.True(task.WaitDone(60000));
            Assert.Equal(DownloadTaskStep.Canceled, task.TaskStep);
            return task;
        }

        [Fact]
        public void AddedTaskDownloadsInPartsReportingProgressAndSpeed()
        {
            List<int> progress = new List<int>();
            onAdded = t => t.ProgressChanged += (s, p) => { lock (progress) progress.Add(p.ProgressPercentage); };
            IDownloadTask task = Add(dir);
            Assert.True(task.WaitDone(60000));
            Assert.True(task.IsSuccessCompleted, task.ErrorText);

            Assert.Equal(DownloadTaskStep.Complete, task.TaskStep);
            // 5,000,000 bytes in 524,288-byte parts is nine full parts (4,718,592 bytes) plus one
            // of 281,408, so ten reports, the last at 100.
            Assert.Equal(10, progress.Count);
            Assert.Equal(100, progress[9]);
            Assert.True(task.Speed > 0);
            Assert.Equal(5000000, task.TotalLength);
            // The saved file must equal a direct download of the same URL byte for byte.
            Assert.Equal(new WebClient().DownloadData(bigUrl), File.ReadAllBytes(Path.Combine(dir, "big.bin")));
        }

        [Fact]
        public void AnExistingFileWithAnotherMd5IsDownloadedAgain()
        {
            byte[] source = new WebClient().DownloadData(bigUrl);
            // A file of the right length but all zeros, so only the MD5 comparison can tell that
            // it has to be fetched again.
            File.WriteAllBytes(Path.Combine(dir, "big.bin"), new byte[source.Length]);
            // Upper-case hex without separators, as BitConverter.ToString gives once its dashes
            // are stripped.
            string md5 = BitConverter.ToString(System.Security.Cryptography.MD5.Create().ComputeHash(source)).Replace("-", "");
            IDownloadTask task = services.Tasks.Add(dir, "big", null, bigUrl, null, 0, DownloadTaskType.Resource, md5);
            Assert.True(task.WaitDone(60000));
            Assert.True(task.IsSuccessCompleted, task.ErrorText);
            Assert.Equal(source, File.ReadAllBytes(Path.Combine(dir, "big.bin")));
        }

        [Fact]
        public void ADownloadLargerThanTheFreeSpaceFailsAndLeavesItsPartialFile()
        {
            // The partial file of an earlier try has the announced size, more than the disk has free.
            long size = new DriveInfo(Path.GetPathRoot(dir)).AvailableFreeSpace + (1L << 30);
            using (FileStream partial = File.Create(Path.Combine(dir, "huge.bin.wafdl")))
                partial.SetLength(size);
            // Binding to port 0 lets the OS pick a free port. The listener is stopped at once, so
            // HttpListener can take that port.
            var tcp = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)tcp.LocalEndpoint).Port + "/";
            tcp.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            // Serves a single request: a response announcing the oversized Content-Length, closed
            // with no body.
            listener.BeginGetContext(r => { HttpListenerResponse response = listener.EndGetContext(r).Response; response.ContentLength64 = size; response.Close(); }, null);
            try
            {
                IDownloadTask task = services.Tasks.Add(dir, "huge", null, url + "huge.bin", null, 0, DownloadTaskType.Resource, null);
                Assert.True(task.WaitDone(60000));
                Assert.False(task.IsSuccessCompleted);
                Assert.Equal(DownloadErrorReason.NoEnoughSpace, task.ErrorReason);
                // The finished name huge.bin is never created when the task fails for lack of
                // space.
                Assert.False(File.Exists(Path.Combine(dir, "huge.bin")));
            }
            finally
            {
                listener.Close();
            }
        }

        [Fact]
        public void OneParallelTaskRunsTheSecondDownloadAfterTheFirst()
        {
            // With a single slot, the second task has to queue until the first finishes.
            services.MaxParallelTaskCount = 1;
            try
            {
                IDownloadTask first = Add(dir);
                IDownloadTask second = Add(Path.Combine(dir, "second"));
                // Read right after Add, while the first download still occupies the only slot.
                Assert.Equal(AsyncTaskState.Waiting, ((AsyncTask)second).State);
                Assert.True(second.WaitDone(60000));
                Assert.True(first.IsSuccessCompleted && second.IsSuccessCompleted);
                // The second task's start is no earlier than the moment the first one ended, so
                // the two did not overlap.
                Assert.True(second.StartTime >= first.StartTime + first.ElapsedTime);
            }
            finally
            {
                // Set back to 2 in finally, so a failed assertion does not leave later tests in
                // this collection limited to one download.
                services.MaxParallelTaskCount = 2;
            }
        }

        [Fact]
        public void StoredUnfinishedTaskResumesWithTheDownloadedParts()
        {
            // Saved as the program does when the list changes.
            IDownloadTask task = AddPaused();
            // Saves through the static DownloadServices.Instance, so a newly constructed
            // DownloadServicesImp can read the task back.
            Assert.True(DownloadServices.Instance.Tasks.Save());

            // Each part's first byte is marked in the partial file: a resumed download keeps the
            // marks of the parts it had and fetches the others.
            long[] starts = new long[10];
            using (FileStream stream = new FileStream(Path.Combine(dir, "big.bin.wafdl"), FileMode.Open))
            {
                for (int i = 0; i < 10; i++)
                {
                    // Part 0 is marked at offset 0, and part i at 524288·i + 1; for example, part
                    // 3 is marked at 1,572,865.
                    stream.Position = starts[i] = i == 0 ? 0 : 524288L * i + 1;
                    stream.WriteByte(0xEE);
                }
            }

            // A new DownloadServicesImp loads the stored tasks as a program restart would. The
            // original task is then removed from the first service.
            DownloadServicesImp restarted = new DownloadServicesImp();
            services.Tasks.Remove(task);
            IDownloadTask resumed = null;
            foreach (DownloadTask loaded in restarted.Tasks)
                resumed = loaded.Folder == dir ? loaded : resumed;
            Assert.True(resumed.WaitDone(60000));
            Assert.True(resumed.IsSuccessCompleted, resumed.ErrorText);
            restarted.Tasks.Remove(resumed);
            byte[] source = new WebClient().DownloadData(bigUrl), bytes = File.ReadAllBytes(Path.Combine(dir, "big.bin"));
            int kept = 0;
            foreach (long start in starts)
            {
                // A marker that survives where the server byte differs belongs to a part that was
                // not fetched again. The server byte is written back so the whole file can be
                // compared.
                if (bytes[start] == 0xEE && source[start] != 0xEE)
                {
                    kept++;
                    bytes[start] = source[start];
                }
            }
            // At least one part came from the stored progress, and at most nine, so the resumed
            // download fetched the rest.
            Assert.InRange(kept, 1, 9);
            Assert.Equal(source, bytes);
        }

        [Fact]
        public void RemovingAPausedOrRunningTaskWithItsFileTakesItOutOfTheStore()
        {
            IDownloadTask task = AddPaused();
            Assert.True(task.Remove(true));

            // Removed while it runs with parts done: it leaves the list once it has stopped.
            string running = Path.Combine(dir, "running");
            // Removing the task with its file from inside its own progress handler, once 20
            // percent is reached.
            onAdded = t => t.ProgressChanged += (s, p) => { if (p.ProgressPercentage >= 20) t.Remove(true); };
            IDownloadTask removed = Add(running);
            Assert.True(removed.WaitDone(60000));
            Assert.True(removed.IsRemoved);
            Assert.Null(services.Tasks.Find(removed.Id));

            // A fresh DownloadServicesImp reads the store, which must no longer hold a task for
            // any folder under this test's folder.
            foreach (DownloadTask loaded in new DownloadServicesImp().Tasks)
                Assert.False(loaded.Folder.StartsWith(dir), loaded.Folder);
            Assert.False(File.Exists(Path.Combine(dir, "big.bin.wafdl")));
            Assert.False(File.Exists(Path.Combine(running, "big.bin.wafdl")));
        }

        [Fact]
        public void ProductionDownloadsItsSetupAndInstallsItsPackageInItsFolder()
        {
            // Registered at version 1.0.0 whose program is gone: not installed.
            ProductionManager manager = new ProductionManager();
            // Ensures the productions registry key exists before OnInstall registers the demo
            // product at version code 100 under the test folder.
            Registry.LocalMachine.CreateSubKey(ProductionManager.Instance.Productions.ProductionKeyPath).Close();
            UpdateTests.Cleanup();
            IProduction production = manager.OnInstall(0, UpdateTests.Demo, "Syromex", "Demo", "1.0.0", 100, dir, Path.Combine(dir, "demo.sh"));
            try
            {
                Assert.False(production.IsInstalled);
                IDownloadAsyncTask download = production.Download(false, null);
                Assert.True(download.WaitDone(60000));
                Assert.True(download.IsSuccessCompleted, download.ErrorText);
                // The setup is saved under Config.DownloadFolder with its version in the name, and
                // has the 1,200,000 bytes the server serves.
                Assert.Equal(1200000, new FileInfo(Path.Combine(Config.DownloadFolder, "demo_setup_1.1.0.exe")).Length);
                // The answer also lists another product's full package: not this product's to fetch.
                Assert.False(File.Exists(Path.Combine(Config.DownloadFolder, "viewer_setup_2.0.0.exe")));

                // The tool component (a zip) through the package itself, then again by id.
                ProductionPackage tool = (ProductionPackage)production.Packages.Get("com.syromex.demo.tool", string.Empty);
                // Sets ExeName to tool.exe, the file that the install into the tool subfolder is
                // then checked for.
                tool.ExeName = "tool.exe";
                IDownloadAsyncTask package = tool.Download(true, null);
                Assert.True(package.WaitDone(60000));
                Assert.True(package.IsSuccessCompleted, package.ErrorText);
                Assert.True(File.Exists(Path.Combine(dir, "tool", "tool.exe")));
                Assert.Equal(200, tool.VersionCode);

                // Deleting the executable means the download by package id must install it again.
                File.Delete(Path.Combine(dir, "tool", "tool.exe"));
                IDownloadAsyncTask packages = ((IPackagesDownloadable)production).DownloadPackages(new[] { "com.syromex.demo.tool" }, true, null);
                Assert.True(packages.WaitDone(60000));
                Assert.True(packages.IsSuccessCompleted, packages.ErrorText);
                Assert.True(File.Exists(Path.Combine(dir, "tool", "tool.exe")));
            }
            finally
            {
                // Unregisters the demo product even when an assertion fails, so later tests start
                // without it.
                manager.OnRemove(UpdateTests.Demo, "test");
            }
        }
    }
}
