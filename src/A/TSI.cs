/*
 * Copies the file at path into a stream the caller supplies. The file is opened only when DL runs
 * and is closed afterwards, while the target stream stays open.
 */
using System.IO;

namespace A
{
    public class TSI : ASI
    {
        private string path;

        public TSI(string path, Stream target, int bufferSize, NPI progressHandler, object progressObject) :
            base(null, target, bufferSize, progressHandler, progressObject)
        {
            this.path = path;
        }

        protected override bool DL(object state)
        {
            using (Stream source = File.OpenRead(this.path))
            {
                this.source = source;
                return base.DL(state);
            }
        }
    }
}
