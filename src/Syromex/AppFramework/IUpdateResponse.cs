/*
 * Result of an update check across productions, summing up the highest version, size, date and
 * notes. It is downloadable as a whole, has settable remind flags, and SaveToFile writes it out.
 */
using System;
using Syromex.AppFramework.Tasks;
using Syromex.AppFramework.Configuration;

namespace Syromex.AppFramework
{
    public interface IUpdateResponse : IDownloadable
    {
        IUpdateProductionCollection Updates { get; }

       bool HasNew { get; }
        string WhatsNew { get; }

		bool NeverRemind { get; set; }
		string HighestVersionName { get; }
		long Size { get; }
		DateTime ReleaseDate { get; }
		string WhatsNewHtml { get; }
		bool IsUpgrade { get; }

        bool IsRemind { get; set; }

        void SaveToFile();
	}
}
