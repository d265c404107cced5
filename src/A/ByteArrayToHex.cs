using System.Text;

namespace A
{
    internal sealed class ByteArrayToHex
    {
        /// <summary>
        /// Two lower-case hex digits a byte, so a 16-byte MD5 value gives 32 characters.
        /// </summary>
        internal static string Convert(byte[] data)
        {
            StringBuilder builder = new StringBuilder(data.Length * 2);
            foreach (byte value in data)
            {
                builder.Append(value.ToString("x2"));
            }
            return builder.ToString();
        }
    }
}
