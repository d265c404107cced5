using System;
using System.IO;
using System.Threading.Tasks;

namespace MiroLio.com.IO
{
	/// <summary>
	/// A started task that copies src into dest with a buffer of bufSz bytes, reporting the part
	/// done (0 to 1) when the length of src is known. AsyncState is the caller's object.
	/// </summary>
	internal class CopyStreamAscAsyState : Task
	{
		public CopyStreamAscAsyState(Stream src, Stream dest, int bufSz, IProgress<double> pro, object vvObject)
			: base(state => Copy(src, dest, bufSz, pro), vvObject)
		{
			Start();
		}

		internal static void Copy(Stream src, Stream dest, int bufSz, IProgress<double> pro)
		{
			byte[] buffer = new byte[bufSz];
			long total = src.CanSeek ? src.Length - src.Position : 0L;
			long done = 0L;
			int len;
			while ((len = src.Read(buffer, 0, buffer.Length)) != 0)
			{
				dest.Write(buffer, 0, len);
				done += len;
				if (pro != null && total > 0L)
				{
					pro.Report((double)done / total);
				}
			}
		}
	}
}
