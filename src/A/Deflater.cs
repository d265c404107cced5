/*
 * Produces zlib-format compressed output, or a raw stream without header and trailer, around an
 * engine (MSI) that writes into a shared pending buffer (YXI). Callers set input, optionally set a
 * dictionary before any output, then call Deflate repeatedly; Flush and Finish only set state bits
 * that Deflate acts on. The state field combines a phase with flush and finish bits. Deflate
 * writes the header first, copies pending bytes out, drives the engine, and adds padding or the
 * Adler-32 trailer.
 */
using System;

namespace A
{
    // Compresses data in the zlib deflate format
    //-----------------------------------------------------------------------
    public class Deflater
    {
        // Constants:
        public const int BestCompression = 9;
        public const int BestSpeed = 1;
        public const int DefaultCompression = -1;
        public const int NoCompression = 0;
        public const int Deflated = 8;
        // Flags
        private const int IsSetDictionary = 1;
        private const int IsFlushing = 4;
        private const int IsFinishing = 8;
        // States
        private const int InitState = 0;
        private const int SetDictionaryState = 1;
        private const int BusyState = 16;
        private const int FlushingState = 20;
        private const int FinishingState = 28;
        private const int FinishedState = 30;
        private const int ClosedState = 127;
        private int level;
        private bool noZlibHeaderOrFooter;
        /// <summary>
        /// Busy 16 with the flush bit 4 gives FlushingState 20, and with both bits (12) gives
        /// FinishingState 28.
        /// </summary>
        private int state;
        private long totalOut;
        private YXI pending;
        private MSI engine;
        // Constructors
        //----------------------------------
        // Defaults: Compression Level
        // -1 : default
        // 0 : uncompressed
        // 9 : best compression
        public Deflater() : this(-1, false)
        {
        }
        public Deflater(int level) : this(level, false)
        {
        }
        public Deflater(int level, bool noZlibHeaderOrFooter)
        {
            // -1 means the default level 6, and any other value outside 0..9 throws.
            if (level == -1)
            {
                level = 6;
            }
            // Validate inputs
            else if (level < 0 || level > 9)
            {
                throw new ArgumentOutOfRangeException(NAI.I(721));
            }

            // All clear, initialize
            pending = new YXI();
            engine = new MSI(pending);
            this.noZlibHeaderOrFooter = noZlibHeaderOrFooter;
            this.SetStrategy(ISI.I);
            this.SetLevel(level);
            Reset();
        }
        // Compression Methods : General
        //--------------------------------
        public void Reset()
        {
            // In raw mode the phase starts at Busy, so no header is written and SetDictionary
            // always throws.
            if (noZlibHeaderOrFooter)
            {
                state = BusyState;
            }
            else
            {
                state = InitState;
            }

            totalOut = 0L;
            pending.uo();
            engine.tv();
        }
        public int Adler
        {
            get { return engine.I(); }
        }
        public int TotalIn
        {
            get { return engine.Z(); }
        }
        public long TotalOut
        {
            get { return totalOut; }
        }
        public void Flush()
        {
            // Deflate clears this bit after writing the padding, so each flush needs its own call.
            state |= 4;
        }
        public void Finish()
        {
            // Sets the flush and finish bits (4 | 8); the finish bit stays set until Reset and
            // makes SetInput throw.
            state |= 12;
        }
        public bool IsFinished
        {
            get
            {
                // True only in FinishedState and when the pending buffer's I() also returns true.
                if (state == FinishedState)
                {
                    return ((GXI)(pending)).I();
                }

                return false;
            }
        }
        public bool IsNeedingInput
        {
            get { return engine.tt(); }
        }
        // Input
        //--------------------------------
        public void SetInput(byte[] input)
        {
            SetInput(input, 0, (int)ITI.I(input));
        }
        public void SetInput(byte[] input, int offset, int count)
        {
            if ((state & 8) != 0)
            {
                throw new InvalidOperationException(NAI.I(674));
            }

            engine.I(input, offset, count);
        }
        public void SetLevel(int level)
        {
            if (level == -1)
            {
                level = 6;
            }
            // Validate input
            else if (level < 0 || level > 9)
            {
                throw new ArgumentOutOfRangeException(NAI.I(721));
            }

            if (this.level != level)
            {
                this.level = level;
                engine.I(level);
            }
        }
        public int GetLevel()
        {
            return level;
        }
        public void SetStrategy(ISI strategy)
        {
            engine.I(strategy);
        }
        // Compression Methods
        //--------------------------------
        // Write compressed data into a byte array
        public int Deflate(byte[] output)
        {
            return Deflate(output, 0, (int)ITI.I(output));
        }
        // Write compressed data into a portion of a byte array
        public int Deflate(byte[] output, int offset, int length)
        {
            int originalLength = length;

            if (state == ClosedState)
            {
                throw new InvalidOperationException(NAI.I(732));
            }

            // Write the zlib header
            if (state < BusyState)
            {
                // Under the zlib layout, 0x7800 is the method byte for deflate with a 32 KB
                // window, placed in the high byte.
                int header = 30720;
                // Levels 1-2 give 0, 3-4 give 1, 5-6 give 2 and 7-8 give 3. Level 0 gives -1 and
                // level 9 gives 4, and both are clamped to 3.
                int levelFlags = level - 1 >> 1;
                if (levelFlags < 0 || levelFlags > 3)
                {
                    levelFlags = 3;
                }

                header |= levelFlags << 6;
                if ((state & IsSetDictionary) != 0)
                {
                    header |= 32;
                }

                // Makes the header a multiple of 31: at level 6, 30720|128 = 30848, which leaves 3
                // mod 31, so 28 is added for 30876 (0x789C).
                header += 31 - header % 31;
                pending.LL(header);

                if ((state & IsSetDictionary) != 0)
                {
                    int checksum = engine.I();
                    engine.tu();
                    // The dictionary checksum follows the header, high 16 bits first.
                    pending.LL(checksum >> 16);
                    pending.LL(checksum & 65535);
                }

                // & binds tighter than |, so the flush and finish bits survive the move to Busy,
                // and a Flush made before the first Deflate becomes FlushingState here.
                state = BusyState | state & (IsFlushing | IsFinishing);
            }

            // Write the compressed data
            while (true)
            {
                // Pending bytes are copied before the engine runs, so header and trailer reach the
                // caller on this or a later call, and TotalOut counts them.
                int count = pending.uq(output, offset, length);
                offset += count;
                totalOut += count;
                length -= count;

                if (length == 0 || state == FinishedState)
                {
                    break;
                }

                // A false result from the engine lets the phase decide what comes next; a true
                // result loops back to copy more output.
                if (!engine.I((state & IsFlushing) != 0, (state & IsFinishing) != 0))
                {
                    if (state == BusyState)
                    {
                        // Need more input
                        return originalLength - length;
                    }

                    if (state == FlushingState)
                    {
                        if (level != 0)
                        {
                            // If pending's I() gives 3, then -3 & 7 = 5 and 13 bits are needed, so
                            // two 10-bit DL(2, 10) writes are made.
                            int neededBits = 8 + (-((GXI)pending).I() & 7);
                            while (neededBits > 0)
                            {
                                pending.DL(2, 10);
                                neededBits -= 10;
                            }
                        }

                        state = BusyState;
                    }
                    else if (state == FinishingState)
                    {
                        pending.Z();

                        // Write the Adler32 checksum
                        if (!noZlibHeaderOrFooter)
                        {
                            int adler = engine.I();
                            pending.LL(adler >> 16);
                            pending.LL(adler & 65535);
                        }

                        state = FinishedState;
                    }
                }
            }

            return originalLength - length;
        }
        // Preset dictionary
        //--------------------------------
        public void SetDictionary(byte[] dictionary)
        {
            SetDictionary(dictionary, 0, (int)ITI.I(dictionary));
        }
        public void SetDictionary(byte[] dictionary, int index, int count)
        {
            // A dictionary is accepted only in InitState, before any output; state 1 makes the
            // header carry the dictionary flag.
            if (state == 0)
            {
                state = 1;
                engine.Z(dictionary, index, count);
            }
            else
            {
                throw new InvalidOperationException();
            }
        }
    }
}
