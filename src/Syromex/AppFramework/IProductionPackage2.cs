/*
 * Extended package description that adds install and download behaviour to IProductionPackage,
 * plus launch settings, appearance, state, order, type and grouping.
 */
using System;
using System.Drawing;
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework
{
	public interface IProductionPackage2 : IProductionPackage, IInstallable, IDownloadable
	{
		string SearchPath { get; }
		string ExeName { get; }
		string ExeArgs { get; }
        string BackgroundUrl { get; }
        Size BackgroundSize { get;  }
        string ForeColor { get; }
        string BackColor { get; }

        PackageState State { get; }
        int OrderIndex { get; }
        PackageType Type { get; }

        int GroupId { get; }
        string GroupName { get; }
        /// <summary>
        /// Hides IInstallable.Dependencies, a string array, with a typed collection; callers going
        /// through IInstallable still get the array.
        /// </summary>
        IPackageDependencyCollection Dependencies { get; }

        /// <summary>
        /// Names, Descriptions and GroupNames are string-to-string dictionaries alongside the
        /// single GroupName.
        /// </summary>
        INameStringDictionary Names { get; }
        INameStringDictionary Descriptions { get; }
        INameStringDictionary GroupNames { get; }
    }
}
