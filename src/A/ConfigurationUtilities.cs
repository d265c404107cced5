using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace A
{
    // Static Methods for Reading Configuration Settings from any XML file
    //-----------------------------------------------------------------------
    public static class ConfigurationUtilities
    {
        private const string Key = "REPLACE_WITH_KEY";
        private static Dictionary<string, string> settingNames;
        static ConfigurationUtilities()
        {
            // Lookup uses the lower-cased setting name, so only lower-case keys here can ever
            // match. Two names map to the same target, so a file holding both makes Add throw on
            // the second.
            settingNames = new Dictionary<string, string>() {
                { NAI.I(469), NAI.I(476) },
                { NAI.I(487), NAI.I(476) },
                { NAI.I(494), NAI.I(501) },
                { NAI.I(512), NAI.I(519) },
                { NAI.I(530), NAI.I(537) },
                { NAI.I(548), NAI.I(555) },
                { NAI.I(566), NAI.I(573) },
                { NAI.I(584), NAI.I(591) },
                { NAI.I(602), NAI.I(609) },
                { NAI.I(620), NAI.I(627) },
                { NAI.I(638), NAI.I(645) },
                { NAI.I(656), NAI.I(663) }
            };
        }
        public static Dictionary<string, string> ReadSettings(string path)
        {
            var settings = new Dictionary<string, string>();
            if (File.Exists(path))
            {
                try
                {
                    var document = new XmlDocument();
                    document.XmlResolver = null;
                    document.Load(path);
                    var settingsNode = document.SelectSingleNode(NAI.I(300));
                    if (settingsNode != null)
                    {
                        IEnumerator enumerator = settingsNode.ChildNodes.GetEnumerator();
                        try
                        {
                            while (enumerator.MoveNext())
                            {
                                XmlNode settingNode = XmlNodeCast.Cast(enumerator.Current);
                                var valueNode = settingNode.SelectSingleNode(NAI.I(332));
                                if (valueNode == null)
                                {
                                    continue;
                                }

                                // An empty value element has no FirstChild, and a missing name
                                // attribute gives null. Either one throws, and the catch below
                                // ends the read with the entries added so far.
                                var value = valueNode.FirstChild.InnerText;
                                var decodedValue = ConfigurationUtilities.DecodeValue(value);
                                var name = settingNode.Attributes[NAI.I(323)].Value;
                                // The decoded value only decides whether the entry is kept. The
                                // value stored is the undecoded text.
                                if (string.IsNullOrEmpty(decodedValue))
                                {
                                    continue;
                                }

                                if (decodedValue.ToLower().Contains(NAI.I(381)))
                                {
                                    continue;
                                }

                                if (string.IsNullOrEmpty(name))
                                {
                                    continue;
                                }

                                if (settingNames.ContainsKey(name.ToLower()))
                                {
                                    // Add throws on a duplicate name. That also ends the read
                                    // through the catch below.
                                    settings.Add(settingNames[name.ToLower()], value);
                                    continue;
                                }

                                settings.Add(name, value);
                            }
                        }

                        finally
                        {
                            if (enumerator is IDisposable)
                            {
                                (((IDisposable)(enumerator))).Dispose();
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Malformed XML or any other failure returns the partial dictionary. A missing
                    // file returns an empty one.
                    renmeRen.TraceUtil.Write(exception);
                }
            }

            return settings;
        }
        public static string DecodeValue(string value)
        {
            return ConfigurationUtilities.Decode(value, NAI.I(404));
        }
        // Decoding helpers
        private static string Decode(string value, string key)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }

            if (string.IsNullOrEmpty(key))
            {
                return null;
            }

            int valueLength = value.Length;
            var keyLength = key.Length;
            // Two hex digits make one character, and an odd trailing digit is ignored. The last
            // two characters are not payload: the final one is an XOR mask applied to every
            // payload character.
            var charCount = valueLength / 2;
            var chars = ConfigurationUtilities.HexToChars(value, charCount);
            var blockSize = 0;
            var position = 0;
            var keyIndex = 0;
            // The payload is cut into blocks whose sizes are key characters modulo 10, and each
            // block is reversed in place. The last block is clipped. Example: key "ab" (97, 98)
            // with 12 characters gives a block of 7 and then one of 3, covering positions 0 to 9.
            while (position < charCount - 2)
            {
                blockSize = key[keyIndex % keyLength] % 10;
                if (position + blockSize > charCount - 2)
                {
                    blockSize = charCount - 2 - position;
                }

                ConfigurationUtilities.ReverseBlock(chars, blockSize, position);
                position += blockSize;
                ++keyIndex;
            }

            // With fewer than 4 hex digits charCount is below 2, and these reads throw
            // IndexOutOfRangeException.
            _ = chars[charCount - 2];
            _ = chars[charCount - 1];
            var result = new System.Text.StringBuilder();
            for (var index = 0; index < charCount - 2; ++index)
            {
                // Example: payload 'A' (65), key character 'a' (97) and mask 3 give 65 ^ 97 ^ 3 =
                // 35.
                result.Append((char)(chars[index] ^ key[index % keyLength] ^ chars[charCount - 1]));
            }

            return result.ToString();
        }
        private static void ReverseBlock(char[] chars, int count, int offset)
        {
            // Blocks of 0 or 1 characters need no change.
            if (count < 2)
            {
                return;
            }

            // Swaps ends toward the middle, and an odd middle character stays put. Example:
            // "abcde" with offset 0 and count 5 becomes "edcba".
            for (var index = 0; index < count / 2; ++index)
            {
                var swap = chars[index + offset];
                chars[index + offset] = chars[count - 1 - index + offset];
                chars[count - 1 - index + offset] = swap;
            }
        }
        private static int HexValue(char digit)
        {
            if ((digit < '0') || (digit > '9'))
            {
                if ((digit < 'a') || (digit > 'f'))
                {
                    // Upper and lower case hex letters both map to 10 to 15.
                    if ((digit >= 'A') && (digit <= 'F'))
                    {
                        return digit - 'A' + 10;
                    }

                    return digit;
                }

                return digit - 'a' + 10;
            }

            return digit - '0';
        }
        private static char[] HexToChars(string value, int count)
        {
            char[] chars = CharArrayFactory.Create(count);
            for (var index = 0; index < count; ++index)
            {
                // Conversion stops at the first pair with a character outside '0' to 'f'. Later
                // entries keep what CharArrayFactory.Create returned.
                if ((value[index * 2] < '0') || (value[index * 2] > 'f') || (value[index * 2 + 1] < '0') || (value[index * 2 + 1] > 'f'))
                {
                    return chars;
                }

                // The high digit comes first: "4A" gives (4 << 4) + 10 = 74.
                chars[index] = (char)((ConfigurationUtilities.HexValue(value[index * 2]) << 4) + ConfigurationUtilities.HexValue(value[index * 2 + 1]));
            }
            return chars;
        }
    }
}
