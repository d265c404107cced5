/*
 * Top-level COM-alive manager of productions: OnInstall and OnRemove take install and removal
 * reports, GetProduction looks one up by pid and id, and Save returns success. It also exposes the
 * client sign, update install logs, active language and channel.
 */
using System;

namespace Syromex.AppFramework
{
    using Syromex.AppFramework.Remoting;

	public interface IProductionManager : IComObjectAlive, IProductionRunningManager
	{
		IProduction OnInstall(int pid,string id, string publisher, string name, string version, int versionCode, string installPath, string executablePath);
		void OnRemove(string id, string reason);

        IProduction GetProduction(int pid, string id);

        /// <summary>
        /// Redeclares RuningClientCount from IProductionRunningManager, so one public property in
        /// an implementer satisfies both.
        /// </summary>
        int RuningClientCount { get; }

        bool Save();

		Guid ClientSign { get; }
		IProductionCollection Productions { get; }

        IUpdateInstallLogCollection UpdateInstallLogs { get; }

        string ActiveLanguage { get; set; }

        string CurrentChannel { get; }
    }
}
