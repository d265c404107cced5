using Syromex.AppFramework.Services;

namespace Syromex.AppFramework
{
	/// <summary>
	/// A string-keyed record with its descriptive fields.
	/// </summary>
	public interface INamespaceIdInfo : INamespaceId, IBaseInfo
	{
	}
}
