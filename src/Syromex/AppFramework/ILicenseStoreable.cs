/*
 * Internal load, save and delete hooks for a concrete InAppPurchaseLicense, each reporting success
 * as a bool.
 */
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework
{
	internal interface ILicenseStoreable
	{
		bool RequestLoad(InAppPurchaseLicense item);
		bool RequestSave(InAppPurchaseLicense item);
		bool RequestDelete(InAppPurchaseLicense item);
	}
}
