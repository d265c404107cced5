/*
 * Internal load, save and delete hooks for InstallableInfo records, each returning success as a
 * bool.
 */
using Syromex.AppFramework.Services;

namespace Syromex.AppFramework
{
	internal interface IProductionStoreable
	{
		bool RequestLoad(InstallableInfo item);
		bool RequestSave(InstallableInfo item);
		bool RequestDelete(InstallableInfo item);
	}
}
