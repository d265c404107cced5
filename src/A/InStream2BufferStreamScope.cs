/*
 * Copies bytes from a reader stream to a writer stream in chunks, counting the bytes copied
 * against an expected total and reporting whole-number percentages along the way. The base class
 * works on streams it is given. Its three subclasses pass null for one or both streams and open
 * files in their AB(object) overrides. Each assigns those files to fr and fs before running the
 * base loop, and its using blocks dispose them afterwards. QB and AB() expose the expected total
 * and the copied count.
 */
using System;
using System.IO;

namespace A
{
    public partial class ZSL : ASL
    {
        /// <summary>
        /// Delegates with a null handler and YZL.I as the sender.
        /// </summary>
        public ZSL(Stream zBiStream, Stream zBoStream, int zPacketSizes) 
            : this(zBiStream, zBoStream, zPacketSizes, null, YZL.I)
        {
            
        }

        public ZSL(
            Stream zBiStream,
            Stream zBoStream,
            int zPacketSizes,
            TRL zhEventHandler1,
            object zaSender1)
            : base(zhEventHandler1, zaSender1)
        {
            this.fr = zBiStream;
            this.fs = zBoStream;
            this.ft = zPacketSizes;
        }

        protected override bool AB(object abValue)
        {
            const long _20MB = 20971520L;
            int reportedProgress1 = 0;
            byte[] cqBytes1 = null;
            int doProgress1 = 0;
            bool foUnknownLength = false;

            //How long does it read?
            this.fu = _20MB;
            // The 20 MB default is kept only if the length lookup throws. A stream that cannot
            // seek usually throws from Length, which lands in the catch and marks the length as an
            // estimate.
            try
            {
                if (this.fr.CanSeek)
                    this.fu = this.fr.Length - this.fr.Position;
                else
                    this.fu = this.fr.Length;
            }
            catch(Exception bjException1)
            {
                foUnknownLength = true;
                OSL.I(UZL.I(0x10B9), bjException1);
            }

            this.fv = 0L;
            // A zero length returns true at once with nothing copied, and a negative one returns
            // false.
            if (this.fu <= 0L)
                return this.fv == this.fu;

            // Shrinks the chunk size to the data left, but never below 4096. For example, ft 65536
            // and fu 1000 give 4096. The cast is in range because fu is below an int here.
            if (this.ft > this.fu)
                this.ft = Math.Max(4096, (int)this.fu);

            cqBytes1 = CBM.I(this.ft);

            for (; ; )
            {
                int iO_ReadSize;

                // The loop ends when CC() returns true before a read, or when Read returns zero or
                // less. An estimated length therefore ends only at the end of the stream.
                if (this.CC()
                    || (iO_ReadSize = this.fr.Read(cqBytes1, 0, (int)VAM.I(cqBytes1))) <= 0)
                    break;

                this.fs.Write(cqBytes1, 0, iO_ReadSize);
                this.fv += iO_ReadSize;
                // Percent of the expected total: 5 MB copied of 20 MB gives 25.
                doProgress1 = (int)(this.fv * 100L / this.fu);

                //The length is only estimated, so it grows before the progress comes near its end.
                if (foUnknownLength && doProgress1 >= 90)
                {
                    // For example, 18 MB copied of an estimated 20 MB gives 90, so the estimate
                    // grows to 40 MB and the percent falls to 45.
                    this.fu += _20MB;
                    doProgress1 = (int)(this.fv * 100L / this.fu);
                }

                // Reports only when the percent passes the highest one reported so far. After the
                // estimate grows, reports pause until the percent climbs past that mark again. The
                // mark also advances when CC() stops the call.
                if (doProgress1 > reportedProgress1)
                {
                    if (!this.CC())
                        ((ZRL)this).AB(doProgress1, this.fr);
                    reportedProgress1 = doProgress1;
                }

                // With a known length, the copy stops once the count reaches it rather than
                // waiting for Read to return zero.
                if (!foUnknownLength && this.fv >= this.fu)
                    break;
            }

            if (foUnknownLength && !this.CC() && ((ZRL)this).QC())
            {
                // Setting the total to the copied count makes the result true and lets a final 100
                // be sent.
                this.fu = this.fv;
                if (reportedProgress1 < 100)
                {
                    reportedProgress1 = 100;
                    ((ZRL)this).AB(reportedProgress1, this.fr);
                }
            }

            // False when a known-length stream ends early. For an estimate it is also false
            // whenever the branch above was skipped, unless the counts happen to match.
            return this.fv == this.fu;
        }

        public long QB()
        {
            return this.fu;
        }

        public long AB()
        {
            return this.fv;
        }
    }
    public partial class ATL : ZSL
    {
        public ATL(string zsQkFilePath,
            Stream zBoStream,
            int zPacketSizes,
            TRL zhEventHandler1,
            object zaSender1) : base(null, zBoStream, zPacketSizes, zhEventHandler1, zaSender1)
        {
            this.I = zsQkFilePath;
        }

        protected override bool AB(object zaSender)
        {
            // The file is assigned to fr so the base loop reads it, and the using disposes it
            // whether the copy returns or throws.
            using (this.fr = File.OpenRead(this.I))
            {
                return base.AB(zaSender);
            }
        }
    }
    public partial class BTL : ZSL
    {
        #region Construction.
        public BTL(
            Stream zBiStream,
            string zsStreamToBeWriteFilePathPk,
            int zPacketSizes,
            TRL zhEventHandler1,
            object zaSender1)
            : base(zBiStream, null, zPacketSizes, zhEventHandler1, zaSender1)
        {
            this.I = zsStreamToBeWriteFilePathPk;
        } 
        #endregion

        protected override bool AB(object zaSender)
        {
            FileInfo dhFileInfo1 = new FileInfo(this.I);
            // Creates the missing folder first, and FileInfo.Create then replaces any existing
            // file.
            if(dhFileInfo1.Directory.Exists == false)
                dhFileInfo1.Directory.Create();

            using(this.fs = dhFileInfo1.Create())
            {
                return base.AB(zaSender);
            }
        }
    }

    public partial class DTL : ZSL
    {
        public DTL(string zsQkFilePath,
            string zsStreamToBeWriteFilePathPk,
            int zPacketSizes,
            TRL zhEventHandler1,
            object zaSender1)
            : base(null, null, zPacketSizes, zhEventHandler1, zaSender1)
        {
            this.I = zsQkFilePath;
            this.Z = zsStreamToBeWriteFilePathPk;
        }

        protected override bool AB(object zaSender)
        {
            // The source opens first, so if creating the target fails the source is still
            // disposed.
            using (this.fr = File.OpenRead(this.I))
            {
                FileInfo dhFileInfo1 = new FileInfo(this.Z);
                if (dhFileInfo1.Directory.Exists == false)
                    dhFileInfo1.Directory.Create();
                using (this.fs = dhFileInfo1.Create())
                {
                    return base.AB(zaSender);
                }
            }
        }
    }
}
