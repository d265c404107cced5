/*
 * Anything identified by a string Id; base of order items and package dependencies.
 */
namespace Syromex.AppFramework
{
	public interface INamespaceId
	{
        string Id { get; }
	}
}
