namespace A
{
    /// <summary>
    /// One step of the CRC-32 (polynomial 0xEDB88320) used by the classic zip cipher's keys.
    /// </summary>
    internal sealed class QII
    {
        private static readonly uint[] table = QII.CreateTable();

        private static uint[] CreateTable()
        {
            uint[] result = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                result[n] = c;
            }
            return result;
        }

        internal static uint I(uint crc, byte value)
        {
            return table[(crc ^ value) & 0xFF] ^ (crc >> 8);
        }
    }
}
