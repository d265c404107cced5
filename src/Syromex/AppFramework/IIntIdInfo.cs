using Syromex.AppFramework.Services;

namespace Syromex.AppFramework
{
	/// <summary>
	/// An int-keyed record with its descriptive fields.
	/// </summary>
	public interface IIntIdInfo : IIntId, IBaseInfo
	{
	}
}
