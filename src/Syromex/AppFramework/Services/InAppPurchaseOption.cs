/*
 * Parses one purchasable option from a JSON node. It reads the id, order and coupon fields, a
 * license kind and unit from "type" and "sub_type", the selectable quantities, and two price
 * tables that map currency to amount, one for basic prices and one for coupon prices. All parsing
 * happens in the constructor. After that, only DefaultCurrencyUnit can change. If the node gives
 * no default currency, the currency of the first basic price is used.
 */
using System;
using Syromex.AppFramework.Common;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Syromex.AppFramework.Services
{
    internal class InAppPurchaseOption : IInAppPurchaseOption
    {
        private int id;
        private int couponId;
        private String name;
        private String description;
        private String defaultCurrencyUnit;
        private LicenseType licenseType;
        private LicenseUnit licenseUnit;
        private CurrencyInfoCollection prices;
        private CurrencyInfoCollection discountPrices;
        private int order;
        private int baseNumber;
        private String[] optionNumbers;

        public InAppPurchaseOption(JObject node)
        {
            // Both price tables must exist before Load, which adds entries into them.
            prices = new CurrencyInfoCollection();
            discountPrices = new CurrencyInfoCollection();
            Load(node);
        }

        void Load(JObject node)
        {
            id = node.Value<int>("id");
            name = node.Value<string>("name");
            description = StringUtils.SplitLines(node.Value<string>("desc"));
            order = node.Value<int>("order");
            couponId = node.Value<int>("coupon_id");
            // The type is lowercased, so matching ignores case. A type outside the listed cases
            // leaves licenseType and licenseUnit at their default enum values.
            String strLicenseType = node.Value<string>("type").ToLower();
            switch (strLicenseType)
            {
                case "usetimes":
                    licenseType = LicenseType.Number;
                    licenseUnit = LicenseUnit.Number;
                    break;
                case "pcnumbers":
                    licenseType = LicenseType.Computer;
                    licenseUnit = LicenseUnit.Computer;
                    break;
                case "usedevices":
                    licenseType = LicenseType.Devices;
                    licenseUnit = LicenseUnit.Devices;
                    break;
                // "useperiod_usedevices" maps to the same Devices type and unit as "usedevices";
                // no period unit is recorded for it.
                case "useperiod_usedevices":
                    licenseType = LicenseType.Devices;
                    licenseUnit = LicenseUnit.Devices;
                    break;
                case "useperiod":
                    licenseType = LicenseType.Period;
                    // sub_type is read only for "useperiod". "3 month" and "1 quarter" both give
                    // Quarter, and any other text leaves licenseUnit at its default value.
                    String strLicenseSubType = node.Value<string>("sub_type").ToLower();
                    switch (strLicenseSubType)
                    {
                        case "1 day": licenseUnit = LicenseUnit.Day; break;
                        case "1 week": licenseUnit = LicenseUnit.Week; break;
                        case "1 month": licenseUnit = LicenseUnit.Month; break;
                        case "3 month":
                        case "1 quarter": licenseUnit = LicenseUnit.Quarter; break;
                        case "1 year": licenseUnit = LicenseUnit.Year; break;
                    }
                    break;
            }
            defaultCurrencyUnit = node.Value<string>("default_currency");
            baseNumber = node.Value<int>("base_num");
            // The "nums" entries are kept as strings, not converted to numbers.
            optionNumbers = node["nums"].ToObject<String[]>();

            // The "as" cast gives null when a key is missing or is not an object, so that price
            // table simply stays empty.
            JObject nodePrices = node["basic_price"] as JObject;
            JObject nodeDiscountPrices = node["coupon_price"] as JObject;

            if (nodePrices != null)
            {
                foreach (JProperty property in nodePrices.Properties())
                {
                    // Each property name becomes a currency unit and its value is converted to
                    // decimal; for example, {"USD": 9.99} adds a USD price of 9.99.
                    prices.Add(property.Name, Convert.ToDecimal(property.Value));
                }
            }
            if (nodeDiscountPrices != null)
            {
                foreach (JProperty property in nodeDiscountPrices.Properties())
                {
                    discountPrices.Add(property.Name, Convert.ToDecimal(property.Value));
                }
            }

            // If basic_price is also empty, the default currency stays null or empty.
            if (String.IsNullOrEmpty(defaultCurrencyUnit))
            {
                if (prices.Count > 0)
                {
                    defaultCurrencyUnit = prices[0].Unit;
                }
            }
        }

        #region IInAppPurchaseOption Member

        public int Id
        {
            get { return id; }
        }

        public String Name
        {
            get { return name; }
        }

        public String Description
        {
            get { return description; }
        }

        public String PictureUrl
        {
            // Options have no picture of their own, so this is always the empty string.
            get { return String.Empty; }
        }

        public LicenseType LicenseType
        {
            get { return licenseType; }
        }

        public LicenseUnit LicenseUnit
        {
            get { return licenseUnit; }
        }

        public String DefaultCurrencyUnit
        {
            get { return defaultCurrencyUnit; }
            // This is the only member that can change after construction.
            set { defaultCurrencyUnit = value; }
        }

        public ICurrencyInfoCollection Prices
        {
            get { return prices; }
        }

        public ICurrencyInfoCollection DiscountPrices
        {
            get { return discountPrices; }
        }

        public String[] OptionNumbers
        {
            get { return optionNumbers; }
        }

        public int BaseNumber
        {
            get { return baseNumber; }
        }

        public int CouponId
        {
            get { return couponId; }
        }

        public int Order
        {
            get { return order; }
        }
        #endregion
    }
}
