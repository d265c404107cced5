/*
 * Copies one file to another path, creating the target directory when it is missing and
 * overwriting any existing target file. The source is opened first, so a missing source throws
 * before any target file or directory is made. Both files are closed when the copy returns.
 */
using System.IO;

namespace A
{
    public class ZSI : ASI
    {
        private string sourcePath;
        private string targetPath;

        public ZSI(string sourcePath, string targetPath, int bufferSize, NPI progressHandler, object progressObject) :
            base(null, null, bufferSize, progressHandler, progressObject)
        {
            this.sourcePath = sourcePath;
            this.targetPath = targetPath;
        }

        protected override bool DL(object state)
        {
            using (Stream source = System.IO.File.OpenRead(this.sourcePath))
            {
                this.source = source;
                FileInfo fileInfo = new FileInfo(this.targetPath);
                if (!fileInfo.Directory.Exists)
                {
                    fileInfo.Directory.Create();
                }
                using (Stream target = fileInfo.Create())
                {
                    this.target = target;
                    return base.DL(state);
                }
            }
        }
    }
}
