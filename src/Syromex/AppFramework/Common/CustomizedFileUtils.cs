/*
 * Reads a settings XML file to build a map from culture names to order-page URLs, and to look up
 * the home page URL for one language. The URL text in the file is stored encoded and is decoded
 * with DecryptStr. LoadConfigFromCustomerizationXml and GetHomePage both load the file with the
 * XML resolver disabled, find URL elements under Languages, and pass their text to DecryptStr.
 * DecryptStr in turn runs HexToBin, reverses segments with ExChange and applies an XOR pass. Both
 * directions of language lookup share langugeDict: GetLanguageCultureName maps a three-letter key
 * to a culture name, and GetHomePage maps a culture name back to a key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
namespace Syromex.AppFramework.Common
{
    /// <summary>
    /// 应用定制信息
    /// </summary>
    public static class CustomizedFileUtils
    {
        /// <summary>
        /// Key for the two-argument DecryptStr. Each character's code, mod 10, sets the length of
        /// one payload segment, and the same characters are XOR'd into the output.
        /// </summary>
        private const string keySource = "<CUSTOMIZED_FILE_KEY>";

        /// <summary>
        /// 从WsSettings.xml加载客户化信息
        /// </summary>
        /// <param name="fileName">WsSettings.xml文件</param>
        /// <param name="tipsEnable">是否使用支持助手网站</param>
        /// <returns>客户化购买地址</returns>
        public static Dictionary<string, string> LoadConfigFromCustomerizationXml(string fileName, out bool tipsEnable)
        {
            // Stays empty when the file is missing, has no Languages element, or fails before any
            // entry is added.
            Dictionary<string, string> result = new Dictionary<string, string>();
            tipsEnable = false;

            if (File.Exists(fileName))
            {
                try
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, Load does not fetch external DTDs or entities named in the
                    // file.
                    doc.XmlResolver = null;
                    doc.Load(fileName);

                    XmlNode languages = doc.SelectSingleNode("//Languages");
                    if (languages != null)
                    {
                        bool customizeTypeEnable = false;
                        // If AgentSettings or the CustomizeType setting is missing, this chain
                        // throws; the catch below logs it and the method returns the empty
                        // dictionary.
                        XmlNode customizeTypeNode = doc.SelectSingleNode("//AgentSettings").SelectSingleNode("//Setting[@name='CustomizeType']").FirstChild;
                        if (customizeTypeNode != null)
                        {
                           // Any text other than None, compared without case, turns customization
                           // on: Full gives true, none gives false.
                           customizeTypeEnable = !string.Equals(customizeTypeNode.InnerText, "None", StringComparison.OrdinalIgnoreCase);
                        }

                        XmlNode tipsEnableNode = doc.SelectSingleNode("//Languages").SelectSingleNode("//Setting[@name='TipsEnable']").FirstChild;
                        if (tipsEnableNode != null)
                        {
                            // Only the exact text 1 enables tips; 0, true or a missing value leave
                            // it false.
                            tipsEnable = string.Equals(tipsEnableNode.InnerText, "1", StringComparison.OrdinalIgnoreCase);
                        }

                        // Each child of Languages needs a name attribute and may hold an OrderPage
                        // URL anywhere below it.
                        foreach (XmlNode node in languages.ChildNodes)
                        {
                            XmlNode url = node.SelectSingleNode(".//URL[@name='OrderPage']");
                            if (url != null)
                            {
                                // The decoded text is used only for the checks below; the
                                // dictionary stores the raw encoded text.
                                string urlValue = url.FirstChild.InnerText;
                                string urlDeStr = DecryptStr(urlValue);
                                // A child with no name attribute throws here; the catch logs it
                                // and the loop ends with the entries collected so far.
                                string languageKey = node.Attributes["name"].Value;
                                if (!string.IsNullOrEmpty(urlDeStr))
                                {
                                    // 自定义的版本显示自定义的购买页面，Syromex版本根据客户化类型判断
                                    if (urlDeStr.IndexOf("Syromex", StringComparison.OrdinalIgnoreCase) == -1 || customizeTypeEnable)
                                    {
                                        if (!string.IsNullOrEmpty(languageKey))
                                        {
                                            string language = GetLanguageCultureName(languageKey);
                                            // Keys are culture names, so two language keys that
                                            // map to one culture make Add throw on the second. For
                                            // example, eng and enu both give en-US. The catch then
                                            // ends the loop.
                                            result.Add(language, urlValue);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors are logged, not rethrown, so the caller gets the dictionary built up
                    // to the failure.
                    Loger.Write(ex);
                }
            }

            return result;
        }
        /// <summary>
        /// Returns the decoded HomePage URL for a culture name such as fr-FR. It returns an empty
        /// string when the file is missing, no element matches or any step throws, and null when
        /// the URL text is empty.
        /// </summary>
        public static string GetHomePage(string filePath, string language)
        {
            if (File.Exists(filePath))
            {
                try
                {
                    // A null or unknown culture falls back to the eng entry.
                    string lang = "eng";
                    // Reverse lookup: the first key whose culture equals the argument wins. For
                    // example, de-DE gives deu, and en-US matches both eng and enu.
                    foreach (KeyValuePair<string, string> item in langugeDict)
                    {
                        if (string.Equals(item.Value, language, StringComparison.OrdinalIgnoreCase))
                        {
                            lang = item.Key;
                            break;
                        }
                    }
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(filePath);
                    // The key is upper-cased, so Language elements must be named like ENG or FRA.
                    XmlNode homePageUrl = doc.SelectSingleNode(string.Format("//Languages//Language[@name='{0}']//URL[@name='HomePage']", lang.ToUpper()));
                    if (homePageUrl != null)
                    {
                        string urlValue = homePageUrl.FirstChild.InnerText;
                        string urlDeStr = DecryptStr(urlValue);
                        return urlDeStr;
                    }
                }
                catch
                {
                }
            }

            return string.Empty;
        }

        public static string DecryptStr(string szDst)
        {
            return DecryptStr(szDst, keySource);
        }
        /// <summary>
        /// The key is lower-cased before lookup, so CHS and chs both give zh-CN. Unknown keys come
        /// back unchanged, and a null key throws.
        /// </summary>
        public static string GetLanguageCultureName(string iso639xValue)
        {
            string culture;
            if (langugeDict.TryGetValue(iso639xValue.ToLower(), out culture))
                return culture;

            return iso639xValue;
        }
        /// <summary>
        /// Decodes hex text into ntmp chars. The first ntmp-2 chars are the payload; the last two
        /// give the result length and an XOR mask. Empty text or an empty key returns null.
        /// </summary>
        private static string DecryptStr(string szDst, string key)
        {
            if (string.IsNullOrEmpty(szDst) || string.IsNullOrEmpty(key))
            {
                return null;
            }

            int nLength = szDst.Length;
            int keylength = key.Length;

            // Two hex digits make one char, and an odd trailing digit is ignored. For example, 24
            // digits give ntmp 12: 10 payload chars and 2 trailer chars.
            int ntmp = nLength / 2;
            char[] pTmp = HexToBin(szDst, ntmp);

            int nsub = 0;
            int n = 0;
            int nkeyindex = 0;

            // Walks the payload in consecutive segments, each as long as the next key character's
            // code mod 10, and reverses each one in place. The last segment is clipped to end at
            // ntmp-2. A length of 0 leaves n unchanged and moves on to the next key character.
            while (n < ntmp - 2)
            {
                nsub = (int)key[nkeyindex % keylength] % 10;
                if (n + nsub > ntmp - 2)
                {
                    nsub = ntmp - 2 - n;
                }
                ExChange(pTmp, nsub, n);
                n += nsub;
                nkeyindex++;
            }

            // The length is high*255 + low from the trailer, so trailer chars 0 and 7 give 7. A
            // length above ntmp-2 makes Substring throw.
            int nDstLength = (int)pTmp[ntmp - 2] * 255 + (int)pTmp[ntmp - 1];
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < ntmp - 2; ++i)
            {
                // Each payload char is XOR'd with the key char at the same position and with the
                // last trailer char, which is also the low part of the length.
                sb.Append((char)(pTmp[i] ^ key[i % keylength] ^ pTmp[ntmp - 1]));
            }
            string result = sb.ToString().Substring(0, nDstLength);
            return result;
        }

        /// <summary>
        /// Reverses the nSize chars that start at index, so abcde with nSize 3 and index 1 becomes
        /// adcbe. Sizes below 2 change nothing, and applying it twice restores the input.
        /// </summary>
        private static void ExChange(char[] pCh, int nSize, int index)
        {
            if (nSize >= 2)
            {
                for (int i = 0; i < nSize / 2; i++)
                {
                    char ch = pCh[i + index];
                    pCh[i + index] = pCh[nSize - 1 - i + index];
                    pCh[nSize - 1 - i + index] = ch;
                }
            }
        }

        /// <summary>
        /// Maps a hex digit of either case to 0-15; any other char returns its own code.
        /// </summary>
        private static int Convert(char ch)
        {
            if ('a' <= ch && ch <= 'f')
            {
                return (int)(ch - 'a' + 10);
            }
            if ('A' <= ch && ch <= 'F')
            {
                return (int)(ch - 'A' + 10);
            }
            if ('0' <= ch && ch <= '9')
            {
                return (int)(ch - '0');
            }

            return (int)ch;
        }
        /// <summary>
        /// Builds each char from a pair of hex digits, high digit first, so 4f gives 79. On the
        /// first pair with a char outside '0'..'f' in char order it stops, leaving the rest as
        /// '\0'.
        /// </summary>
        private static char[] HexToBin(string szSrc, int ntmp)
        {

            char[] pBin = new char[ntmp];
            for (int j = 0; j < ntmp; ++j)
            {
                if (szSrc[j * 2] < '0' || szSrc[j * 2] > 'f' ||
                    szSrc[j * 2 + 1] < '0' || szSrc[j * 2 + 1] > 'f')
                {
                    break;
                }
                else
                {
                    pBin[j] = (char)((Convert(szSrc[j * 2]) << 4) + Convert(szSrc[j * 2 + 1]));
                }
            }
            return pBin;
        }

        /// <summary>
        /// Lower-case three-letter language keys mapped to culture names. GetLanguageCultureName
        /// reads it forward and GetHomePage reads it in reverse.
        /// </summary>
        private static Dictionary<string, string> langugeDict = new Dictionary<string, string>() {
            { "eng","en-US" },
            { "enu", "en-US" },
            { "chs", "zh-CN" },
            { "cht", "zh-TW" },
            { "fra", "fr-FR" },
            { "deu", "de-DE" },
            { "ita", "it-IT" },
            { "jpn", "ja-JP" },
            { "ptg", "pt-PT" },
            { "esn", "es-ES" },
            { "rus", "ru-RU" },
            { "nld", "nl-NL" },
            { "ara", "ar-SA" },
            { "aru", "ar-AE" },
        };
    }
}
