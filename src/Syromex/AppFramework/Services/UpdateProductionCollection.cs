/*
 * Holds update productions and finds, across every production with the given id, the newest
 * component package for a module id. It returns null when either id is empty or nothing matches.
 */
using System;
using Newtonsoft.Json.Linq;
using Syromex.AppFramework.Modules;

namespace Syromex.AppFramework.Services
{
	internal class UpdateProductionCollection : CustomCollection<UpdateProduction, IUpdateProduction>, IUpdateProductionCollection
    {
        #region IUpdateProductionCollection 成员

        public IUpdateProduction this[int index]
        {
            get { return list[index]; }
        }

        public UpdatePackage FindNewestPackage(string prodId, string id)
        {
            UpdatePackage uppkg = null;
            if (!(String.IsNullOrEmpty(prodId) || String.IsNullOrEmpty(id)))
            {
                foreach (UpdateProduction produ in this)
                {
                    if (produ.Id == prodId)
                    {
                        foreach (UpdatePackage package in produ.Packages)
                        {
                            if (package.Id == id)
                            {
                                if (package.PackageType == UpdatePackageType.Component)
                                {
                                    // The first match is taken as it is, and later ones replace it
                                    // only when strictly newer, so equal versions keep the
                                    // earliest.
                                    if ((uppkg == null) || (package.CompareVersion(uppkg.VersionName, uppkg.VersionCode) > 0))
                                    {
                                        uppkg = package;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return uppkg;
        }
        #endregion
    }
}
