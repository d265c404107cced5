/*
 * Extension method that turns a byte array into lowercase hexadecimal text with two digits per
 * byte, so {0x0A, 0xFF} gives "0aff".
 */
using System.Linq;
using System.Text;

namespace Syromex.AppFramework.Common
{
    public static class ByteArrayHelper
    {
        public static string ToHexString(this byte[] This)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < This.Length; i++)
            {
                sb.Append(This[i].ToString("x2"));
            }
            return sb.ToString();
        }
    }
}
