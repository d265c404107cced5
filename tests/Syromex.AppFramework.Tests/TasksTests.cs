/*
 * Exercises the async task framework through several scenarios. These cover single tasks that
 * succeed, fail or are cancelled; progress reporting and its scaling across steps; a scheduler
 * that limits concurrency; sequential and parallel composite tasks; process-running tasks; and a
 * file download task. Small AsyncTask subclasses at the top drive the progress and child-step
 * cases. Most tests start a task on a worker thread and block on WaitDone with a timeout, while
 * some use Start(true) to run the work on the calling thread. The process tests run /bin/sh and
 * /bin/true, and the download test serves one file from a local HttpListener.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Syromex.AppFramework.Tasks;
using Xunit;

namespace Syromex.AppFramework.Tests
{
    public class TasksTests
    {
        /// <summary>Reports the given percentages, stopping when cancelled.</summary>
        class ProgressTask : AsyncTask
        {
            /// <summary>
            /// These are the percentages to report, in order.
            /// </summary>
            readonly int[] steps;
            public ProgressTask(params int[] steps) { this.steps = steps; }
            protected override bool OnWork(object workUserState)
            {
                foreach (int p in steps)
                {
                    // The flag is checked before each report, so a handler that cancels stops the
                    // later reports, and returning false marks the work as not successful.
                    if (IsCancelled) return false;
                    OnProgress(p);
                }
                return true;
            }
        }

        /// <summary>Runs two children as steps of its own progress.</summary>
        class TwoStepTask : AsyncTask
        {
            readonly IAsyncTask first, second;
            public TwoStepTask(IAsyncTask first, IAsyncTask second) { this.first = first; this.second = second; }
            protected override bool OnWork(object workUserState)
            {
                // Each child's progress maps into its half of the parent's 0 to 100 range, as the
                // progress test below checks.
                StepCount = 2;
                // When the first child fails, ExecuteTask returns false and the second child is
                // never run.
                if (!ExecuteTask(first)) return false;
                // Moving to the second step puts the second child's progress in the upper half.
                IncStep();
                return ExecuteTask(second);
            }
        }

        /// <summary>A collection whose load ends before Load returns.</summary>
        class InstantCollection : Syromex.AppFramework.Services.SyncCustomCollection<string, string>
        {
            protected override IAsyncTask DoLoad(Syromex.AppFramework.Services.SyncLoadKind loadkind, object userState)
            {
                // BaseOnLoad is attached before Start(true), so the load has completed by the time
                // DoLoad returns the task.
                var task = new AsyncTask((t, s) => true, null);
                task.Completed += BaseOnLoad;
                task.Start(true);
                return task;
            }
        }

        [Fact]
        public void ASyncCollectionWhoseLoadEndsAtOnceIsLoaded()
        {
            var collection = new InstantCollection();
            // Load returns a task that has already succeeded, and the collection is already in the
            // Loaded state.
            Assert.True(collection.Load(Syromex.AppFramework.Services.SyncLoadKind.Load, null).IsSuccessCompleted);
            Assert.Equal(Syromex.AppFramework.Services.SyncLoadState.Loaded, collection.SyncState);
        }

        [Fact]
        public void SucceedingTaskGivesItsResultAfterWaitDone()
        {
            var task = new DummyAsyncTask(true, 42, "state");
            // The dummy task completes with no Start call before WaitDone.
            Assert.True(task.WaitDone(5000));
            Assert.Equal(42, task.Result);
            Assert.True(task.IsSuccessCompleted);
            Assert.Equal(TaskCompletedStatus.Success, task.CompletedStatus);
            Assert.Equal(AsyncTaskState.End, task.State);
        }

        [Fact]
        public void ThrowingWorkFailsTheTaskAndCompletesOnce()
        {
            var events = new List<AsyncTaskCompletedEventArgs>();
            // The completed handler locks the list because it runs on the worker thread.
            var task = new AsyncTask((t, s) => { throw new InvalidOperationException("boom"); }, null,
                (s, e) => { lock (events) events.Add(e); }, "u");
            Assert.True(task.Start());
            // A second Start returns false because a task runs only once.
            Assert.False(task.Start());
            Assert.True(task.WaitDone(5000));
            // Cancel after completion has no effect: IsCancelled stays false and no second
            // completed event comes, and the sleep gives any stray event time to appear.
            task.Cancel();
            Thread.Sleep(50);

            Assert.False(task.IsSuccess);
            Assert.IsType<InvalidOperationException>(task.Error);
            Assert.Equal("boom", task.ErrorText);
            var e1 = Assert.Single(events);
            Assert.Equal(TaskCompletedStatus.Failed, e1.Status);
            Assert.Same(task, e1.Task);
            Assert.Equal("u", e1.UserState);
            Assert.False(task.IsCancelled);
        }

        [Fact]
        public void CancelWhileWorkingCompletesTheTaskAsNotSuccessful()
        {
            var working = new ManualResetEvent(false);
            bool sawCancel = false;
            var task = new AsyncTask((t, s) =>
            {
                // The work signals that it has begun, then polls IsCancelled every 10 ms.
                working.Set();
                while (!t.IsCancelled) Thread.Sleep(10);
                sawCancel = true;
                return true;
            }, null);
            int canceling = 0;
            // Canceling is expected to fire exactly once for the single Cancel call.
            task.Canceling += (s, e) => canceling++;
            task.Start();
            Assert.True(working.WaitOne(5000));
            task.Cancel();

            // The task can be done before the work delegate has returned, so sawCancel is polled
            // below for up to 100 × 20 ms.
            Assert.True(task.WaitDone(5000));
            Assert.True(task.IsCancelled);
            Assert.False(task.IsSuccess);
            Assert.False(task.IsSuccessCompleted);
            Assert.Equal(TaskCompletedStatus.Cancelled, task.CompletedStatus);
            Assert.Equal(1, canceling);
            for (int i = 0; i < 100 && !sawCancel; i++) Thread.Sleep(20);
            Assert.True(sawCancel);
        }

        [Fact]
        public void PreventCancelHoldsACancelUntilItEnds()
        {
            var task = new AsyncTask((t, s) => true, null);
            // While prevention is on, Cancel is held rather than applied.
            task.BeginPreventCancel();
            task.Cancel();
            Assert.False(task.IsCancelled);
            // Ending with true applies the held cancel, and the cancelled task is done and can no
            // longer be started.
            task.EndPreventCancel(true);
            Assert.True(task.IsCancelled);
            Assert.True(task.WaitDone(1000));
            Assert.False(task.Start());

            var kept = new AsyncTask((t, s) => true, null);
            kept.BeginPreventCancel();
            kept.Cancel();
            // Ending with false drops the held cancel, so the task still runs normally.
            kept.EndPreventCancel(false);
            Assert.False(kept.IsCancelled);
            Assert.True(kept.Start(true));
            Assert.True(kept.IsSuccessCompleted);
        }

        [Fact]
        public void ProgressComesInOrderAndAHandlerCanCancel()
        {
            var seen = new List<int>();
            // The step 150 is reported as 100, and the handler cancels at 100, so 70 is never
            // reported: the handler sees 10, 50 and 100.
            var task = new ProgressTask(10, 50, 150, 70);
            task.ProgressChanged += (s, e) =>
            {
                seen.Add(e.ProgressPercentage);
                // The event args are cancelable, and setting Cancel marks the task cancelled,
                // which OnWork sees before its next step.
                if (e.ProgressPercentage == 100) ((CancelableProgressChangedEventArgs)e).Cancel = true;
            };
            task.Start();
            Assert.True(task.WaitDone(5000));
            Assert.Equal(new[] { 10, 50, 100 }, seen);
            Assert.True(task.IsCancelled);
            Assert.False(task.IsSuccess);
        }

        [Fact]
        public void ExecuteTaskSpreadsChildProgressOverStepsAndTakesOverItsError()
        {
            var seen = new List<int>();
            var ok = new TwoStepTask(new ProgressTask(50, 100), new ProgressTask(50));
            ok.ProgressChanged += (s, e) => seen.Add(e.ProgressPercentage);
            Assert.True(ok.Start(true));
            Assert.True(ok.IsSuccessCompleted);
            // The first child's 50 and 100 become 25 and 50. Another 50 comes before the second
            // child's 50 maps to 75 in the upper half.
            Assert.Equal(new[] { 25, 50, 50, 75 }, seen);

            var failing = new AsyncTask((t, s) => { throw new IOException("disk"); }, null);
            var parent = new TwoStepTask(failing, new ProgressTask(1));
            parent.Start();
            Assert.True(parent.WaitDone(5000));
            Assert.False(parent.IsSuccess);
            // The parent takes over the failed child's error text and exception.
            Assert.Equal("disk", parent.ErrorText);
            Assert.IsType<IOException>(parent.Error);
        }

        [Fact]
        public void ParallelSchedulerRunsAllWithAtMostTwoAtOnce()
        {
            // At most two added tasks may run at once.
            var scheduler = new AsyncTaskParallelScheduler(2);
            int running = 0, max = 0, done = 0;
            var tasks = new List<AsyncTask>();
            for (int i = 0; i < 5; i++)
            {
                var task = new AsyncTask((t, s) =>
                {
                    // running counts the work running at once, and max records the peak under a
                    // lock because several workers update it.
                    int now = Interlocked.Increment(ref running);
                    lock (tasks) max = Math.Max(max, now);
                    Thread.Sleep(150);
                    Interlocked.Decrement(ref running);
                    Interlocked.Increment(ref done);
                    return true;
                }, null);
                tasks.Add(task);
            }
            // A task cancelled while it waits in the queue gives its slot back.
            var queuedThenCancelled = new AsyncTask((t, s) => true, null);
            foreach (var task in tasks.Take(3)) scheduler.Add(task);
            scheduler.Add(queuedThenCancelled);
            // This task is cancelled while it still waits in the queue behind the first three.
            queuedThenCancelled.Cancel();
            scheduler.Add(tasks[3]);
            scheduler.Add(tasks[4]);

            // Only the five counting tasks are awaited, since the cancelled one is not in the
            // list.
            Assert.True(AsyncTask.WaitAll(tasks.ToArray(), 10000));
            Assert.Equal(5, done);
            // A peak of exactly 2 shows the limit was reached and never exceeded.
            Assert.Equal(2, max);
            Assert.True(tasks.All(t => t.IsSuccessCompleted));
            // WorkingTaskCount can lag behind task completion, so it is polled for up to about a
            // second.
            for (int i = 0; i < 50 && scheduler.WorkingTaskCount > 0; i++) Thread.Sleep(20);
            Assert.Equal(0, scheduler.WorkingTaskCount);
        }

        [Fact]
        public void MultiTaskRunsChildrenInOrderAndFailsWithTheFailingChild()
        {
            var order = new List<string>();
            var items = new List<object>();
            AsyncTaskCompletedEventArgs all = null;
            // The first handler gets the overall completion, and the second gets each child's
            // completion with that child's user state.
            var multi = new MultiAsyncTask((s, e) => all = e, (s, e) => items.Add(e.UserState), "m");
            multi.Add(new AsyncTask((t, s) => { order.Add("a"); return true; }, "a"));
            multi.Add(new AsyncTask((t, s) => { order.Add("b"); throw new InvalidOperationException("b failed"); }, "b"));
            multi.Add(new AsyncTask((t, s) => { order.Add("c"); return true; }, "c"));
            multi.Start();
            Assert.True(multi.WaitDone(5000));

            // c still ran after b failed, so a failing child does not stop later children, yet the
            // composite fails with b's error.
            Assert.Equal(new[] { "a", "b", "c" }, order);
            Assert.Equal(new object[] { "a", "b", "c" }, items);
            Assert.False(multi.IsSuccess);
            Assert.Equal("b failed", multi.ErrorText);
            Assert.Equal(TaskCompletedStatus.Failed, all.Status);
        }

        [Fact]
        public void ParallelTaskCompletesWhenAllChildrenHave()
        {
            var release = new ManualResetEvent(false);
            var slow = new AsyncTask((t, s) => release.WaitOne(5000), null);
            var fast = new AsyncTask((t, s) => true, null);
            // With ParallelResult.All the composite completes only when every child has, and
            // succeeds only if all of them did.
            var parallel = new ParallelAsyncTask(new IAsyncTask[] { slow, fast }, ParallelAsyncTask.ParallelResult.All, null, null, null);
            slow.Start();
            fast.Start();
            parallel.Start();
            // While the slow child is blocked, the composite is still not done after 300 ms.
            Assert.False(parallel.WaitDone(300));
            Assert.False(parallel.IsCompleted);
            release.Set();
            Assert.True(parallel.WaitDone(5000));
            Assert.True(parallel.IsSuccessCompleted);

            // A dummy created with false ends as failed, which makes the All composite fail.
            var failing = new DummyAsyncTask(false, null);
            var second = new ParallelAsyncTask(new IAsyncTask[] { new DummyAsyncTask(true, null), failing }, ParallelAsyncTask.ParallelResult.All, null, null, null);
            second.Start();
            Assert.True(AsyncTask.WaitAll(new IAsyncTask[] { second }, 5000));
            Assert.False(second.IsSuccess);
        }

        [Fact]
        public void ParallelOneRulesJudgeTheFirstFinishedTask()
        {
            var release = new ManualResetEvent(false);
            var slow = new AsyncTask((t, s) => release.WaitOne(5000), null);
            var quick = new DummyAsyncTask(true, "quick", null);
            slow.Start();
            Assert.True(quick.WaitDone(5000));
            var children = new IAsyncTask[] { slow, quick };

            // With OneSuccess and quick given as the finished child, the composite completes
            // without an explicit Start and takes quick's result.
            var oneSuccess = new ParallelAsyncTask(children, ParallelAsyncTask.ParallelResult.OneSuccess, quick, null, null);
            Assert.True(oneSuccess.WaitDone(5000));
            Assert.Equal("quick", oneSuccess.Result);

            // OneFailure fails here because the given child succeeded, and the slow child is left
            // running.
            var oneFailure = new ParallelAsyncTask(children, ParallelAsyncTask.ParallelResult.OneFailure, quick, null, null);
            oneFailure.Start();
            Assert.True(AsyncTask.WaitAll(new IAsyncTask[] { oneFailure }, 5000));
            Assert.False(oneFailure.IsSuccess);
            Assert.False(slow.IsCompleted);
            // Releasing the blocked child lets its thread end.
            release.Set();
        }

        [Fact]
        public void ProcessTaskReportsExitCodeAndOutput()
        {
            // The shell prints to stdout and exits with 3, which becomes ErrorCode, and a non-zero
            // code means the task did not succeed.
            var info = new ProcessStartInfo("/bin/sh", "-c 'echo hi; exit 3'");
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            var task = new AsyncExecuteProcessTask(info, ExecuteWait.WaitUntilTerminated);
            AsyncExecuteCompletedEventArgs args = null;
            task.Start();
            Assert.True(task.WaitDone(10000));
            Assert.Equal(3, task.ErrorCode);
            Assert.False(task.IsSuccess);
            Assert.Contains("hi", task.ResultStr);

            // This overload takes its start info through Start, and Result holds the standard
            // output.
            var ok = new AsyncExecuteProcessTask(ExecuteWait.WaitUntilTerminated, (s, e) => args = e, null);
            ok.Start(false, new ProcessStartInfo("/bin/sh", "-c 'echo out; echo err 1>&2'") { UseShellExecute = false });
            Assert.True(ok.WaitDone(10000));
            Assert.True(ok.IsSuccessCompleted);
            Assert.Contains("out", (string)ok.Result);
            Assert.NotNull(args);

            // Run on the caller's thread, as an install runs its setup: more output than a pipe holds.
            var big = new AsyncExecuteProcessTask(new ProcessStartInfo("/bin/sh", "-c 'head -c 100000 /dev/zero'") { UseShellExecute = false }, ExecuteWait.WaitUntilTerminated);
            // Start(true) blocks until the task is done, so it runs on another thread that the
            // test can bound with Join.
            var run = new Thread(() => big.Start(true)) { IsBackground = true };
            run.Start();
            Assert.True(run.Join(10000));
            Assert.True(big.WaitDone(10000));
            // All 100000 bytes of output must be read.
            Assert.Equal(100000, big.ResultStr.Length);

            // Waiting until idle: a program without a window runs to its end and gives its exit code.
            var idle = new AsyncExecuteProcessTask(new ProcessStartInfo("/bin/sh", "-c 'exit 3'") { UseShellExecute = false }, ExecuteWait.WaitUntilIdle);
            idle.Start();
            Assert.True(idle.WaitDone(10000));
            Assert.Equal(3, idle.ErrorCode);

            // Waiting for output of a program that prints nothing ends when it exits.
            var quiet = new AsyncExecuteProcessTask(new ProcessStartInfo("/bin/true") { UseShellExecute = false }, ExecuteWait.WaitUntilTerminated);
            quiet.Start();
            Assert.True(quiet.WaitDone(10000));
            // WaitResult(-1) must return once the task is done, and running it on a background
            // thread makes a hang fail the Join instead of the whole run.
            var wait = new Thread(() => quiet.WaitResult(-1)) { IsBackground = true };
            wait.Start();
            Assert.True(wait.Join(10000));
        }

        [Fact]
        public void CancellingAProcessTaskKillsTheProgram()
        {
            var task = new AsyncExecuteProcessTask(ExecuteWait.WaitUntilTerminated, (AsyncTaskCompletedEventHandler)null, null);
            task.Start(false, new ProcessStartInfo("/bin/sh", "-c 'sleep 30'") { UseShellExecute = false });
            // ProcessId is 0 until the program has started, so it is polled for up to 5 seconds.
            for (int i = 0; i < 250 && task.ProcessId == 0; i++) Thread.Sleep(20);
            // The process is held before cancelling so the test can check that it really exited.
            var process = Process.GetProcessById(task.ProcessId);
            task.Cancel();
            Assert.True(task.WaitDone(5000));
            Assert.True(task.IsCancelled);
            Assert.True(process.WaitForExit(5000));
        }
        [Fact]
        public void DownloadFileTaskFetchesWithProgressAndSkipsAnUnchangedFile()
        {
            // Binding port 0 gets a free port, and the listener is stopped so HttpListener can
            // take that port.
            var tcp = new TcpListener(IPAddress.Loopback, 0);
            tcp.Start();
            int port = ((IPEndPoint)tcp.LocalEndpoint).Port;
            tcp.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            byte fill = 1;
            int requests = 0;
            var server = new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext ctx;
                    // GetContext throws once the finally block closes the listener, which ends the
                    // server thread.
                    try { ctx = listener.GetContext(); }
                    catch (Exception) { return; }
                    // Only this server thread writes requests, and the final check reads it.
                    requests++;
                    if (ctx.Request.Url.AbsolutePath != "/files/data.bin")
                    {
                        ctx.Response.StatusCode = 404;
                        ctx.Response.Close();
                        continue;
                    }
                    // The body is built per request from fill, so a later step can change its
                    // bytes.
                    var body = Enumerable.Repeat(fill, 300000).ToArray();
                    ctx.Response.ContentType = "application/octet-stream";
                    // A fixed Last-Modified and a fixed length let the second download see the
                    // file as unchanged.
                    ctx.Response.Headers["Last-Modified"] = "Tue, 01 Jan 2019 10:00:00 GMT";
                    ctx.Response.ContentLength64 = body.Length;
                    try
                    {
                        // Sent in parts, so the download reports progress more than once.
                        for (int i = 0; i < body.Length; i += 30000)
                        {
                            ctx.Response.OutputStream.Write(body, i, 30000);
                            ctx.Response.OutputStream.Flush();
                            Thread.Sleep(40);
                        }
                        ctx.Response.Close();
                    }
                    catch (Exception) { } // the skipping task closes early
                }
            });
            server.IsBackground = true;
            server.Start();
            string folder = Path.Combine(Path.GetTempPath(), "tasks-dl-" + Guid.NewGuid().ToString("N"));
            try
            {
                string url = "http://127.0.0.1:" + port + "/files/data.bin";
                var progress = new List<int>();
                // With no file name given, the destination name comes from the URL path, data.bin.
                var task = new DownloadFileTask(folder, null, url, null, DownloadFileExistBehavior.Replace, null);
                task.ProgressChanged += (s, e) => progress.Add(e.ProgressPercentage);
                Assert.True(task.Start());
                Assert.True(task.WaitDone(20000));
                Assert.True(task.IsSuccessCompleted, task.ErrorText);
                string file = Path.Combine(folder, "data.bin");
                Assert.Equal(Path.Combine(folder, "data.bin"), task.DestFileName);
                Assert.Equal(300000, task.TotalLength);
                Assert.Equal(Enumerable.Repeat((byte)1, 300000), File.ReadAllBytes(file));
                // No file with the .wafdl suffix remains next to the result.
                Assert.False(File.Exists(file + ".wafdl"));
                Assert.True(progress.Count >= 2);
                Assert.Equal(100, progress.Last());
                // Progress only rises and ends at 100.
                Assert.Equal(progress.OrderBy(p => p), progress);

                // Same time and size: ExistSkip keeps the file although the server now sends other bytes.
                fill = 2;
                var skip = new DownloadFileTask(folder, "data.bin", url, null, DownloadFileExistBehavior.ExistSkip, null);
                Assert.True(skip.Start());
                Assert.True(skip.WaitDone(20000));
                Assert.True(skip.IsSuccessCompleted);
                // IsChange is false because the existing file was kept.
                Assert.False(skip.IsChange);
                Assert.Equal(1, File.ReadAllBytes(file)[0]);

                // Replace downloads it again.
                var replace = new DownloadFileTask(folder, "data.bin", url, null, DownloadFileExistBehavior.Replace, null);
                replace.Start();
                Assert.True(replace.WaitDone(20000));
                Assert.True(replace.IsSuccessCompleted);
                Assert.Equal(2, File.ReadAllBytes(file)[0]);

                // Any path other than /files/data.bin gets a 404, which surfaces as a WebException
                // and leaves no file behind.
                var missing = new DownloadFileTask(folder, "none.bin", url.Replace("data", "none"), null, DownloadFileExistBehavior.Replace, null);
                missing.Start();
                Assert.True(missing.WaitDone(20000));
                Assert.False(missing.IsSuccess);
                Assert.IsType<WebException>(missing.Error);
                Assert.False(File.Exists(Path.Combine(folder, "none.bin")));
                // The four requests are the first download, the skip check, the replace and the
                // missing file, so the skip still asked the server.
                Assert.Equal(4, requests);
            }
            finally
            {
                listener.Close();
                if (Directory.Exists(folder)) Directory.Delete(folder, true);
            }
        }
    }
}
