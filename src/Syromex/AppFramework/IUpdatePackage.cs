/*
 * One downloadable update for a production: version, size, source URL, type, release notes as text
 * and HTML, dependencies, and flags for auto download, auto upgrade and upgrade.
 */
using System;
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework
{
    public interface IUpdatePackage
	{
        string Id { get; }

		string Name { get; }
		DateTime ReleaseDate { get; }
		long Size { get; }
		string VersionName { get; }
		int VersionCode { get; }
        int UseVersionCode { get; }
		string SourceUrl { get; }
		UpdatePackageType PackageType { get; }
		string WhatsNew { get; }
		bool AutoDownload { get; }

		IPackageDependencyCollection Dependencies { get; }

        bool AutoUpgrade { get; }
        string WhatsNewHtml { get; }
        int ProductVersionCode { get; }
        bool IsUpgrade { get; }
	}
}
