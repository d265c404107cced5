/*
 * Tracks one installable program's executable and the processes started from it, and persists the
 * executable path alongside the base install record. Execute either brings an already tracked
 * window to the front or starts a new process. OnStart and OnExit, together with each process's
 * Exited event, keep a per-instance process table and several static counters shared by every
 * instance. The last exit clears the resolved runtime paths. IsInstalled checks for the executable
 * on disk, first through the path a running process reported, then through the install directory,
 * then through the stored path with its placeholders expanded.
 */
namespace Syromex.AppFramework.Services
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Drawing;
	using System.Runtime.InteropServices;
	using System.Text;
	using System.Threading;
	using System.Globalization;
	using System.IO;


	using Syromex.AppFramework.Common;
	using Syromex.AppFramework.Tasks;
	using Syromex.Forms;

	internal class ExecutableInfo : InstallableInfo, IExecutable
	{
		/// <summary>
		/// Resource ID of the group icon that GetLibraryIcon looks for first; DelphiMainIcon is the
		/// named fallback.
		/// </summary>
		private const int IDI_APPLICATION = 32512;
		private const string DelphiMainIcon = "MAINICON";
		private const int SW_SHOWNORMAL = 1;
		private const int WM_CLOSE = 0x0010;
		private const int WM_QUIT = 0x0012;

		protected string executablePath;
		protected string realExecutablePath;
	    protected string language;

		/// <summary>
		/// The static fields are shared by every instance; they are updated inside per-instance
		/// locks, except lockCount, which uses Interlocked.
		/// </summary>
		internal static int runningExeCount = 0;
		/// <summary>
		/// Counts only processes whose owner is not IsWAF, so TryQuit can tell when no ordinary app
		/// remains running.
		/// </summary>
		internal static int runingAppCount = 0;
		internal static int lockCount = 0;
		internal static int WAFProcessId = 0;
        internal static int AnyProcessId = 0;
		
		/// <summary>
		/// Maps process id to Process for this program only; every access goes through syncRoot.
		/// </summary>
		Dictionary<int, Process> runningProceses = new Dictionary<int, Process>();
		object syncRoot = new object();
		/// <summary>
		/// True from OnStart until an exit empties runningProceses.
		/// </summary>
		private bool started;
		/// <summary>
		/// Set for the duration of Kill() so exits it causes do not queue TryQuit.
		/// </summary>
		private bool killingBySelf;
		private static bool isQuiting = false;

		public ExecutableInfo(IProductionStoreable storable, string packageName, string name)
			: base(storable, packageName, name)
		{
		}

		public override void Load(IProductionStoreNode node)
		{
			base.Load(node);

			// executable path
			string strExecutablePath = Convert.ToString(node.GetValue("InstallName", string.Empty));
			if (!string.IsNullOrEmpty(strExecutablePath))
			{
				// A stored path replaces one that is already set only if that file exists; when
				// nothing is set yet, the stored value is taken as is.
				if (!string.IsNullOrEmpty(executablePath))
				{
					if (File.Exists(strExecutablePath))
					{
						executablePath = strExecutablePath;
					}
				}
				else
				{
					executablePath = strExecutablePath;
				}
			}
			
			string productLanguage = Convert.ToString(node.GetValue("Language", string.Empty));
			// A language already set, for example by OnStart, takes precedence over the stored
			// one.
			if (!string.IsNullOrEmpty(productLanguage) && string.IsNullOrEmpty(language))
			{
				language = productLanguage;
			}
		}

		public override void Save(IProductionStoreNode node)
		{
			base.Save(node);

			// executable path
			node.SetValue("InstallName", executablePath);
		}

		public override byte[] GetIcon(Size resolution)
        {
			byte[] data = null;
			if (!string.IsNullOrEmpty(executablePath) && File.Exists(executablePath))
			{
				data = GetLibraryIcon(executablePath);
			}
			return data;
		}

		private byte[] GetLibraryIcon(string path)
        {
			// The module is loaded only as a data and image-resource file with references
			// unresolved, so its resources can be read without running its code.
			IntPtr hModule = NativeMethods.LoadLibraryEx(path, IntPtr.Zero, (NativeMethods.LoadLibraryFlags)(NativeMethods.LoadLibraryFlags.DONT_RESOLVE_DLL_REFERENCES | NativeMethods.LoadLibraryFlags.LOAD_LIBRARY_AS_DATAFILE | NativeMethods.LoadLibraryFlags.LOAD_LIBRARY_AS_IMAGE_RESOURCE));
			if (hModule != IntPtr.Zero)
			{
				try
				{
					// A group icon at IDI_APPLICATION is tried first, then the DelphiMainIcon
					// name; null comes back when neither exists or the library fails to load.
					if (GroupIconResourceStream.Exists(hModule, IDI_APPLICATION, ResType.GroupIcon))
					{
						using (GroupIconResourceStream stream = new GroupIconResourceStream(hModule, IDI_APPLICATION, ResType.GroupIcon))
						{
							byte[] data = stream.ToArray();
							return data;
						}
					}
					else if (GroupIconResourceStream.Exists(hModule, DelphiMainIcon, ResType.GroupIcon))
					{
						using (GroupIconResourceStream stream = new GroupIconResourceStream(hModule, DelphiMainIcon, ResType.GroupIcon))
						{
							byte[] data = stream.ToArray();
							return data;
						}
					}
				}
				finally
				{
					// Runs after the stream has been read into the array, so the handle is
					// released on every path out of the try.
					NativeMethods.FreeLibrary(hModule);
				}
			}
			return null;
		}

		public virtual IAsyncTask Execute(IntPtr ownerWindow, ExecuteWait wait)
		{
			Loger.WriteLine("Production.Execute " + name, LogLevel.Trace);
			if (IsInstalled)
			{
			    try
			    {
			        lock (syncRoot)
			        {
			            // When a tracked process already has a main window, the first such window
			            // is restored and brought to the front, and a finished task is returned
			            // instead of starting a second copy; processes without a window are
			            // skipped.
			            if (runningProceses.Count > 0)
			            {
			                foreach (KeyValuePair<int, Process> kvPair in runningProceses)
			                {
			                    Process process = kvPair.Value;
			                    IntPtr handle = process.MainWindowHandle;
			                    if (handle != IntPtr.Zero)
			                    {
			                        // Lets the target process take the foreground so that the
			                        // SetForegroundWindow call that follows can succeed.
			                        NativeMethods.AllowSetForegroundWindow(process.Id);
			                        NativeMethods.ShowWindowAsync(handle, SW_SHOWNORMAL);
			                        NativeMethods.SetForegroundWindow(handle);

			                        IAsyncTask task = new DummyAsyncTask(true, null);
			                        return task;
			                    }
			                }
			            }
			        }
			    }
			    catch (Exception er)
			    {
			        // A failure while activating is only logged, and a new process is started
			        // below.
			        Loger.Write("Activate Production Error: ", er);
			    }
				
				Loger.WriteLine("Production.Execute executablePath:" + executablePath, LogLevel.Trace);
				ProcessStartInfo startInfo = new ProcessStartInfo(executablePath, ExecuteArguments);
				if(ownerWindow != IntPtr.Zero)
				{
					startInfo.ErrorDialog = true;
					startInfo.ErrorDialogParentHandle = ownerWindow;
				}
				startInfo.WindowStyle = ProcessWindowStyle.Normal;
				// Shell execution is disabled, so executablePath must name a file that can be
				// started directly, and the working directory is set to the install folder.
				startInfo.UseShellExecute = false;
				startInfo.WorkingDirectory = InstallPath;
				
				AsyncExecuteProcessTask task2 = new AsyncExecuteProcessTask(startInfo, wait);
				task2.Start(false, startInfo);
				return task2;
			}
			Loger.WriteLine("Production.Execute " + name + " this.IsInstalled == false", LogLevel.Trace);
			// Null, not a task, means the program is not installed, so callers must check for it.
			return null;
		}

		/// <summary>
		/// The arguments that Execute starts the program with.
		/// </summary>
		protected virtual string ExecuteArguments
		{
			get { return string.Empty; }
		}

		public override bool OnInstall(string publisher, string name, string versionName, int versionCode, string installPath, string executablePath)
		{
			// Stored before the base call because the base saves the record, and the saved record
			// must already carry the new path.
			this.executablePath = executablePath;
			return base.OnInstall(publisher, name, versionName, versionCode, installPath, executablePath);
		}

		public override bool OnRemove(string reason)
		{
			// Cleared before the base call for the same reason: the base call writes the record.
			executablePath = string.Empty;
			return base.OnRemove(reason);
		}

		/// <summary>
		/// Assigns the version even if it is lower than the current one, then saves it, unlike
		/// Update, which only raises the version and does not save.
		/// </summary>
		public virtual bool UpdateInstallVersion(string versionName, int versionCode)
		{
			bool bResult = false;
			version.Assign(versionName, versionCode);
			bResult = RequestSave();
			return bResult;
		}

		public bool Update(string publisher, string name, string versionName, int versionCode, string installPath, string executablePath)
		{
			// Refused while any process is running, so paths do not change under a live program;
			// empty arguments leave their field unchanged.
			if (!IsRunning)
			{
				if (!string.IsNullOrEmpty(publisher))
				{
					this.publisher = publisher;
				}

				if (!string.IsNullOrEmpty(name))
				{
					this.name = name;
				}

				if (version.CompareTo(versionName, versionCode) < 0)
				{
					version.Assign(versionName, versionCode);
				}

				if (!string.IsNullOrEmpty(installPath))
				{
					this.installPath = installPath;
				}

				if (!string.IsNullOrEmpty(executablePath))
				{
					this.executablePath = executablePath;
				}
				return true;
			}
			return false;
		}

		public virtual bool OnStart(int processId, string language)
		{
			Loger.WriteLine(string.Format("App {0}, Start", id), LogLevel.Trace);
		    // Setting Language passes the value to ProductionManager when it differs from the
		    // current one.
		    this.Language = language;
		    OnProcessStart(processId);
			started = true;
			return true;
		}

		private void OnProcessStart(int processId)
		{
			if (processId > 0)
			{
				Process process;
				lock (syncRoot)
				{
					// A process id already in the table is ignored, so repeated OnStart calls for
					// the same process count it only once.
					if (!runningProceses.ContainsKey(processId))
					{
						try
						{
							process = Process.GetProcessById(processId);
							// The first tracked process fixes the real executable path and, if
							// none is set yet, its directory; OnLastProcessExit clears both.
							if (string.IsNullOrEmpty(realExecutablePath))
							{
								realExecutablePath = process.MainModule.FileName;
							    if (string.IsNullOrEmpty(realRunningPath))
							    {
                                    realRunningPath = Path.GetDirectoryName(realExecutablePath);
							    }
							}
							runningProceses.Add(processId, process);
							runningExeCount++;
							// runningExeCount is static, so this fires only when the first process
							// of any program starts.
							if (runningExeCount == 1)
							{
								ProductionManager.Instance.OnFirstProductionStart();
							}
							if (!IsWAF)
							{
								runingAppCount++;
							}

							try
							{
								process.EnableRaisingEvents = true;
								process.Exited += new EventHandler(OnProcessExit);
							}
							catch (Exception er)
							{
								Loger.Write("Monitor Process Event Error: ", er);
							}

							// This instance's first process records the shared process ids;
							// OnFirstProcessStart runs only when the owner is not IsWAF.
							if (runningProceses.Count == 1)
							{
									
								if (IsWAF)
								{
									WAFProcessId = processId;
								}
                                AnyProcessId = processId;

								if (!IsWAF)
								{
									OnFirstProcessStart();
								}

							}
						}
						catch (Exception er)
						{
							// Any failure here, such as a process that has already exited or whose
							// main module cannot be read, is logged, and the process is not
							// tracked if it failed before being added.
							Loger.Write("OnStart Process Info Error: ", er);
						}
					}
				}
			}
		}

		private void OnProcessExit(object sender, EventArgs e)
		{
			// Raised on a thread other than the caller's; exceptions are swallowed so the event
			// source is not disturbed.
			Process process = (Process)sender;
			try
			{
				OnProcessExit(process.Id, process, false);
			}
			catch (Exception)
			{
			}
		}

		protected virtual void OnExit(EventArgs e)
		{
		}

		protected virtual void OnLastExit(EventArgs e)
		{
		}

		/// <summary>
		/// Can be reached twice for one process, through the Exited event and through OnExit; the
		/// ContainsKey check means counters fall only once, and only the call that removes the
		/// entry returns true.
		/// </summary>
		protected bool OnProcessExit(int processId, Process process, bool bNormalExit)
		{
			Loger.WriteLine("OnProcessExit1", LogLevel.All);
			bool ret = false;

			if (process != null)
			{
				try
				{
					// Frees the Process object's resources only; the table entry is removed below.
					process.Close();
				}
				catch (Exception ex)
				{
					Loger.Write(ex);
				}

				bool bLastProcessExit = false;
				lock (syncRoot)
				{
					if (runningProceses.ContainsKey(processId))
					{
						runningExeCount--;
                        if (!IsWAF)
                        {
                            runingAppCount--;
                        }
						runningProceses.Remove(processId);
                        started = runningProceses.Count > 0;
						ret = true;
						// Set whenever this call removed an entry; together with started being
						// false it means the last process of this program has exited.
						bLastProcessExit = true;

						if (WAFProcessId == processId)
						{
							WAFProcessId = 0;
						}
                        if (AnyProcessId == processId)
                        {
                            AnyProcessId = 0;
                        }
					}
				}

				if (!started)
				{
					if (bLastProcessExit && !IsWAF)
					{
						OnLastProcessExit(bNormalExit);
					}
				}
			}

			// TryQuit is queued on the thread pool so the exit handler does not wait on it.
			if (!killingBySelf)
			{
				WaitCallback tryQuit = new WaitCallback(TryQuit);
				tryQuit.BeginInvoke(null, null, null);
			}

			// Runs for every call, including ones for untracked or null processes.
			OnExit(EventArgs.Empty);
			return ret;
		}

		static void TryQuit(object state)
		{
			// Acts only when no non-IsWAF app is running and no lock is held; isQuiting stops
			// reentry while the log line is written.
			if(ExecutableInfo.runingAppCount == 0 && ExecutableInfo.lockCount <= 0 && !isQuiting)
			{
				isQuiting = true;
				Loger.WriteLine("All process has been exited, Exit App service", LogLevel.Trace);
				isQuiting = false;
			}
		}

		internal static void LockServer(bool locked)
		{
			if (locked)
			{
				Interlocked.Add(ref ExecutableInfo.lockCount, 1);
			}
			else
			{
				// TryQuit runs only when the count drops to exactly zero, so an unbalanced unlock
				// that takes it below zero does not trigger it.
				int num = Interlocked.Decrement(ref ExecutableInfo.lockCount);
				if (num == 0)
				{
					TryQuit(null);
				}
			}
		}

        protected virtual void OnFirstProcessStart()
        {
        }
        
        protected virtual void OnLastProcessExit(bool bNormalExit)
        {
            // Clears the resolved paths so the next first start resolves them again from its own
            // process.
            realRunningPath = string.Empty;
            realExecutablePath = string.Empty;

			OnLastExit(EventArgs.Empty);
		}

		public bool OnExit(int processId)
		{
			Loger.WriteLine(string.Format("App {0}, Exit", id), LogLevel.Trace);
			if (processId > 0)
			{
				try
				{
					// A process that has already gone makes GetProcessById throw
					// ArgumentException; it is ignored, and true is still returned.
					Process process = Process.GetProcessById(processId);
					OnProcessExit(processId, process, true);
				}
				catch (ArgumentException)
				{
					//Ignore Exception
				}
			}
			
			return true;
		}

		private bool TerminateByMessage(Process process)
		{
			try
			{
				// CloseMainWindow returns false when there is no main window or the message could
				// not be posted; in that case WM_CLOSE and WM_QUIT are sent to the handle
				// directly.
				if (!process.CloseMainWindow())
				{
					IntPtr hWnd = process.MainWindowHandle;
					if (hWnd != IntPtr.Zero)
					{
						NativeMethods.SendMessage(new HandleRef(null, hWnd), WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
						NativeMethods.SendMessage(new HandleRef(null, hWnd), WM_QUIT, IntPtr.Zero, IntPtr.Zero);
						Thread.Sleep(100);
						// False is returned only when there is no window or an exception occurs,
						// and Kill then ends the process forcibly.
						return true;
					}
				}
				else
				{
					// CloseMainWindow has posted the close message itself.
					return true;
				}
			}
			catch(Exception er)
			{
				Loger.Write("TerminateByMessage Error: ", er);
			}
			
			return false;
		}
		
		public virtual bool Kill()
		{
			bool bRet = true;

			killingBySelf = true;
			try
			{
				Process[] processes = null;
				lock (syncRoot)
				{
					if (runningProceses.Count > 0)
					{
						// The table is copied under the lock so that exit handlers which remove
						// entries can run while the loop below waits.
						processes = CollectionHelper.ToArray<int, Process>(runningProceses.Values);
					}
				}

				if (processes != null)
				{
					foreach (Process process in processes)
					{
						// A false result from any process makes the overall result false, but
						// every process is still tried.
						bRet &= Kill(process);
					}
				}
			}
			finally
			{
				killingBySelf = false;
			}

			return bRet;
		}

		private bool Kill(Process process)
		{
			try
			{
				if (!TerminateByMessage(process))
				{
					process.Kill();
				}

				// Waits up to 20000 ms, that is 20 seconds, for the process to exit; a timeout
				// returns false.
				return process.WaitForExit(20000);
			}
			catch (Exception er)
			{
				Loger.Write("Process Id Invalid: ", er);
			}

			// Exceptions, such as a process that has already exited, count as success.
			return true;
		}

		public string RealExecutablePath
		{
			get
			{
				return realExecutablePath;
			}
		}

		public string ExecutablePath
		{
			get
			{
				return executablePath;
			}
			internal set
			{
				executablePath = value;
			}
		}

		/// <summary>
		/// Replaces case-sensitive tokens in a path template, for example
		/// "{appdata}\X\{versioncode}.exe" with code 15 gives "&lt;ApplicationData&gt;\X\15.exe".
		/// {shortversion} and {threeversion} both give three version fields and {twoversion} gives
		/// two. {fonts} is the Fonts folder under WINDIR.
		/// </summary>
		public static string BuildRealPath(string inputPath, string versionName, int versionCode)
		{
			StringBuilder builder = new StringBuilder(inputPath);
			if (!string.IsNullOrEmpty(versionName))
			{
				builder.Replace(@"{version}", versionName);
				// new Version requires a numeric dotted string, so a versionName such as "beta"
				// throws here.
				Version version4 = VersionHelper.GetFourFieldVersion(new Version(versionName));
				builder.Replace(@"{shortversion}", version4.ToString(3));
				builder.Replace(@"{threeversion}", version4.ToString(3));
				builder.Replace(@"{twoversion}", version4.ToString(2));
			}
			builder.Replace(@"{versioncode}", versionCode.ToString(CultureInfo.InvariantCulture));
			string strWindowsPath = Environment.GetEnvironmentVariable("WINDIR");
			builder.Replace(@"{fonts}", Path.Combine(strWindowsPath, @"Fonts"));
			builder.Replace(@"{windows}", strWindowsPath);
			builder.Replace(@"{appdata}", Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
			builder.Replace(@"{programdata}", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
    		return builder.ToString();
		}

		public override bool IsInstalledVersion(string versionName, int versionCode)
		{
			// Empty arguments fall back to the stored version, so callers may pass "" and 0.
			if (string.IsNullOrEmpty(versionName))
			{
				versionName = VersionName;
			}

			if (versionCode == 0)
			{
				versionCode = VersionCode;
			}
		    
            bool bRet = false;
		    string realRunningPath = RealRunningPath;
		    string realExecutablePath = RealExecutablePath;
            string executableName = string.Empty;
            if (!string.IsNullOrEmpty(ExecutablePath))
            {
                executableName = Path.GetFileName(ExecutablePath);
            }
			
		    // Checks from most to least specific: the path reported by a running process, then the
		    // running directory combined with the stored file name, then the stored template
		    // expanded for the version, and finally the base check. The version is not compared
		    // against the install.
		    if (!string.IsNullOrEmpty(realExecutablePath))
		    {
                bRet = File.Exists(realExecutablePath);
		    }
            else if (!string.IsNullOrEmpty(realRunningPath) && !string.IsNullOrEmpty(executableName))
            {
                string strRealPath = Path.Combine(realRunningPath, executableName);
                bRet = File.Exists(strRealPath);
            }
		    else if (!string.IsNullOrEmpty(ExecutablePath))
		    {
                string strRealPath = ExecutableInfo.BuildRealPath(ExecutablePath, versionName, versionCode);
                bRet = File.Exists(strRealPath);
		    }
            else
            {
                bRet = base.IsInstalled;
            }
			return bRet;
		}

		public override bool IsInstalled
		{
			get
			{
			    bool bRet;
                // The IsWAFModule ids skip the file check and use the base rule, which treats them
                // as installed.
                if (!IsWAFModule)
				{
                    bRet = IsInstalledVersion(VersionName, VersionCode);
                }
                else
                {
					bRet = base.IsInstalled;
                }

                return bRet;
			}
		}

        public string Language
        {
            get
            {
                return language;    
            }
            set
            {
                // Acts only on a real change; the first language set also becomes the manager's
                // current language if it has none.
                if (value != language)
                {
                    language = value;
                    if (string.IsNullOrEmpty(ProductionManager.CurrentLanguageInternal))
                    {
                        ProductionManager.CurrentLanguageInternal = language;
                    }
                    ProductionManager.SetProductLanguage(Id, value);
                }
            }
        }

		public bool IsRunning
		{
			get
			{
				// Reads the table without taking syncRoot.
				return runningProceses.Count > 0;
			}
		}
	}
}
