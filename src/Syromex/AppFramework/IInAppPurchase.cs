/*
 * Describes a purchasable in-app item of a production, with its price options, bundles,
 * mutual-exclusion lists and display settings. Two Buy overloads start an asynchronous purchase,
 * one for a single option and one for several bundle options.
 */
using Syromex.AppFramework.Tasks;
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework
{
	public interface IInAppPurchase : INamespaceIdInfo, IInAppPurchaseAddInfo
    {
        IProduction OwnerProduction { get; }
		IInAppPurchaseOptionCollection Options { get; }
        IInAppPurchaseBundleCollection Bundles { get; }
		string[] MutexInAppPurchase { get; }

		bool IsFree { get; }
		bool IsBuiltin { get; }
        int IsAppSon { get; }

        IAsyncTask Buy(IInAppPurchaseOption option, string currencyUnit, int number, PayWay way, object userState);
        /// <summary>
        /// The bundle overload takes arrays of options and numbers where the single-option overload
        /// takes one option and one number.
        /// </summary>
        IAsyncTask Buy(IInAppPurchaseBundleOption[] options, string currencyUnit, int[] numbers, PayWay way, object userState);
        string[] MutexProductions { get; }

        int SelectedOptionId { get; set; }

        bool TrialDisplay { get; }
        bool AuthDisplay { get; }
        bool IsBundle { get; }
        string AgentOrderUrl { get; }
        string StopRenewUrl { get; }
        bool IsShowStopRenew { get; }
    }

    /// <summary>
    /// Extra display data mixed into IInAppPurchase through its base list; only PriceType is
    /// writable.
    /// </summary>
    public interface IInAppPurchaseAddInfo
    {
        string LearnMoreUrl { get; }
        int NumberOfBuy { get; }
        string TrialHint { get; }
        string PriceType { get; set; }
        string TrialCompareUrl { get; }
        string PayRedirectUrl { get; }
    }
}
