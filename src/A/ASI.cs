/*
 * Copies a source stream into a target stream in buffer-sized chunks and reports whole percentages
 * through the API DL(int, object) call. Progress is measured against the source's remaining
 * length. When that length can't be read, it is measured against a fixed default that grows as the
 * copy goes on. Subclasses assign source or target before they call the base DL.
 */
using System;
using System.IO;

namespace A
{
    public class ASI : TPI
    {
        protected Stream source;
        protected Stream target;
        /// <summary>
        /// DL shrinks this in place when it is larger than the data to copy.
        /// </summary>
        private int bufferSize;
        private long totalLength;
        private long copiedLength;

        public ASI(Stream source, Stream target, int bufferSize) :
            this(source, target, bufferSize, null, JAI.I)
        {
        }

        public ASI(Stream source, Stream target, int bufferSize, NPI progressHandler, object progressObject) :
            base(progressHandler, progressObject)
        {
            this.source = source;
            this.target = target;
            this.bufferSize = bufferSize;
        }

        protected override bool DL(object state)
        {
            bool lengthUnknown = false;
            totalLength = 20971520L;
            try
            {
                if (source.CanSeek)
                {
                    totalLength = source.Length - source.Position;
                }
                else
                {
                    // For a stream that cannot seek, Length commonly throws NotSupportedException.
                    // The catch then leaves totalLength at the default and marks the length as
                    // unknown.
                    totalLength = source.Length;
                }
            }
            catch (Exception ex)
            {
                lengthUnknown = true;
                BSI.I(NAI.I(4281), ex);
            }

            copiedLength = 0L;
            if (totalLength > 0L)
            {
                int reported = 0;
                int percent = 0;
                if (bufferSize > totalLength)
                {
                    // For example, a 65536-byte buffer for 1000 bytes of data becomes max(4096,
                    // 1000) = 4096.
                    bufferSize = Math.Max(4096, (int)totalLength);
                }
                byte[] buffer = new byte[bufferSize];

                do
                {
                    if (BW())
                    {
                        break;
                    }
                    int read = source.Read(buffer, 0, buffer.Length);
                    if (read <= 0)
                    {
                        break;
                    }
                    target.Write(buffer, 0, read);
                    copiedLength += read;
                    percent = (int)(copiedLength * 100L / totalLength);
                    // With an unknown length the total grows by the default step at 90%. If the
                    // default D reaches 90%, the total becomes 2D and percent is recomputed as 45.
                    // Reported stays at 90 until real progress passes it, so the percentage never
                    // goes backwards.
                    if (lengthUnknown && percent >= 90)
                    {
                        totalLength += 20971520L;
                        percent = (int)(copiedLength * 100L / totalLength);
                    }
                    if (percent > reported)
                    {
                        if (!BW())
                        {
                            ((API)this).DL(percent, source);
                        }
                        reported = percent;
                    }
                }
                while (lengthUnknown || copiedLength < totalLength);

                // Once an unknown-length copy ends normally, the total is pinned to the bytes
                // copied, so the result is true and 100% is reported once.
                if (lengthUnknown && !BW() && ((API)this).TW())
                {
                    totalLength = copiedLength;
                    if (reported < 100)
                    {
                        reported = 100;
                        ((API)this).DL(reported, source);
                    }
                }
            }

            // A known-length source that ends early gives false; a zero remaining length gives
            // true without copying anything.
            return copiedLength == totalLength;
        }

        public long ZL()
        {
            return totalLength;
        }

        public long DL()
        {
            return copiedLength;
        }
    }
}
