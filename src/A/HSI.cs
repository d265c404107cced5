/*
 * Copies a stream into a file at path, creating a missing directory and overwriting any existing
 * file. The file is closed when the base copy returns, which leaves target referring to a closed
 * stream.
 */
using System.IO;

namespace A
{
    public class HSI : ASI
    {
        private string path;

        public HSI(Stream source, string path, int bufferSize, NPI progressHandler, object progressObject) :
            base(source, null, bufferSize, progressHandler, progressObject)
        {
            this.path = path;
        }

        protected override bool DL(object state)
        {
            FileInfo fileInfo = new FileInfo(this.path);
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
