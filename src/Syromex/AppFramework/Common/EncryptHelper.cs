/*
 * Turns arbitrary key strings into 256-bit AES keys, encrypts and decrypts text with AES in CBC
 * mode as Base64, and encrypts and decrypts text with RSA in blocks sized to the key. Both AES
 * directions reduce the key string the same way: GetSubString trims it to 32 bytes or characters,
 * PadRight fills it to 32 characters with spaces, and GetKeyBytes keeps its first 32 UTF-8 bytes.
 * The short AES overloads fall back to the class's default IV and PKCS7 padding. The RSA methods
 * fall back to the two key constants, so text encrypted with the public key is read back with the
 * matching private key.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Syromex.AppFramework.Common
{
    public static class EncryptHelper
    {
        /// <summary>
        /// Default IV for the short AES overloads. Its UTF-8 bytes are used directly, so any
        /// replacement must encode to exactly 16 bytes, the AES block size, or setting IV throws.
        /// </summary>
        private static string defaultEncryptIV = "AreyoumySnowman?";

        /// <summary>
        /// Default key for RSADecrypt, in the XML form read by FromXmlString. It must hold the
        /// private parameters of the pair whose public part is publicRsaKey.
        /// </summary>
        private const string privateRsaKey = @"<RSAKeyValue>PRIVATE_RSA_KEY_PLACEHOLDER</RSAKeyValue>";
        /// <summary>
        /// Default key for RSAEncrypt. It holds only the modulus and exponent, so it can encrypt
        /// but not decrypt.
        /// </summary>
        const string publicRsaKey = @"<RSAKeyValue><Modulus>5m9m14XH3oqLJ8bNGw9e4rGpXpcktv9MSkHSVFVMjHbfv+SJ5v0ubqQxa5YjLN4vc49z7SVju8s0X4gZ6AzZTn06jzWOgyPRV54Q4I0DCYadWW4Ze3e+BOtwgVU1Og3qHKn8vygoj40J6U85Z/PTJu3hN1m75Zr195ju7g9v4Hk=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        #region AES_Encrypt

        /// <summary>
        /// AES加密算法，使用CBC模式加密，PKCS7填充，UTF8编码，16字节的加密向量，固定加密密钥，256位秘钥
        /// 为了和C#兼容，使用24字节或32字节的密钥填充方式为：8 | 16位/三倍(1/3) | 32字符
        /// </summary>
        /// <param name="encryptString">待加密的字符串</param>
        /// <param name="encryptKey">32位的加密密钥</param>
        /// <returns>加密成功返回加密后的字符串，失败返回源串</returns>
        public static string AES_Encrypt(string encryptString, string encryptKey, Encoding encoding)
        {
            // Encryption and decryption must agree on IV and padding; this overload and the short
            // AES_Decrypt both use defaultEncryptIV with PKCS7.
            return AES_Encrypt(encryptString, encryptKey, defaultEncryptIV, encoding, PaddingMode.PKCS7);
        }

        /// <summary>
        /// AES加密算法，使用CBC模式加密，PKCS7填充，UTF8编码，16字节的加密向量，固定加密密钥，256位秘钥
        /// 为了和C#兼容，使用24字节或32字节的密钥填充方式为：8 | 16位/三倍(1/3) | 32字符
        /// </summary>
        /// <param name="encryptString">待加密的字符串</param>
        /// <param name="encryptKey">32位的加密密钥</param>
        /// <param name="encrypIV">16为的加密向量IV</param>
        /// <returns>加密成功返回加密后的字符串，失败返回源串</returns>
        public static string AES_Encrypt(string encryptString, string encryptKey, string encryptIV, Encoding encoding, PaddingMode paddingMode)
        {
            // AES_Decrypt expects exactly this Base64 form.
            return Convert.ToBase64String(AES_EncryptBytes(encryptString, encryptKey, encryptIV, encoding, paddingMode));
        }

        /// <summary>
        /// AES加密算法，使用CBC模式加密，PKCS7填充，UTF8编码，16字节的加密向量，固定加密密钥，256位秘钥
        /// 为了和C#兼容，使用24字节或32字节的密钥填充方式为：8 | 16位/三倍(1/3) | 32字符
        /// </summary>
        /// <param name="encryptString">待加密的字符串</param>
        /// <param name="encryptKey">32位的加密密钥</param>
        /// <returns>加密成功返回加密后的字符串，失败返回源串</returns>
        public static byte[] AES_EncryptBytes(string encryptString, string encryptKey, string encryptIV, Encoding encoding, PaddingMode paddingMode)
        {
            // Cuts the key to at most 32 bytes, or 32 characters when it holds characters in the
            // ranges GetSubString tests. Example: a 40-character ASCII key keeps its first 32
            // characters, and "abc" comes back unchanged. A null key throws in Regex.IsMatch, and
            // nothing here catches it.
            encryptKey = GetSubString(encryptKey, 32, "");
            // Fills short keys with spaces: "abc" becomes "abc" plus 29 spaces, which is 32 UTF-8
            // bytes and so a 256-bit key.
            encryptKey = encryptKey.PadRight(32, ' ');

            using (RijndaelManaged rm = new RijndaelManaged())
            {
                // After padding, the string has at least 32 characters and so at least 32 UTF-8
                // bytes, which GetKeyBytes needs.
                rm.Key = GetKeyBytes(encryptKey.Substring(0, 32));
                rm.IV = Encoding.UTF8.GetBytes(encryptIV);
                rm.Mode = CipherMode.CBC;
                rm.Padding = paddingMode;
                using (ICryptoTransform cTransform = rm.CreateEncryptor())
                {
                    // The caller's encoding turns text into bytes here; AES_Decrypt must be given
                    // the same encoding to get the text back.
                    byte[] toEncryptArray = encoding.GetBytes(encryptString);

                    // Pads and encrypts the whole input in one call. With PKCS7 a full padding
                    // block is always added, so a 16-byte input gives 32 bytes and a 20-byte input
                    // gives 32. With PaddingMode.None the input length must be a multiple of 16.
                    byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                    return resultArray;
                }
            }
        }

        #endregion

        #region AES_Decrypt

        /// <summary>
        /// AES解密算法，使用CBC模式加密，PKCS7填充，UTF8编码，16字节固定解密密钥，无解密向量，256位秘钥
        /// 为了和C#兼容，使用24字节或32字节的密钥填充方式为：8 | 16位/三倍(1/3) | 32字符
        /// </summary>
        /// <param name="decryptString">待解密的字符串</param>
        /// <param name="decryptKey">32位的解密密钥</param>
        /// <returns>解密成功返回解密后的字符串，失败返回源串</returns>
        public static string AES_Decrypt(string decryptString, string decryptKey, Encoding encoding)
        {
            return AES_Decrypt(decryptString, decryptKey, defaultEncryptIV, encoding, PaddingMode.PKCS7);
        }
        /// <summary>
        /// AES解密算法，使用CBC模式加密，PKCS7填充，UTF8编码，16字节的解密向量，固定解密密钥，256位秘钥
        /// 为了和C#兼容，使用24字节或32字节的密钥填充方式为：8 | 16位/三倍(1/3) | 32字符
        /// </summary>
        /// <param name="decryptString">待解密的字符串</param>
        /// <param name="decryptKey">32位的解密密钥</param>
        /// <param name="encrypIV">16为的解密向量IV</param>
        /// <returns>解密成功返回解密后的字符串，失败返回源串</returns>
        public static string AES_Decrypt(string decryptString, string decryptKey, string decryptIV, Encoding encoding, PaddingMode paddingMode)
        {
            // Any failure is caught below and turned into an empty string. This covers a null key,
            // text that is not Base64, an IV of the wrong length, or a wrong key that shows up as
            // invalid padding. Callers cannot tell such a failure from an empty plaintext.
            try
            {
                // Trims and pads the key exactly as AES_EncryptBytes does, so the key strings on
                // both sides must match for the key bytes to match.
                decryptKey = GetSubString(decryptKey, 32, "");
                decryptKey = decryptKey.PadRight(32, ' ');
                using (RijndaelManaged rm = new RijndaelManaged())
                {
                    rm.Key = GetKeyBytes(decryptKey);
                    rm.IV = Encoding.UTF8.GetBytes(decryptIV);
                    rm.Mode = CipherMode.CBC;
                    rm.Padding = paddingMode;

                    using (ICryptoTransform cTransform = rm.CreateDecryptor())
                    {
                        // FromBase64String throws FormatException for text that is not Base64, and
                        // the catch returns an empty string.
                        byte[] toEncryptArray = Convert.FromBase64String(decryptString);

                        byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                        // Decodes with the caller's encoding, which must be the one used to
                        // encrypt.
                        return encoding.GetString(resultArray);
                    }
                }
            }
            catch (Exception ex)
            {
                return string.Empty;
            }
        }
        #endregion


        /// <summary>
        /// Cuts from the start and adds no tail text, so a key is only ever shortened.
        /// </summary>
        private static string GetSubString(string sourceString, int length, string tailString)
        {
            return GetSubString(sourceString, 0, length, tailString);
        }

        /// <summary>
        /// Array.Copy takes exactly 32 bytes, so the key must encode to at least 32 UTF-8 bytes or
        /// it throws ArgumentException. Bytes beyond 32 are dropped, so a multi-byte character at
        /// the end may be cut.
        /// </summary>
        private static byte[] GetKeyBytes(string key)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(key);
            byte[] result = new byte[32];
            Array.Copy(bytes, result, result.Length);
            return result;
        }


        /// <summary>
        /// 按字节截取指定长度的字符串(UTF8)
        /// </summary>
        /// <param name="startIndex">要截取的字节数的前面空过字节的个数</param>
        /// <param name="length">要截取的字节数据长度</param>
        /// <param name="sourceString">要截取的字符串</param>
        /// <param name="tailString">字符串截断后的尾串</param>
        /// <returns>截取后的字符串</returns>
        private static string GetSubString(string sourceString, int startIndex, int length, string tailString)
        {
            string myResult = sourceString;

            // If any character lies in U+0800–U+4E00 or in the Hangul syllables U+AC00–U+D7A3, the
            // string is cut by characters, so startIndex and length count characters here.
            // Example: 40 characters with one Hangul syllable and length 32 give the first 32
            // characters.
            if ((Regex.IsMatch(sourceString, "[\u0800-\u4e00]+")) || (Regex.IsMatch(sourceString, "[\uac00-\ud7a3]+")))
            {
                //如果截取的起始位置超过字符串长度，返回空
                if (startIndex >= sourceString.Length)
                {
                    return string.Empty;
                }

                // Clamps the count to what remains, so a length past the end returns the rest.
                // tailString is not added in this branch.
                return sourceString.Substring(
                    startIndex,
                    length + startIndex > sourceString.Length ? sourceString.Length - startIndex : length);
            }
            else
            {
                // From here the cut counts bytes of Encoding.Default rather than characters. A
                // zero or negative length gives an empty string.
                if (length <= 0)
                {
                    return string.Empty;
                }
                //一个汉字等于两个字符，所以直接用两个字符为单位
                byte[] bytesSource = Encoding.Default.GetBytes(sourceString);

                //如果截取的起始位置超过字符串长度，返回空
                if (bytesSource.Length > startIndex)
                {
                    // endIndex is the exclusive byte end; it stays at the full length unless the
                    // string is longer than the cut.
                    int endIndex = bytesSource.Length;

                    //如果结束位置小于字符串长度
                    if (bytesSource.Length > (startIndex + length))
                    {
                        endIndex = length + startIndex;
                    }
                    else
                    {
                        // The whole remainder fits, so all of it is taken and the tail text is
                        // dropped, since nothing was cut. Example: "abc" with length 32 gives
                        // length 3.
                        length = bytesSource.Length - startIndex;
                        tailString = "";
                    }

                    //将截断和未截断的两部分设别出来
                    int[] anResultFlag = new int[length];
                    // Each byte above 127 raises the flag, which runs 1, 2, 1, 2 through a run of
                    // such bytes. So 1 marks the first byte of a two-byte character and 2 its
                    // second, and an ASCII byte resets the flag to 0.
                    byte byteFlag = 0;
                    for (int i = startIndex; i < endIndex; i++)
                    {
                        //当为汉字或特殊字符的前个字符时
                        if (bytesSource[i] > 127)
                        {
                            byteFlag++;

                            //当byte为3时候制空，可能是一个汉字是占3个字节
                            //汉字大概有30多种，都是占2个字节的
                            if (byteFlag == 3)
                            {
                                byteFlag = 1;
                            }
                        }
                        else
                        {
                            byteFlag = 0;
                        }
                        anResultFlag[i] = byteFlag;
                    }

                    //截取后最后一位为汉字或特殊字符的前一位
                    if ((bytesSource[endIndex - 1] > 127) && (anResultFlag[length - 1] == 1) && (endIndex < bytesSource.Length))
                    {
                        // Extends the cut by one byte when it would end on the first byte of a
                        // two-byte character and more bytes follow. Example: "ab" plus one
                        // two-byte character is 4 bytes; a cut of 3 ends on flag 1, so length
                        // becomes 4 and the character is kept whole.
                        length = length + 1;
                    }
                    byte[] bsResult = new byte[length];

                    //解决截取时候，前面汉字时候出现乱码的问题
                    Array.Copy(bytesSource, startIndex, bsResult, 0, length);
                    myResult = Encoding.Default.GetString(bsResult);

                    // The tail is empty unless the string was actually cut.
                    myResult = myResult + tailString;
                    return myResult;
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        /// <summary> 
        /// RSA的公钥加密 
        /// </summary> 
        /// <param name="publickey">公钥</param> 
        /// <param name="content">需要加密的原始数据</param> 
        /// <returns></returns> 
        public static string RSAEncrypt(string content, string publickey = publicRsaKey)
        {
            using (RSACryptoServiceProvider rsaprovider = new RSACryptoServiceProvider())
            {
                var cipherbytes = new byte[] { };
                byte[] bs = Encoding.UTF8.GetBytes(content);
                // FromXmlString throws CryptographicException for XML that is not a valid key.
                rsaprovider.FromXmlString(publickey);
                // This is the largest plaintext per RSA call with PKCS#1 v1.5 padding. Example: a
                // 1024-bit key gives 128 - 11 = 117 bytes, so 300 bytes go in blocks of 117, 117
                // and 66. That yields three 128-byte ciphertexts joined into 384 bytes.
                int keySize = rsaprovider.KeySize / 8 - 11;
                if (bs.Length <= keySize)
                {
                    cipherbytes = rsaprovider.Encrypt(bs, false);
                }
                else
                {
                    MemoryStream msInput = new MemoryStream(bs);
                    using (MemoryStream msOutput = new MemoryStream())
                    {
                        byte[] temp = new byte[keySize];
                        // Blocks are cut by bytes, not characters, so a multi-byte character may
                        // span two blocks. RSADecrypt joins all decrypted bytes before decoding,
                        // which rebuilds it.
                        int readLen = msInput.Read(temp, 0, keySize);

                        while (readLen > 0)
                        {
                            // Copies only the bytes read, so the last, shorter block carries no
                            // leftovers from the previous one.
                            var output = new byte[readLen];
                            Array.Copy(temp, 0, output, 0, readLen);
                            byte[] cryptoData = rsaprovider.Encrypt(output, false);
                            msOutput.Write(cryptoData, 0, cryptoData.Length);

                            readLen = msInput.Read(temp, 0, keySize);
                        }

                        cipherbytes = msOutput.ToArray();
                    }
                }

                // The ciphertext is a run of blocks, each exactly the modulus size, which is how
                // RSADecrypt splits it again.
                return Convert.ToBase64String(cipherbytes, Base64FormattingOptions.None);

            }
        }

        /// <summary> 
        /// RSA的私钥解密 
        /// </summary> 
        /// <param name="privatekey">私钥</param> 
        /// <param name="content">需要解密的数据</param> 
        /// <returns></returns> 
        public static string RSADecrypt(string content, string privatekey = privateRsaKey)
        {
            using (RSACryptoServiceProvider rsaprovider = new RSACryptoServiceProvider())
            {
                // The XML must carry the private parameters; with only a public key, Decrypt
                // throws CryptographicException.
                rsaprovider.FromXmlString(privatekey);

                // Each ciphertext block is the modulus size, for example 128 bytes for a 1024-bit
                // key, so input of at most that size is treated as one block.
                int keySize = rsaprovider.KeySize / 8;
                byte[] cipherbytes = Convert.FromBase64String(content);
                byte[] bs;
                if (cipherbytes.Length <= keySize)
                {
                    bs = rsaprovider.Decrypt(cipherbytes, false);
                    return Encoding.UTF8.GetString(bs);
                }

                // Longer input is split back at the boundaries RSAEncrypt produced: 384 bytes
                // under a 1024-bit key become three 128-byte blocks.
                MemoryStream msInput = new MemoryStream(cipherbytes);

                using (MemoryStream msOutput = new MemoryStream())
                {
                    byte[] tempdata = new byte[keySize];
                    int readLen = msInput.Read(tempdata, 0, keySize);

                    while (readLen > 0)
                    {
                        var output = new byte[readLen];
                        Array.ConstrainedCopy(tempdata, 0, output, 0, readLen);

                        byte[] cryptoData = rsaprovider.Decrypt(output, false);
                        msOutput.Write(cryptoData, 0, cryptoData.Length);

                        readLen = msInput.Read(tempdata, 0, keySize);
                    }

                    return Encoding.UTF8.GetString(msOutput.ToArray());
                }

            }
        }
    }
}
