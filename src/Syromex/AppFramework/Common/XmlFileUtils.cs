/*
 * Reads and writes XmlDocument files in the same three forms as the JSON helper: plain XML, a
 * marker plus AES ciphertext, or a marker plus Base64. The markers match the JSON helper's, but
 * the AES key is hashed from a different source string, so encrypted files of one kind do not
 * decrypt as the other. Load strips the marker and passes the text to Parse, and Save writes the
 * marker and the encoded OuterXml.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Syromex.AppFramework.Common
{
	public static class XmlFileUtils
	{
        private const string keySource = "<XML_FILE_KEY>";
        private const string SAEMAGIC = "SAE\u0001";
        private const string BASE64MAGIC = "B64\u0001";

        public static XmlDocument Parse(string xmlStr)
		{
			XmlDocument config = new XmlDocument();
			// With no resolver, DTDs and external entities named in the text are not fetched.
			config.XmlResolver = null;
			config.LoadXml(xmlStr);
			return config;
		}
        private static readonly string key = HashHelper.ComputeMD5(keySource, Encoding.UTF8);

        public static XmlDocument Load(Stream stream, Encoding encoding)
		{
			using (StreamReader sr = new StreamReader(stream, encoding))
			{
				char[] magic = new char[4];
				// Fewer than four characters returns null; otherwise the branches mirror the JSON
				// loader.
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
							string fileContent = magicStr + sr.ReadToEnd();
							return Parse(fileContent);
					}
				}
			}

			return null;
		}
        public static XmlDocument Load(string fileName, Encoding encoding)
		{
			using (Stream stream = File.OpenRead(fileName))
				return Load(stream, encoding);
		}
        public static void Save(XmlDocument node, string filePath, Encoding encoding, FileEncryptAlgorithm encryptAlgorithm)
		{
			FileInfo fi = new FileInfo(filePath);
			if (!fi.Directory.Exists)
				fi.Directory.Create();

			// Unlike the JSON save, this leaves the last-write time as the file system sets it.
			using (FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite, 4096))
			{
				fileStream.Seek(0, SeekOrigin.Begin);
				Save(node, fileStream, encoding, encryptAlgorithm);
			}
		}
        public static void Save(XmlDocument node, Stream stream, Encoding encoding, FileEncryptAlgorithm encryptAlgorithm)
		{
			using (StreamWriter sw = new StreamWriter(stream, encoding))
			{
				string nakedXml = node.OuterXml;
				switch (encryptAlgorithm)
				{
					case FileEncryptAlgorithm.None:
						{
							sw.Write(nakedXml);
							break;
						}
					case FileEncryptAlgorithm.AES:
						{
							try
							{
								string cipher = EncryptHelper.AES_Encrypt(nakedXml, key, encoding);
								sw.Write(SAEMAGIC);
								sw.Write(cipher);
							}
							catch (InvalidOperationException)
							{
								sw.Write(nakedXml);
							}

							break;
						}
					case FileEncryptAlgorithm.Base64:
						{
							sw.Write(BASE64MAGIC);
							sw.Write(Convert.ToBase64String(encoding.GetBytes(nakedXml)));
							break;
						}
					default:
						throw new NotSupportedException("Not support Algorithm " + (int)encryptAlgorithm);
				}
			}
		}
	}
}
