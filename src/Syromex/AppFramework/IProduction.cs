/*
 * Central description of an installed product, combining install state, process control,
 * downloading, events and ready-update handling through its base interfaces. It adds purchases,
 * licenses, packages, links, advertisings, recommendations, icons and auto-launch entries, and
 * Load fills it from a JSON object. Update handling is split between CheckUpdate, SaveReadyUpdate,
 * the IProductionReadyUpdate members, and three package-level checks that take an IUpdatePackage
 * and, for two of them, an install path.
 */
using System;
using Syromex.AppFramework.Tasks;
using System.Drawing;
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework
{
    using Tasks;

    public interface IProduction : IInstallable, IExecutable, IDownloadable, 
        IProductionEvents, IProductionReadyUpdate
    {
        int PID { get; }
        IIntIdInfo CategoryInfo { get; }
        byte[] GetIcon(Size resolution);

		IAsyncTask CheckUpdate(CheckUpdateRange range, object userState);

        IInAppPurchaseCollection InAppPurchases { get; }
        IInAppPurchaseLicenseCollection Licenses { get; }

        IProductionPackageCollection Packages { get; }

		/// <summary>
		/// GetLink is overloaded: this one takes a ProductionLinkType value, the other a free link
		/// name string.
		/// </summary>
		string GetLink(ProductionLinkType linkType);
  
        string LogPaths { get; set; }

        string[] AutoLaunches { get; set; }
        void AutoLaunch();

        IProductionAdvertisingCollection Advertisings { get; }
        string LogoUrl { get; set; }

        bool OnFeatureShowing(IntPtr hwnd,string functionId);
        IProductRecommendCollection Recommends { get; }
        string[] MutexProductions { get; }

        /// <summary>
        /// Buys several purchases in one call with one currency unit and pay way, taking a numbers
        /// array alongside the item array.
        /// </summary>
        IAsyncTask Buy(IInAppPurchase[] purchaseItems, string currencyUnit,
            PayWay way, int[] numbers, object userState);
        IOrderInfoAsyncTask GetOrder(string email, object userState);
        string GetLink(string linkName);

        string LogonMemberId { get; set; }
        void Load(JObject node);

        bool IsWAF { get; }

        string RealRunningPath { get; }

        bool CanInstallUpdatePackage(IUpdatePackage package, string installPath);
        void OnUpdateInstalled(IUpdatePackage package, string installPath);

        bool IsPackageInstalled(IUpdatePackage package);

        void SaveReadyUpdate(IUpdateResponse updateResponse);
    }
}
