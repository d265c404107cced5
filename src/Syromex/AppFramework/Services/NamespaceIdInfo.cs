/*
 * Adds a settable string id to the name and description record.
 */
namespace Syromex.AppFramework.Services
{
	internal class NamespaceIdInfo : BaseInfo, INamespaceIdInfo
	{
		protected string id;

		public string Id
		{
			get
			{
				return id;
			}
			set
			{
				id = value;
			}
		}
	}
}
