/*
 * Opens the stored path read-only with FileMode.Open on each call to I, returning a new stream the
 * caller must dispose. A missing file throws, and sharing defaults to FileShare.Read.
 */
namespace A
{
	public class FileSource : WJI
	{
		private string path;
		private global::System.IO.FileShare share;
		public FileSource(string path)
		{
			this.path = path;
			this.share = global::System.IO.FileShare.Read;
		}
		public FileSource(string path, global::System.IO.FileShare share)
		{
			this.path = path;
			this.share = share;
		}
		public global::System.IO.Stream I()
		{
			return global::System.IO.File.Open(this.path, global::System.IO.FileMode.Open, global::System.IO.FileAccess.Read, this.share);
		}
	}
}
