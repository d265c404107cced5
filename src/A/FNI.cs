/*
 * Copies an IStream into a Stream in buffer-sized chunks and reports whole-number percent progress
 * through the base class as it goes. DL(object) first works out the total length, then reads and
 * writes until a read returns zero, BW() is true before a read, or (for a known size) position
 * reaches length. It returns whether the byte count copied equals that length. When the size query
 * throws, a 20 MiB estimate is used and grown in 20 MiB steps so progress stays below 100 until
 * the copy ends. ZL and DL expose the length and position.
 */
using System;
using System.IO;
using System.Runtime.InteropServices.ComTypes;

namespace A
{
    public class FNI : TPI
    {
        private IStream source;

        protected Stream target;

        private int bufferSize;

        private long length;

        private long position;

        public long ZL()
        {
            return this.length;
        }

        public long DL()
        {
            return this.position;
        }

        public FNI(IStream source, Stream target, int bufferSize) : this(source, target, bufferSize, null, JAI.I)
        {
        }

        public FNI(IStream source, Stream target, int bufferSize, NPI listener, object state) : base(listener, state)
        {
            this.source = source;
            this.target = target;
            this.bufferSize = bufferSize;
        }

        protected override bool DL(object state)
        {
            bool sizeUnknown = false;
            // 20971520 is 20 MiB; it survives only if both KNI size calls below throw.
            this.length = 20971520L;
            try
            {
                if (KNI.DL(this.source))
                {
                    this.length = KNI.I(this.source) - KNI.Z(this.source);
                }
                else
                {
                    this.length = KNI.I(this.source);
                }
            }
            catch (Exception ex)
            {
                // The catch keeps the 20 MiB default and marks the size as an estimate for the
                // loop.
                sizeUnknown = true;
                BSI.I("Problem accessing IStream size", ex);
            }
            this.position = 0L;
            // Position was just reset, so a length of 0 returns true and a negative length returns
            // false without copying.
            if (this.length <= 0L)
            {
                return this.position == this.length;
            }
            int reported = 0;
            // The buffer shrinks to the length but never below 4096 bytes; for example a 1000-byte
            // stream with a 65536 buffer gets 4096.
            if (this.bufferSize > this.length)
            {
                this.bufferSize = Math.Max(4096, (int)this.length);
            }
            byte[] array = ByteArrayFactory.Create(this.bufferSize);
            int read;
            while (!this.BW() && (read = KNI.I(this.source, array, 0, (int)array.Length)) > 0)
            {
                this.target.Write(array, 0, read);
                this.position += (long)read;
                int percent = (int)(this.position * 100L / this.length);
                // With an estimate, reaching 90% adds another 20 MiB: at 18 MiB of 20 MiB the
                // percent is 90, length becomes 40 MiB and percent drops to 45.
                if (sizeUnknown && percent >= 90)
                {
                    this.length += 20971520L;
                    percent = (int)(this.position * 100L / this.length);
                }
                // Only rising percentages are reported; if BW() became true the report is skipped
                // but reported still advances.
                if (percent > reported)
                {
                    if (!this.BW())
                    {
                        ((API)this).DL(percent, this.source);
                    }
                    reported = percent;
                }
                // A known size stops the copy at length even if the source has more bytes.
                if (!sizeUnknown && this.position >= this.length)
                {
                    break;
                }
            }
            // With an estimated size, length is set to the bytes copied so the result is true, and
            // a final 100 is reported if not yet sent.
            if (sizeUnknown && !this.BW() && ((API)this).TW())
            {
                this.length = this.position;
                if (reported < 100)
                {
                    reported = 100;
                    ((API)this).DL(reported, this.source);
                }
            }
            return this.position == this.length;
        }
    }
}
