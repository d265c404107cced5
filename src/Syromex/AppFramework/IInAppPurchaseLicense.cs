/*
 * License held for an in-app purchase, with its type, expiry, remaining days, usage counts,
 * renewal flag and used devices. Check tests one device id and Update refreshes the license
 * asynchronously.
 */
using System;
using Syromex.AppFramework.Tasks;
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework
{
	public interface IInAppPurchaseLicense
	{
		INamespaceIdInfo IAPInfo { get; }
        string ProductionId { get; }
		LicenseType LicenseType { get; }
		DateTime ExpireDate { get; }
		int RemainingDays { get; }
		int UsableNumber { get; }
		int UsedNumber { get; }
		int RemainingNumber { get; }
        bool AutoRenew { get; }
		string[] UsedDevices { get; }

		/// <summary>
		/// Returns an AuthorizationStatus for the given device rather than a plain bool.
		/// </summary>
		AuthorizationStatus Check(string deviceId);
		IAsyncTask Update(string deviceId, object userState);
        string LicenseTypeName { get; set; }
        bool AuthDisplay { get; }
        bool IsBundle { get; }
	}
}
