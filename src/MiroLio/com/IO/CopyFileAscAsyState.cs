using System;
using System.IO;
using System.Threading.Tasks;

namespace MiroLio.com.IO
{
	/// <summary>
	/// A started task that copies src into a new file at dFile, as CopyStreamAscAsyState does.
	/// </summary>
	internal class CopyFileAscAsyState : Task
	{
		public CopyFileAscAsyState(Stream src, string dFile, int bufSz, IProgress<double> pro, object vvObject)
			: base(state => Copy(src, dFile, bufSz, pro), vvObject)
		{
			Start();
		}

		static void Copy(Stream src, string dFile, int bufSz, IProgress<double> pro)
		{
			using (Stream dest = File.Create(dFile))
			{
				CopyStreamAscAsyState.Copy(src, dest, bufSz, pro);
			}
		}
	}
}
