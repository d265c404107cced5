/*
 * Builds an in-app purchase bundle from a JSON node. The bundle's id, name, description and icon
 * come from the "bundle_*" keys. Each object in the "license" array becomes an
 * InAppPurchaseBundleOption that keeps a reference back to this bundle. Once all options are
 * added, they are sorted by Order, so Items lists them in ascending order.
 */
using System;
using Syromex.AppFramework.Common;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace Syromex.AppFramework.Services
{
	internal class InAppPurchaseBundle : NamespaceIdInfo, IInAppPurchaseBundle
    {
        private InAppPurchaseBundleOptionCollection licenses;

        public InAppPurchaseBundle(JObject node)
        {
            // The collection is created before Load runs, because Load adds every parsed option
            // into it.
            licenses = new InAppPurchaseBundleOptionCollection();
            Load(node);
        }

        public void Load(JObject node)
        {
            id = node.Value<string>("bundle_id");
            name = node.Value<string>("bundle_name");
            description = StringUtils.SplitLines(node.Value<string>("bundle_description"));
            pictureUrl = node.Value<string>("bundle_icon");
            foreach (JObject it in node["license"])
            {
                InAppPurchaseBundleOption ball = new InAppPurchaseBundleOption(this, it);
                licenses.Add(ball);
            }
            licenses.Sort(OrderComparson);
        }

        /// <summary>
        /// Orders options by ascending Order and puts a null entry before any non-null one; for
        /// example, orders 3, 1, 2 sort to 1, 2, 3.
        /// </summary>
        private int OrderComparson(IInAppPurchaseBundleOption a, IInAppPurchaseBundleOption b)
        {
            if ((a != null) && (b != null))
            {
                return a.Order.CompareTo(b.Order);
            }
            else if (a != null)
            {
                return 1;
            }
            else if (b != null)
            {
                return -1;
            }
            return 0;
        }
        #region IInAppPurchaseBundle Member

        public IInAppPurchaseBundleOptionCollection Items
        {
            get { return licenses; }
        }

        #endregion
    }
}
