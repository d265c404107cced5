/*
 * Each test gets a production with a fresh GUID-based id from ProductionManager; Dispose removes
 * it together with its licence file. The first test loads licences from the server for the product
 * and for a newly registered member. It then saves one licence encrypted and reads it back through
 * a new collection. The second test builds InAppPurchaseLicense objects from JSON and checks their
 * status rules, the queue of counted uses, and how cached licences fare against the local clock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Configuration;
using Syromex.AppFramework.Services;
using Syromex.AppFramework.Tasks;
using Xunit;

namespace Syromex.AppFramework.Tests
{
    /// <summary>
    /// Licences of a product and of a member, loaded from the web-service stand-in (which grants
    /// none) and from the encrypted cache, and the rules of InAppPurchaseLicense.
    /// </summary>
    public class LicenceTests : IDisposable
    {
        /// <summary>
        /// The GUID in the id keeps each test's production and licence file apart.
        /// </summary>
        private readonly string id = "com.syromex.lic." + Guid.NewGuid().ToString("N");
        private readonly Production production;

        public LicenceTests()
        {
            Assert.NotNull(TestServer.Address);
            production = ProductionManager.Instance.Productions.GetProduction(0, id);
        }

        public void Dispose()
        {
            production.Licenses.DeleteFile();
            ProductionManager.Instance.Productions.Remove(production);
        }

        private InAppPurchaseLicense License(string json)
        {
            // The licence is bound to the test's production and its collection, with no member.
            // Load must accept the JSON, or the test fails here.
            InAppPurchaseLicense license = new InAppPurchaseLicense(production, production.Licenses, null);
            Assert.True(license.Load(JObject.Parse(json)));
            return license;
        }

        private static long Epoch(double days)
        {
            // An offset in days from now, turned into the epoch form the licence JSON uses.
            return DateTime.Now.AddDays(days).ToEpoch();
        }

        [Fact]
        public void LicencesOfAProductAndAMemberLoadNoneAndTheCacheReadsBack()
        {
            // The licence server refuses: nothing is licensed.
            IAsyncTask load = production.Licenses.Load(SyncLoadKind.Refresh, null);
            Assert.True(load.WaitDone(30000));
            // 4001 is the error code the refused load is expected to carry.
            Assert.Equal(4001, load.ErrorCode);
            Assert.Empty(production.Licenses);
            Assert.Null(production.Licenses.Find(id + ".pro"));

            Member member = MemberServices.CurrentMember;
            // The random name avoids clashing with earlier registrations.
            string name = "lic" + Guid.NewGuid().ToString("N").Substring(0, 8);
            IAsyncTask register = new MemberServices().Register(name, "pw", name, name + "@example.com", null);
            Assert.True(register.WaitDone(30000));
            Assert.True(register.IsSuccessCompleted, register.ErrorText);
            try
            {
                load = member.Licenses.Load(SyncLoadKind.Refresh, null);
                Assert.True(load.WaitDone(30000));
                Assert.Equal(SyncLoadState.Error, member.Licenses.SyncState);
                Assert.Empty(member.Licenses);
            }
            finally
            {
                // Logging out in finally keeps later code from running with this member signed in.
                Assert.True(member.Logout(null).WaitDone(30000));
            }

            // A licence the product holds is saved encrypted and read back as it was.
            InAppPurchaseLicense license = License("{ 'app_id': '" + id + "', 'function_id': '" + id + ".pro', 'license_type': 'times_lifetime', 'usable_times': 5, 'used_times': 2, 'status': 'ok' }");
            production.Licenses.Add(license);
            Assert.True(production.Licenses.RequestSave(license));
            // The stored file shows no field names in clear text.
            Assert.DoesNotContain("function_id", File.ReadAllText(Config.GetLicenseStorePath(id)));
            List<InAppPurchaseLicense> cached = new List<InAppPurchaseLicense>();
            new InAppPurchaseLicenseCollection(production).LoadLocal(cached);
            Assert.Equal(id + ".pro", cached[0].IAPInfo.Id);
            // 5 usable minus 2 used leaves 3.
            Assert.Equal(3, cached[0].RemainingNumber);
            Assert.Equal(AuthorizationStatus.OK, cached[0].Check(null));
        }

        [Fact]
        public void LicenceRulesExpiryDevicesUsesAndClock()
        {
            // An expire_date one day in the past gives Expired.
            Assert.Equal(AuthorizationStatus.Expired, License("{ 'function_id': 'a', 'license_type': 'expire', 'expire_date': '" + Epoch(-1) + "', 'expire_date_local': '" + Epoch(-1) + "', 'status': 'ok' }").Check(null));

            InAppPurchaseLicense devices = License("{ 'function_id': 'b', 'license_type': 'devices_lifetime', 'usable_devices': 2, 'used_devices': 2, 'used_devices_list': [ 'd1', 'd2' ], 'status': 'ok' }");
            // Both of the 2 devices are used, so a device not in the list is refused while a
            // listed one passes.
            Assert.Equal(AuthorizationStatus.ExceedDevices, devices.Check("d3"));
            Assert.Equal(AuthorizationStatus.OK, devices.Check("d1"));

            // All 3 uses are spent.
            Assert.Equal(AuthorizationStatus.ExceedTimes, License("{ 'function_id': 'c', 'license_type': 'times_lifetime', 'usable_times': 3, 'used_times': 3, 'status': 'ok' }").Check(null));

            // A counted use is queued, saved, and sent through AuthSetTask, which the stand-in
            // refuses: the record stays queued. A member's licence (no product) records its app.
            InAppPurchaseLicenseUseManager uses = ProductionManager.Instance.LicenseManager;
            InAppPurchaseLicense times = License("{ 'app_id': '" + id + "', 'function_id': '" + id + ".t', 'license_type': 'times_lifetime', 'usable_times': 3, 'used_times': 1, 'status': 'ok' }");
            InAppPurchaseLicense memberTimes = new InAppPurchaseLicense(null, null, MemberServices.CurrentMember);
            memberTimes.Load(JObject.Parse("{ 'app_id': '" + id + "', 'function_id': '" + id + ".m', 'license_type': 'times_lifetime', 'usable_times': 1, 'status': 'ok' }"));
            try
            {
                // Usable is 1 and used_times is absent. After Update the status is ExceedTimes,
                // and the use is queued with the licence's app id.
                Assert.True(memberTimes.Update(null, null).WaitDone(30000));
                Assert.Equal(AuthorizationStatus.ExceedTimes, memberTimes.AuthStatus);
                Assert.Contains(uses.PendingRecords.ToArray(), r => r.IAPId == id + ".m" && r.AppId == id);
                IAsyncTask commit = times.Update(null, null);
                // UsedNumber goes from 1 to 2 as soon as Update is called, before the commit task
                // ends.
                Assert.Equal(2, times.UsedNumber);
                Assert.True(commit.WaitDone(30000));
                Assert.False(commit.IsSuccessCompleted);
                Assert.Equal(4001, commit.ErrorCode);
                Assert.Contains(uses.PendingRecords.ToArray(), r => r.IAPId == id + ".t" && r.AppId == id);
                // The queued record is also written to the use-log file.
                JArray saved = (JArray)JsonFileUtils.Load(Config.LicenseUseLogsPath, Encoding.UTF8);
                Assert.Contains(saved, r => r.Value<string>("function_id") == id + ".t");
            }
            finally
            {
                // The queue is cleared under its SyncRoot and saved, so the refused records stay
                // neither in memory nor in the log file.
                lock (uses.PendingRecords.SyncRoot)
                {
                    uses.PendingRecords.Clear();
                }
                uses.Save();
            }

            // While offline, a cached local date days ahead of the clock drops every cached licence.
            JArray cache = new JArray(
                JObject.Parse("{ 'function_id': 'x', 'license_type': 'unlimit', 'status': 'ok' }"),
                JObject.Parse("{ 'function_id': 'y', 'license_type': 'expire', 'expire_date': '" + Epoch(30) + "', 'expire_date_local': '" + Epoch(30) + "', 'local_date': '" + Epoch(4) + "', 'status': 'ok' }"));
            Directory.CreateDirectory(Path.GetDirectoryName(Config.GetLicenseStorePath(id)));
            JsonFileUtils.Save(cache, Config.GetLicenseStorePath(id), Encoding.UTF8, FileEncryptAlgorithm.AES);
            List<InAppPurchaseLicense> loaded = new List<InAppPurchaseLicense>();
            // Reads OnlineDateTime's private static stopwatch by reflection. The field can be
            // null.
            Stopwatch online = (Stopwatch)typeof(OnlineDateTime).GetField("watch", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // The stopwatch is stopped only around LoadLocal and started again in finally, so the
            // process-wide clock keeps running whatever LoadLocal does.
            if (online != null) online.Stop();
            try
            {
                production.Licenses.LoadLocal(loaded);
            }
            finally
            {
                if (online != null) online.Start();
            }
            // The unlimited 'x' is dropped too, even though it carries no dates of its own.
            Assert.Empty(loaded);
        }
    }
}
