/*
 * One price option of a purchase, identified by an int id, with its license terms, per-currency
 * normal and discounted prices, selectable quantities and sort order.
 */
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework
{
	public interface IInAppPurchaseOption : IIntIdInfo
	{
		LicenseType LicenseType { get; }
        LicenseUnit LicenseUnit { get; }
        int CouponId { get; }

		string DefaultCurrencyUnit { get; set; }
		ICurrencyInfoCollection Prices { get; }
		ICurrencyInfoCollection DiscountPrices { get; }

        string[] OptionNumbers { get; }
        int BaseNumber { get; }

        int Order { get; }
	}
}
