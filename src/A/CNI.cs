/*
 * Writes an IStream's content to a file at the given path. DL creates the file, and its directory
 * when missing, makes it the base copier's target, runs the base copy, and then disposes the file
 * stream even if the copy throws.
 */
using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;

namespace A
{
    public class CNI : FNI
    {
        private string filePath;

        public CNI(IStream source, string path, int bufferSize, NPI listener, object state) : base(source, null, bufferSize, listener, state)
        {
            this.filePath = path;
        }

        protected override bool DL(object state)
        {
            FileInfo fi = new FileInfo(this.filePath);
            Stream stream;
            if (!fi.Directory.Exists)
            {
                fi.Directory.Create();
                // FileInfo.Create overwrites an existing file, so each run replaces what was
                // written before.
                this.target = (stream = fi.Create());
            }
            else
            {
                this.target = (stream = fi.Create());
            }
            Stream created = stream;
            bool result;
            try
            {
                result = base.DL(state);
            }
            finally
            {
                if (created != null)
                {
                    ((IDisposable)created).Dispose();
                }
            }
            return result;
        }
    }
}
