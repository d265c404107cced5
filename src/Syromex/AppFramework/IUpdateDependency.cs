/*
 * Minimal dependency of an update, known only by its string id.
 */
namespace Syromex.AppFramework
{
	public interface IUpdateDependency
	{
		string Id { get; }
	}
}
