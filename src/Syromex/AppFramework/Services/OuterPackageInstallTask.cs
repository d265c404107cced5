/*
 * Installs downloaded update packages by launching a separate installer executable through an
 * elevation task. InitInstaller runs on construction and again in OnWork if the first attempt
 * failed. It copies the installer and its support files into Config.DownloadFolder and builds a
 * ProcessStartInfo naming this process id, the install path and the package files of the matching
 * production. OnWork runs that start info through ElevationProcessExecuteTask, and the Started
 * event records the installer's process id, which the ProcessId property waits for. The other
 * properties read and write the start info directly.
 */
using System;
using System.Collections.Generic;
using Syromex.AppFramework.Tasks;
using System.Diagnostics;
using System.IO;
using System.Security.Principal;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Configuration;
using Syromex.AppFramework.COM;
using System.Security.Cryptography;
using System.Reflection;

namespace Syromex.AppFramework.Services
{
    class OuterPackageInstallTask : AsyncTask, IProcessAsyncTask, IProcessAsyncTaskInfo
    {
        UpdateResponse updateResponse;
        string id;
        string installPath;

        ProcessStartInfo startInfo;
        int processId;

        public OuterPackageInstallTask(UpdateResponse updateResponse, object userState)
        {
            this.userState = userState;
            this.updateResponse = updateResponse;
            id = updateResponse.Production.Id;
            installPath = updateResponse.Production.InstallPath;
            InitInstaller();
        }

        void InitInstaller()
        {
            // startInfo stays null if any step throws, so OnWork repeats the whole setup; once
            // built, it is reused.
            if (startInfo == null)
            {
                try
                {
                    string[] copyFiles = { "QuariBex.exe", "QuariBex.exe.config", "IxviNia.dll", "WUL.Core.dll", "WUL.Localization.dll", "WUL.Zip.dll", "Newtonsoft.Json.dll",
                        @"Skin\Default\Update.xml",@"Skin\Default\WAFInstalling.png"};

                    string assemblyLocation = Assembly.GetExecutingAssembly().EscapedCodeBase;
                    // Fragment keeps its leading '#', so a file path containing '#' is rebuilt
                    // whole from LocalPath plus Fragment.
                    Uri uri = new Uri(assemblyLocation);
                    if (uri.Scheme == Uri.UriSchemeFile)
                    {
                        assemblyLocation = uri.LocalPath + uri.Fragment;
                    }
                    string sourceFolder;
                    // The assembly's folder is used only when PathUtils.IsInvalidFileName returns
                    // true for the path and the file exists; otherwise the product's install path
                    // is the source.
                    if (PathUtils.IsInvalidFileName(assemblyLocation) && File.Exists(assemblyLocation))
                    {
                        sourceFolder = Path.GetDirectoryName(assemblyLocation);
                    }
                    else
                    {
                        sourceFolder = installPath;
                    }

                    // CopyFiles swallows per-file errors, so a missing file shows up only when the
                    // installer runs.
                    CopyFiles(sourceFolder, copyFiles, Config.DownloadFolder);

                    string fileName = Path.Combine(Config.DownloadFolder, "QuariBex.exe");

                    List<string> pkgFiles = new List<string>();
                    // Only the first production whose id matches the response's production
                    // contributes packages.
                    foreach (UpdateProduction prodution in updateResponse.Updates)
                    {
                        if (prodution.Id == id)
                        {
                            foreach (var package in prodution.Packages)
                            {
                                if (updateResponse.Production.IsWAF && package.Id == "com.syromex.waf.updater")//WAF不更新WAF自己
                                {
                                    continue;
                                }
                                // Each file name is quoted, so paths containing spaces stay single
                                // arguments.
                                pkgFiles.Add(string.Format("\"{0}\"", package.LocalFileName));
                            }
                            break;
                        }
                    }

                    // Example: pid 4321, install path C:\App and packages a.pkg and b.pkg give:
                    // install 4321 "C:\App" "a.pkg" "b.pkg".
                    string param = string.Format("install {0} \"{1}\" {2}", Process.GetCurrentProcess().Id, installPath, StringUtils.Join(" ", pkgFiles));

                    startInfo = new ProcessStartInfo(fileName);
                    startInfo.Arguments = param;

                    startInfo.UseShellExecute = true;
                    startInfo.CreateNoWindow = true;
                    startInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;
                }
                catch (Exception ex)
                {
                    Loger.Write("Init WAF Update install error:", ex);
                }
            }
        }

        protected override bool OnWork(object workUserState)
        {
            try
            {
                InitInstaller();
                if (startInfo != null)
                {
                    int pid = Process.GetCurrentProcess().Id;
                    // The task is asked to wait until the installer terminates, and the Started
                    // handler must be attached before ExecuteTask runs so the installer's id is
                    // captured.
                    var task = new ElevationProcessExecuteTask(pid,
                          startInfo,
                          true,     //ShellExecute
                          ExecuteWait.WaitUntilTerminated, null, null);

                    task.Started += new EventHandler(OnExecTaskStarted);

                    return ExecuteTask(task);
                }
            }
            catch (Exception ex)
            {
                Loger.Write("Install WAF Update Error:", ex);
            }

            // Returns false when setup failed or launching threw.
            return false;
        }

        private void OnExecTaskStarted(object sender, EventArgs e)
        {
            ElevationProcessExecuteTask task = (ElevationProcessExecuteTask)sender;

            // Raised by the elevation task; a non-zero value ends the wait in ProcessId.
            processId = task.PID;
        }

        void CopyFiles(string sourceFolder, string[] copyFiles, string destFolder)
        {
            // Each file is copied on its own: a failure is swallowed and the loop continues, an
            // existing copy is overwritten, and attributes are reset to Normal so a read-only copy
            // can be replaced next time.
            foreach (var file in copyFiles)
            {
                string src = Path.Combine(sourceFolder, file);
                string dest = Path.Combine(destFolder, file);
                try
                {
                    string destFolderPath = Path.GetDirectoryName(dest);
                    if (!Directory.Exists(destFolderPath))
                    {
                        Directory.CreateDirectory(destFolderPath);
                    }
                    File.Copy(src, dest, true);
                    File.SetAttributes(dest, FileAttributes.Normal);
                }
                catch
                {
                }
            }
        }

        public int ProcessId
        {
            get
            {
                // Polls every 100 ms for up to 20 s while the task is neither completed nor
                // cancelled; the int subtraction of TickCount stays correct across its wraparound.
                int beginTicks = Environment.TickCount;
                while (!IsCompleted && !IsCancelled
                    && Environment.TickCount - beginTicks < 20 * 1000)
                {
                    if (processId != 0)
                    {
                        break;
                    }
                    Sleep(100);
                }
                if (processId == 0)
                {
                    // When no installer id arrived, this process's own id is returned instead.
                    processId = Process.GetCurrentProcess().Id;
                }
                return processId;
            }
        }

        public string FileName
        {
            get
            {
                // Only this getter tolerates a missing start info; the other accessors require
                // InitInstaller to have succeeded.
                return startInfo==null?string.Empty: startInfo.FileName;
            }
            set
            {
                startInfo.FileName = value;
            }
        }
        public string Arguments
        {
            get
            {
                return startInfo.Arguments;
            }
            set
            {
                startInfo.Arguments = value;
            }
        }
        public string WorkingDirectory
        {
            get
            {
                return startInfo.WorkingDirectory;
            }
            set
            {
                startInfo.WorkingDirectory = value;
            }
        }
        public bool CreateNoWindow
        {
            get
            {
                return startInfo.CreateNoWindow;
            }
            set
            {
                startInfo.CreateNoWindow = value;
            }
        }
        public bool UseShellExecute
        {
            get
            {
                return startInfo.UseShellExecute;
            }
            set
            {
                startInfo.UseShellExecute = value;
            }
        }
        public ProcessWindowStyle WindowStyle
        {
            get
            {
                return startInfo.WindowStyle;
            }
            set
            {
                startInfo.WindowStyle = value;
            }
        }
    }
}
