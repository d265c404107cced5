/*
 * A list of versions with linear lookups by version code or by id; each returns the first match or
 * null. The loops cast every item to UpdateVersion, so the list is expected to hold only that
 * class.
 */
using System;
using System.Collections.Generic;

namespace Syromex.AppFramework.Services
{
	internal class UpdateVersionCollection : 
        List<IUpdateVersion>, 
        IUpdateVersionCollection
    {
        #region IUpdateVersionCollection 成员

        public IUpdateVersion Find(int versionCode)
        {
            foreach (UpdateVersion version in this)
            {
                if (version.VersionCode == versionCode)
                {
                    return version;
                }
            }
            return null;
        }

        public IUpdateVersion Find(String versionId)
        {
            foreach (UpdateVersion version in this)
            {
                if (version.Id == versionId)
                {
                    return version;
                }
            }
            return null;
        }

        #endregion
    }
}
