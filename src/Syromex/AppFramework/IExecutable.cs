/*
 * Contract for something launched as a process and tracked while it runs: Execute starts it
 * against an owner window, OnStart and OnExit take process ids, IsRunning reports state, and Kill
 * ends it.
 */
using System;
using Syromex.AppFramework.Tasks;
using System.Runtime.InteropServices;

namespace Syromex.AppFramework
{
	public interface IExecutable
	{
		string ExecutablePath { get; }
		string Language { get; set;  }
		/// <summary>
		/// The window handle is marshalled as SysInt so it keeps native pointer width when crossing
		/// COM.
		/// </summary>
		IAsyncTask Execute([MarshalAs(UnmanagedType.SysInt)] IntPtr ownerWindow, ExecuteWait wait);

		bool IsRunning { get; }

		bool OnStart(int processId, string language);
		bool OnExit(int processId);
		
        bool Update(string publisher, string name, string versionName, int versionCode, 
			string installPath, string executablePath);
        bool Kill();

        bool UpdateInstallVersion(string versionName, int versionCode);
    }
}
