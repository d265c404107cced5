/*
 * Extends a purchase option with the function it unlocks. The base constructor parses the shared
 * option fields from the same JSON node. The "function_*" keys then fill a separate
 * NamespaceIdInfo, which is exposed as IAPInfo. The owning bundle is kept so that each option can
 * reach the bundle it was loaded from.
 */
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
    internal class InAppPurchaseBundleOption : InAppPurchaseOption, IInAppPurchaseBundleOption
    {
        private NamespaceIdInfo iapinfo;
        private InAppPurchaseBundle bundle;

        public InAppPurchaseBundleOption(InAppPurchaseBundle bundle, JObject node)
            : base(node)
        {
            iapinfo = new NamespaceIdInfo();
            this.bundle = bundle;
            iapinfo.Id = node.Value<string>("function_id");
            iapinfo.Name = node.Value<string>("function_name");
            iapinfo.Description = StringUtils.SplitLines(node.Value<string>("function_desc"));
            iapinfo.PictureUrl = node.Value<string>("function_icon");
        }
        #region IInAppPurchaseBundleOption 成员

        public INamespaceIdInfo IAPInfo
        {
            get { return iapinfo; }
        }

        public IInAppPurchaseBundle Bundle
        {
            get { return bundle; }
        }

        #endregion
    }
}
