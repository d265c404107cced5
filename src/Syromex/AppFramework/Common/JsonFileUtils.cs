/*
 * Reads and writes JSON documents as Newtonsoft JContainer trees, kept either as plain text or as
 * a four-character marker followed by AES ciphertext or Base64. Save serializes the tree with
 * fixed date settings and writes the marker for the chosen algorithm. Load reads the first four
 * characters, picks the matching decoding and hands the recovered text to Parse. Both directions
 * use the same static key, so AES files written with this class's key decrypt here.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Text;

namespace Syromex.AppFramework.Common
{
    public static class JsonFileUtils
    {
        /// <summary>
        /// The AES key is the MD5 hash of this string, computed once when the class is first used.
        /// </summary>
        private const string keySource = "<JSON_FILE_KEY>";
        /// <summary>
        /// Markers are compared as exact four-character strings; valid JSON never starts with this
        /// control character, so plain JSON reaches the default branch.
        /// </summary>
        private const string SAEMAGIC = "SAE\u0001";
        private const string BASE64MAGIC = "B64\u0001";

        public static JContainer Parse(string jsonStr)
        {
            // DateParseHandling.None keeps date-like strings as strings, so they round-trip
            // unchanged; a top-level scalar such as 5 is not a JContainer, and the cast throws.
            return (JContainer)JsonConvert.DeserializeObject(jsonStr, new JsonSerializerSettings()
            {
                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                DateFormatHandling = DateFormatHandling.IsoDateFormat,
                DateParseHandling = DateParseHandling.None,
            });
        }

        private static readonly string key = HashHelper.ComputeMD5(keySource, Encoding.UTF8);

        public static JContainer Load(Stream stream, Encoding encoding)
        {
            using (StreamReader sr = new StreamReader(stream, encoding))
            {
                // The reader skips a byte-order mark before these four characters, so a BOM
                // written by Save does not hide the marker.
                char[] magic = new char[4];
                // A stream yielding fewer than four characters, such as an empty file, skips every
                // branch and returns null.
                if (sr.Read(magic, 0, 4) == 4)
                {
                    string magicStr = new string(magic);
                    switch (magicStr)
                    {
                        case SAEMAGIC:
                            string cipher = sr.ReadToEnd();
                            string nakedXml = EncryptHelper.AES_Decrypt(cipher, key, encoding);
                            return Parse(nakedXml);
                        case BASE64MAGIC:
                            string b64 = sr.ReadToEnd();
                            string nakedJson = encoding.GetString(Convert.FromBase64String(b64));
                            return Parse(nakedJson);
                        default:
                            // With no marker, the four characters already consumed are put back in
                            // front of the rest, e.g. "{\"a\"" + ":1}".
                            string fileContent = magicStr + sr.ReadToEnd();
                            return Parse(fileContent);
                    }
                }
            }

            return null;
        }

        public static JContainer Load(string fileName, Encoding encoding)
        {
            using (Stream stream = File.OpenRead(fileName))
                return Load(stream, encoding);
        }

        public static void Save(JContainer node, string filePath, Encoding encoding, FileEncryptAlgorithm encryptAlgorithm)
        {
            FileInfo fi = new FileInfo(filePath);
            if (!fi.Directory.Exists)
                fi.Directory.Create();

            using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.Read, 4096))
                Save(node, fileStream, encoding, encryptAlgorithm);
            // This is set after the using block has closed the stream, so the final flush cannot
            // overwrite the timestamp.
            fi.LastWriteTime = OnlineDateTime.Now;
        }
        public static void Save(JContainer node, Stream stream, Encoding encoding, FileEncryptAlgorithm encryptAlgorithm)
        {
            // Disposing the writer also closes the caller's stream.
            using (StreamWriter sw = new StreamWriter(stream, encoding))
            {
                string jsonStr = JsonConvert.SerializeObject(node, new JsonSerializerSettings()
                {
                    DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                    DateFormatHandling = DateFormatHandling.IsoDateFormat,
                    DateParseHandling = DateParseHandling.None,
                    Formatting = Formatting.Indented,
                });
                switch (encryptAlgorithm)
                {
                    case FileEncryptAlgorithm.None:
                        {
                            sw.Write(jsonStr);
                            break;
                        }
                    case FileEncryptAlgorithm.AES:
                        {
                            sw.Write(SAEMAGIC);
                            sw.Write(EncryptHelper.AES_Encrypt(jsonStr, key, encoding));
                            break;
                        }
                    case FileEncryptAlgorithm.Base64:
                        {
                            sw.Write(BASE64MAGIC);
                            sw.Write(Convert.ToBase64String(encoding.GetBytes(jsonStr)));
                            break;
                        }
                    default:
                        // Nothing is written for an unknown algorithm, but the file overload has
                        // already truncated the target.
                        throw new NotSupportedException("Not support Algorithm " + (int)encryptAlgorithm);
                }
            }
        }
    }
}
