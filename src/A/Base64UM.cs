using System;
using Microsoft.Win32;

namespace A
{
    /// <summary>
    /// Base64 utility class
    /// </summary>
    public static partial class Base64UM
    {
        #region variables

        /// <summary>
        /// The padding char
        /// </summary>
        private const Char CHAR_PADDING = '\0';

        /// <summary>
        /// Base64 character map
        /// </summary>
        private static readonly Char[] BASE64_CHAR_SET;

        #endregion

        /// <summary>
        /// Encodes the specified binary data into base 64 representation
        /// </summary>
        /// <param name="data">The binary data to encode</param>
        /// <returns>The base 64 representation of the input binary data</returns>
        public static String Encode(Byte[] data)
        {
            // Check the data
            if (data == null)
                throw new ArgumentNullException("data");

            // Encode to base64
            return Z(data, 0, (Int32)ByteArrayLength.Length(data));
        }

        #region Calculate

        /// <summary>
        /// Calculate length with padding chars
        /// </summary>
        private static Int32 _CalculateLength(Int32 length)
        {
            // Each full group of 3 input bytes becomes 4 characters.
            Int32 encodedLength = length / 3 * 4;

            // A partial final group is padded to 4 characters. For example, 10 bytes give 3 * 4 +
            // 4 = 16, and 0 bytes give 0.
            return encodedLength + (length % 3 == 0 ? 0 : 4);
        }

        #endregion
    }
}
