/*
 * Turns bytes into Base64 text. The static constructor fills the 64-character table that Z
 * indexes. Z packs each run of up to three bytes into a 24-bit group and writes four characters
 * for it, taking one six-bit field at a time from the top.
 */
using System;

namespace A
{
    /// <summary>
    /// Base64 utility class: the encoder
    /// </summary>
    public static partial class Base64UM
    {
        static Base64UM()
        {
            BASE64_CHAR_SET = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/".ToCharArray();
        }

        /// <summary>
        /// Encodes length bytes of data from offset; a partial last group is filled up with
        /// CHAR_PADDING.
        /// </summary>
        private static String Z(Byte[] data, Int32 offset, Int32 length)
        {
            Char[] result = new Char[_CalculateLength(length)];
            Int32 index = 0;
            Int32 end = offset + length;
            for (Int32 i = offset; i < end; i += 3)
            {
                Int32 count = Math.Min(3, end - i);
                // For example, a final lone byte 0x4D gives group 0x4D0000, whose top fields 19
                // and 16 pick 'T' and 'Q'; both later places become padding.
                Int32 group = data[i] << 16;
                if (count > 1)
                    group |= data[i + 1] << 8;
                if (count > 2)
                    group |= data[i + 2];

                result[index++] = BASE64_CHAR_SET[(group >> 18) & 63];
                result[index++] = BASE64_CHAR_SET[(group >> 12) & 63];
                result[index++] = count > 1 ? BASE64_CHAR_SET[(group >> 6) & 63] : CHAR_PADDING;
                result[index++] = count > 2 ? BASE64_CHAR_SET[group & 63] : CHAR_PADDING;
            }
            return new String(result);
        }
    }
}
