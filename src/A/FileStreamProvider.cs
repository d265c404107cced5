/*
 * Opens the named file with File.OpenRead, or returns IZI.I when fileName is null.
 */
namespace A
{
	internal class FileStreamProvider : QJI
	{
		public FileStreamProvider()
		{
		}
		public global::System.IO.Stream I(WXI entry, string fileName)
		{
			global::System.IO.Stream stream = IZI.I;
			if (fileName != null)
			{
				stream = global::System.IO.File.OpenRead(fileName);
			}
			return stream;
		}
	}
}
