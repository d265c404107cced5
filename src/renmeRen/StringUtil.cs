/*
 * Encrypts and decrypts strings with Rijndael in CBC mode, producing or reading Base64 text. Both
 * paths normalize the key the same way: Truncate cuts it, PadRight fills it with spaces to 32
 * characters, and GetKeyBytes takes its first 32 UTF-8 bytes as a 256-bit key. The IV is the UTF-8
 * bytes of the given string, or of defaultIV in the three-argument overloads, which also fix PKCS7
 * padding. Decrypt turns any failure into an empty string, while encryption lets exceptions reach
 * the caller.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using A;

namespace renmeRen
{
	/// <summary>
	/// A string util class.
	/// </summary>
	public static class StringUtil
	{
        private static string defaultIV = NAI.I(1565);
        public static string Encrypt(string text, string key, Encoding encoding)
        {
            return StringUtil.Encrypt(text, key, defaultIV, encoding, PaddingMode.PKCS7);
        }

        public static string Encrypt(string text, string key, string iv, Encoding encoding, PaddingMode padding)
        {
            return Convert.ToBase64String(StringUtil.EncryptToBytes(text, key, iv, encoding, padding));
        }

        public static byte[] EncryptToBytes(string text, string key, string iv, Encoding encoding, PaddingMode padding)
        {
            // Start is 0 and the suffix is empty, so only the length is limited. A 40-character
            // ASCII key keeps its first 32 characters, and a 5-character key gets 27 spaces after
            // padding.
            key = StringUtil.Truncate(key, 32, "");

            //密匙，必须16长度的倍数
            key = key.PadRight(32, ' ');

            RijndaelManaged rm = new RijndaelManaged();
            try
            {
                //Set encryption key.
                rm.Key = GetKeyBytes(key.Substring(0, 32));

                //Set encryption IV.
                rm.IV = Encoding.UTF8.GetBytes(iv);

                //Set encryption mode.
                rm.Mode = CipherMode.CBC;

                //Set padding mode.
                rm.Padding = padding;

                // The encryptor is disposed in its own finally, before the Rijndael object that
                // created it.
                ICryptoTransform encryptor = rm.CreateEncryptor();
                try
                {
                    byte[] data = encoding.GetBytes(text);
                    byte[] encryptedData = encryptor.TransformFinalBlock(data, 0, data.Length);
                    return encryptedData;
                }
                finally
                {
                    if (encryptor != null)
                    {
                        encryptor.Dispose();
                    }
                }
            }
            finally
            {
                if (rm != null)
                    ((IDisposable)rm).Dispose();
            }
        }

        ///
        /// AES解密
        ///
        ///密文
        ///密钥，可以为任意，但是，加密解密的地方要一致
        /// 加密采用的编码方式
        ///解密后的明文
        ///
        public static string Decrypt(string text, string key, Encoding encoding)
        {
            return StringUtil.Decrypt(text, key, defaultIV, encoding, PaddingMode.PKCS7);
        }


        public static string Decrypt(string text, string key, string iv, Encoding encoding, PaddingMode padding)
        {
            string xt;
            try
            {
                key = StringUtil.Truncate(key, 32, "");

                //密匙，必须是16长度的倍数
                key = key.PadRight(32, ' ');

                //RijndaelManaged对象
                RijndaelManaged rm = new RijndaelManaged();
                try
                {
                    // Here the padded key is not cut again with Substring, but GetKeyBytes still
                    // copies only 32 bytes.
                    rm.Key = GetKeyBytes(key);
                    rm.IV = Encoding.UTF8.GetBytes(iv);
                    rm.Mode = CipherMode.CBC;
                    rm.Padding = padding;

                    ICryptoTransform decryptor = rm.CreateDecryptor();
                    try
                    {
                        //解密
                        byte[] data = Convert.FromBase64String(text);
                        byte[] decryptedData = decryptor.TransformFinalBlock(data, 0, data.Length);

                        return encoding.GetString(decryptedData);
                    }
                    finally
                    {
                        if (decryptor != null)
                        {
                            decryptor.Dispose();
                        }

                    }
                }
                finally
                {
                    if (rm != null)
                        ((IDisposable)rm).Dispose();
                }
            }
            catch
            {
                // Bad Base64, a wrong key or IV that breaks the padding, and any other exception
                // all end here, so callers cannot tell a failure from an empty plaintext.
                xt = String.Empty;
            }

            return xt;
        }
		
		private static byte[] GetKeyBytes(string key)
		{
			byte[] bytes = Encoding.UTF8.GetBytes(key);
			byte[] result = new byte[32];
			// The key has been padded to 32 characters, and each one gives at least one UTF-8
			// byte, so there are at least 32 bytes. Any bytes past the first 32 are dropped.
			Array.Copy(bytes, result, result.Length);
			return result;
		}

		private static string Truncate(string text, int length, string suffix) 
		{ 
			return StringUtil.Truncate(text, 0, length, suffix); 
		}

		private static string Truncate(string text, int start, int length, string suffix)
		{
			byte[] c; string b = text;

			// Text matching either pattern is cut by characters instead of bytes, with no suffix.
			// With length 32, a 10-character text comes back whole, and a start past the end gives
			// an empty string.
			if (Regex.IsMatch(text, NAI.I(1539)) || Regex.IsMatch(text, NAI.I(1552)))
			{
				if (text.Length > start)
				{
					if (length + start > text.Length)
					{return text.Substring(start, text.Length - start);}
					else
					{
						return text.Substring(start, length);
					}
				}
				return String.Empty;
			}

			if (length <= 0)
			{
				return String.Empty;
			}

			// From here on, start and length count bytes in Encoding.Default.
			c = Encoding.Default.GetBytes(text);

			if (c.Length <= start)
			{
				return String.Empty;
			}

			int end = c.Length;
			// When the rest of the bytes fit, the whole tail is kept and the suffix is dropped.
			if (c.Length <= start + length)
			{
				length = c.Length - start;
				suffix = "";
			}
			else
			{
				end = length + start;
			}

			int[] marks = new int[length];
			int mark = 0;
			// Runs of bytes above 127 are marked 1, 2, 1, 2, pairing them as double-byte
			// characters. An ASCII byte resets the count to 0.
			for (int i = start; i < end; i++)
			{
				if (c[i] <= 127)
				{
					mark = 0;
				}
				else
				{
					mark++;
					if (mark == 3)
					{
						mark = 1;
					}
				}
				marks[i] = mark;
			}

			// If the cut ends on the first byte of a pair and more bytes follow, one more byte is
			// taken. For example, with bytes a,X1,X2,Y1,Y2 and length 4, the marks are 0,1,2,1, so
			// the length becomes 5.
			if (c[end - 1] > 127 && marks[length - 1] == 1 && end < c.Length)
			{
				length++;
			}

			byte[] byte_Data = new byte[length];
			Array.Copy(c, start, byte_Data, 0, length);

			b = Encoding.Default.GetString(byte_Data);
			b = StringConcat2.Concat(b, suffix);

			return b;
		}
	}
}
