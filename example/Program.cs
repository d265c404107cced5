/*
 * Runs the framework end to end against the local web service that Stubs.WasStub.Start() launches.
 * It registers a product installed into a temp folder, checks that product for an update and
 * downloads the update only when the check succeeded, then registers and logs in a new member and
 * loads the product's licences before removing the product. Each counted step goes through Step,
 * which waits up to 60 seconds and adds to failures. Main returns failures as the exit code, so 0
 * means every counted step succeeded.
 */
using System;
using System.IO;
using Syromex.AppFramework;
using Syromex.AppFramework.Configuration;
using Syromex.AppFramework.Services;
using Syromex.AppFramework.Tasks;

namespace Example
{
    /// <summary>
    /// Drives the framework as an application that links it would: registers a product, checks it
    /// for an update and downloads it, registers and logs in a member, and lists the product's
    /// licences. The web service is the stand-in from stubs/ on 127.0.0.1.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Number of Step calls whose task did not end successfully; Main returns it.
        /// </summary>
        static int failures;

        static void Step(string name, IAsyncTask task, Func<string> result)
        {
            // If the wait gives false, IsSuccessCompleted is not read and the step counts as
            // failed.
            bool done = task.WaitDone(60000) && task.IsSuccessCompleted;
            if (!done)
                failures++;
            // The result callback runs only on success, so its casts of task.Result happen only
            // then.
            Console.WriteLine("{0}: {1}", name, done ? result() : "failed: " + task.ErrorText);
        }

        static int Main()
        {
            // This is set first, ahead of every service call below, with "v1/" appended to the
            // base address that Start returns.
            Config.WasServiceUrl = Stubs.WasStub.Start() + "v1/";
            Console.WriteLine("web service: {0}", Config.WasServiceUrl);

            string folder = Path.Combine(Path.GetTempPath(), "syromex-example");
            Directory.CreateDirectory(folder);
            // Creates the file whose path OnInstall receives as the program's executable.
            File.WriteAllText(Path.Combine(folder, "demo.exe"), "the installed program");
            IProductionManager manager = new ProductionManager();
            IProduction production = manager.OnInstall(0, "com.syromex.demo", "Syromex", "Demo", "1.0.0", 100,
                folder, Path.Combine(folder, "demo.exe"));
            Console.WriteLine("register product: {0} {1}, saved: {2}", production.Id, production.VersionName, manager.Save());

            IAsyncTask check = production.CheckUpdate(CheckUpdateRange.Manual, null);
            Step("check for update", check, () => "newest version " + ((IUpdateResponse)check.Result).HighestVersionName);
            // Result is cast to IUpdateResponse here, so the download is attempted only when the
            // check succeeded.
            if (check.IsSuccessCompleted)
            {
                IAsyncTask download = ((IUpdateResponse)check.Result).Download(false, null);
                Step("download update", download, () => "update ready: " + production.HasUpdateReady);
            }

            IMemberServices members = new MemberServices();
            // The tick count makes the address differ on each run, so a repeated run does not
            // register the same member twice.
            string email = "demo" + DateTime.Now.Ticks + "@mail.example";
            Step("register member", members.Register(email, "secret1", "Demo", email, null), () => email);
            Step("log in", members.Login(email, "secret1", null), () => "member " + members.LogonMember.Id);

            // The licence server grants none: the stand-in refuses every licence request.
            IAsyncTask licences = production.Licenses.Load(SyncLoadKind.Load, null);
            // The licence load bypasses Step, so a refusal is printed but never added to failures.
            licences.WaitDone(60000);
            Console.WriteLine("list licences: {0} licence(s), {1}", production.Licenses.Count,
                licences.IsSuccessCompleted ? "loaded" : "refused: " + licences.ErrorText);

            manager.OnRemove(production.Id, "example");
            Console.WriteLine(failures == 0 ? "all steps succeeded" : failures + " step(s) failed");
            // The exit code is 0 to 4: one for each failed check, download, register or log-in
            // step.
            return failures;
        }
    }
}
