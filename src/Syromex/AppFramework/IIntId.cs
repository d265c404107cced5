/*
 * Anything identified by an integer Id; INamespaceId is the string-keyed counterpart.
 */
namespace Syromex.AppFramework
{
	public interface IIntId
	{
        int Id { get; }
	}
}
