/*
 * A single license-use record that can be built from values or from a JSON object, and written
 * back to one. The device id is kept only for Devices licenses, and Save leaves device_sign out
 * when it is empty. used_time is written with DateTimeUtils.ToEpoch and read back through
 * DateTimeFromString, which gives DateTime.MinValue when the value cannot be parsed. Load reads
 * only the app, function, time and device keys, so memberId and licenseType stay at their defaults
 * on a record rebuilt from JSON.
 */
using System;
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Common;

namespace Syromex.AppFramework.Services
{
    internal class LicenseUseRecord
    {
        private string memberId;
        private string appid;
        private string iapid;
        private DateTime usedTime;
        private string usedDeviceId;
        private LicenseType licenseType;

        public LicenseUseRecord(string memberId, string appid, string iapid, LicenseType licenseType, DateTime usedTime, string usedDeviceId)
        {
            this.memberId = memberId;
            this.appid = appid;
            this.iapid = iapid;
            this.licenseType = licenseType;
            this.usedTime = usedTime;
            // For other license types usedDeviceId stays null, so no device_sign is written.
            if (licenseType == LicenseType.Devices)
            {
                this.usedDeviceId = usedDeviceId;
            }
        }

        public LicenseUseRecord(JObject node)
        {
            Load(node);
        }

        public void Load(JObject node)
        {
            this.appid = node.Value<string>("app_id");
            this.iapid = node.Value<string>("function_id");
            this.usedTime = DateTimeUtils.DateTimeFromString(node.Value<string>("used_time"), DateTime.MinValue);
            this.usedDeviceId = node.Value<string>("device_sign");
        }

        public void Save(JObject node)
        {
            node["app_id"] = this.appid;
            node["function_id"] = this.iapid;
            node["used_time"] = DateTimeUtils.ToEpoch(this.usedTime);
            if (!string.IsNullOrEmpty(this.usedDeviceId))
            {
                node["device_sign"] = this.usedDeviceId;
            }
        }

        public string AppId
        {
            get
            {
                return this.appid;
            }
        }

        public string IAPId
        {
            get
            {
                return this.iapid;
            }
        }

        public LicenseType LicenseType
        {
            get
            {
                return this.licenseType;
            }
        }

        public string UsedDeviceId
        {
            get
            {
                return this.usedDeviceId;
            }
        }
    }
}
