/*
 * Keeps a queue of license-use records, mirrors it to an AES-encrypted JSON file and uploads it in
 * the background. The constructor reloads the file and starts an upload at once if records are
 * waiting and a member is logged on. Add enqueues a record and rewrites the file. Commit drains
 * the queue into a JSON array, sends it with AuthSetTask, and puts the drained records back if the
 * upload fails. Add, Load, Save and the commit worker all lock the queue's SyncRoot.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Configuration;
using Syromex.AppFramework.Common;
using Syromex.AppFramework.Services;
using Syromex.AppFramework.Tasks;

namespace Syromex.AppFramework.Services
{
    internal class InAppPurchaseLicenseUseManager
    {
        private LicenseUseRecordQueue pendingRecords;

        public InAppPurchaseLicenseUseManager()
        {
            pendingRecords = new LicenseUseRecordQueue();

            this.Load();
            if (this.HasPendingRecords && MemberServices.HasLogon)
            {
                this.Commit();
            }
        }

        public void Add(InAppPurchaseLicense license, string usedDeviceId)
        {
            lock (pendingRecords.SyncRoot)
            {
                // The app id is the owner's id when the license has an owner, otherwise the
                // production id; the time is taken in UTC.
                LicenseUseRecord useRecord = new LicenseUseRecord(MemberServices.LogonMemberId, license.Owner != null ? license.Owner.Id : license.ProductionId, license.IAPInfo.Id, license.LicenseType, DateTime.UtcNow, usedDeviceId);
                pendingRecords.Enqueue(useRecord);
                // The file is saved on each add, so the record survives a restart that comes
                // before the upload.
                this.Save();
            }
        }
        
        public void Load()
        {
            string filePath = Config.LicenseUseLogsPath;
            if (File.Exists(filePath))
            {
                lock (pendingRecords.SyncRoot)
                {
                    try
                    {
                        // Records are appended to what is already queued. If parsing fails
                        // partway, the records enqueued before the error stay, and the error is
                        // only logged.
                        JArray node = (JArray)Syromex.AppFramework.Common.JsonFileUtils.Load(filePath, System.Text.Encoding.UTF8);
                        foreach (JObject item in node)
                        {
                            LicenseUseRecord useRecord = new LicenseUseRecord(item);
                            pendingRecords.Enqueue(useRecord);
                        }
                    }
                    catch (Exception ex)
                    {
                        Syromex.AppFramework.Common.Loger.Write("Load License UseRecords Error: ", ex);
                    }
                }
            }
        }

        public void Save()
        {
            lock (pendingRecords.SyncRoot)
            {
                try
                {
                    JArray node = new JArray();
                    foreach (LicenseUseRecord useRecord in this.pendingRecords)
                    {
                        JObject item = new JObject();
                        useRecord.Save(item);
                        node.Add(item);
                    }
                    // Writes the whole current queue, so after a successful commit the file holds
                    // only the records added since the drain.
                    JsonFileUtils.Save(node, Config.LicenseUseLogsPath, System.Text.Encoding.UTF8, FileEncryptAlgorithm.AES);
                }
                catch (Exception ex)
                {
                    Syromex.AppFramework.Common.Loger.Write("Save InAppPurchaseLicenseUseManager License UseRecords Error: ", ex);
                }
            }
        }

        public IAsyncTask Commit(object userState = null)
        {
            AsyncTask task = new AsyncTask(DoCommitWorker, userState, null, userState);
            task.Start();

            return task;
        }

        private bool DoCommitWorker(AsyncTask task, object userState)
        {
            bool result = true;

            JArray pendingRecords2 = new JArray();
            LicenseUseRecord[] temparr = null;
            lock (pendingRecords.SyncRoot)
            {
                // The snapshot is what gets queued again on failure, since the queue itself is
                // emptied below.
                temparr = pendingRecords.ToArray();
                while (this.pendingRecords.Count > 0)
                {
                    LicenseUseRecord useRecord = pendingRecords.Dequeue();
                    JObject item = new JObject();
                    useRecord.Save(item);
                    pendingRecords2.Add(item);
                }
            }

            // An empty queue sends nothing and reports success.
            if (pendingRecords2.Count > 0)
            {
                result = false;
                try
                {
                    AuthSetTask authTask = new AuthSetTask(MemberServices.CurrentMember, pendingRecords2);
                    if (task.ExecuteTask(authTask))
                    {
                        result = true;
                        this.Save();
                    }
                }
                finally
                {
                    // This also runs when ExecuteTask throws: the snapshot is queued again after
                    // any records added in the meantime, and the exception still propagates.
                    if (!result)
                    {
                        lock (pendingRecords.SyncRoot)
                        {
                            foreach (LicenseUseRecord useRecord in temparr)
                            {
                                this.pendingRecords.Enqueue(useRecord);
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the live queue; callers should lock SyncRoot while they use it.
        /// </summary>
        public LicenseUseRecordQueue PendingRecords
        {
            get
            {
                return this.pendingRecords;
            }
        }

        public bool HasPendingRecords
        {
            get
            {
                return this.pendingRecords.Count > 0;
            }
        }

        /// <summary>
        /// A queue that exposes its ICollection sync object, which is the lock the manager's
        /// methods take.
        /// </summary>
        internal class LicenseUseRecordQueue : Queue<LicenseUseRecord>
        {
            public object SyncRoot
            {
                get
                {
                    return ((System.Collections.ICollection)this).SyncRoot;
                }
            }
        }
    }
}
