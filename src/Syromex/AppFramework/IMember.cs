/*
 * Logged-on member: adds licenses, logout, password change, and avatar upload and download to the
 * member info, sync load and save, and change events.
 */
using System;
using ComTypes = System.Runtime.InteropServices.ComTypes;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework
{
	public interface IMember : IMemberInfo, ISyncService, ISyncSaveService, IMemberEvents
	{
		IInAppPurchaseLicenseCollection Licenses { get; }

		IAsyncTask Logout(object userState);
		/// <summary>
		/// Takes avatar data as a COM IStream together with a file name, as SetAvatarInfo does.
		/// </summary>
		IAsyncTask SetAvatar(ComTypes.IStream stream, string fileName, object userState);
		IAsyncTask ResetPassword(string oldPassword, string newPassword, object userState);
		IAsyncTask SetAvatarInfo(ComTypes.IStream stream, string fileName, object userState);
		IDownloadFileTask GetAvatar(object userState);
	}

    /// <summary>
    /// StatusChanged uses the async-task completion handler, while InfoChanged and LicenseChanged
    /// use plain EventHandler.
    /// </summary>
    public interface IMemberEvents
    {
        event AsyncTaskCompletedEventHandler StatusChanged;
        event EventHandler InfoChanged;
        event EventHandler LicenseChanged;
    }
}
