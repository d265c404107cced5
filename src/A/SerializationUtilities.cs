using System;
using System.IO;
using System.Text;
using System.Xml;

namespace A
{
    // Static methods for loading and saving XML documents, plain, Base64 encoded or encrypted.
    //-----------------------------------------------------------------------
    public static class SerializationUtilities
    {
        private const string Passphrase = "REPLACE_WITH_PASSPHRASE";
        private const string AesHeader = "SAE\u0001";
        private const string Base64Header = "B64\u0001";
        private static readonly string EncryptionKey = Md5Helper.ComputeHash(NAI.I(227), Encoding.UTF8);
        // Read XML documents
        //--------------------------------
        // Method 1: Read the XML document from a string
        public static XmlDocument ParseXml(string xml)
        {
            // Create the XmlDocument.
            var document = new XmlDocument();
            // Without a resolver the parser does not fetch DTDs or external entities that the text
            // refers to.
            document.XmlResolver = null; // NOSONAR : c#:S2755
            document.LoadXml(xml);
            return document;
        }
        // Method 2: Read the XML document from a stream
        // Params ( stream, encoding ) -> XmlDocument (null if the stream is shorter than the header)
        public static XmlDocument Load(Stream stream, Encoding encoding)
        {
            // Disposing the reader also closes the caller's stream. The reader skips a byte-order
            // mark, so the four characters read next are the first characters of the text.
            using (StreamReader reader = new StreamReader(stream, encoding))
            {
                char[] buffer;
                string header, text;
                XmlDocument document;

                buffer = CharArrayFactory.Create(4);
                if (reader.Read(buffer, 0, 4) != 4)
                {
                    return null;
                }

                header = new string(buffer);

                // The first four characters pick the format. For Base64 and AES they are a prefix
                // and are dropped before decoding.
                if (StringEquality.Compare(header, NAI.I(91)))
                {
                    // Base64
                    text = reader.ReadToEnd();
                    // The bytes are turned back into text with the encoding the caller passed, so
                    // Save and Load must be given the same encoding.
                    text = encoding.GetString(Convert.FromBase64String(text));
                    document = SerializationUtilities.ParseXml(text);
                }
                else if (StringEquality.Compare(header, NAI.I(100)))
                {
                    // AES
                    text = reader.ReadToEnd();
                    text = renmeRen.StringUtil.Decrypt(text, EncryptionKey, encoding);
                    document = SerializationUtilities.ParseXml(text);
                }
                else
                {
                    // With no known prefix, the four characters already read belong to the XML, so
                    // they are put back in front of the rest.
                    text = StringConcat2.Concat(header, reader.ReadToEnd());
                    document = SerializationUtilities.ParseXml(text);
                }

                return document;
            }
        }
        // Method 3: Read the XML document from a file
        // Params ( path, encoding ) -> XmlDocument
        public static XmlDocument Load(string path, Encoding encoding)
        {
            using (Stream stream = File.OpenRead(path))
            {
                return SerializationUtilities.Load(stream, encoding);
            }
        }
        // Save XML documents
        //--------------------------------
        // Method 1: Save XML from an XmlDocument to a file
        // Params ( doc, path, encoding, mode ) ->
        public static void Save(XmlDocument document, string path, Encoding encoding, JPI mode)
        {
            FileInfo file = new FileInfo(path);

            if (!file.Directory.Exists)
            {
                file.Directory.Create();
            }

            // Create overwrites an existing file. It is truncated even if Save then rejects the
            // mode.
            using (FileStream stream = file.Create())
            {
                SerializationUtilities.Save(document, stream, encoding, mode);
            }
        }
        // Method 2: Save XML from an XmlDocument to a stream
        // Params ( doc, stream, encoding, mode ) ->
        public static void Save(XmlDocument document, Stream stream, Encoding encoding, JPI mode)
        {
            // Disposing the writer closes the caller's stream. The prefix and payload are written
            // through the same writer.
            using (TextWriter writer = new StreamWriter(stream, encoding))
            {
                string xml;
                JPI selectedMode;

                xml = document.OuterXml;
                selectedMode = mode;
                switch (selectedMode)
                {
                    case JPI.None:
                        writer.Write(xml);
                        break;

                    case JPI.Base64:
                        writer.Write(NAI.I(91));
                        writer.Write(Convert.ToBase64String(encoding.GetBytes(xml)));
                        break;

                    case JPI.AES:
                        writer.Write(NAI.I(100));
                        writer.Write(renmeRen.StringUtil.Encrypt(xml, SerializationUtilities.EncryptionKey, encoding));
                        break;

                    default:
                        // An unknown mode throws before anything is written.
                        throw new NotSupportedException(StringConcat2.Concat(NAI.I(109), mode.ToString()));
                }
            }
        }
    }
}
