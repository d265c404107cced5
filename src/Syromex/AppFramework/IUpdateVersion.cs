/*
 * One released version with id, name, code and release notes as text and HTML.
 */
namespace Syromex.AppFramework
{
	public interface IUpdateVersion
	{
		string Id { get; }
		string VersionName { get; }
		int VersionCode { get; }
		string WhatsNew { get; }
		string WhatsNewHtml { get; }
	}

	
}
