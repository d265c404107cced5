/*
 * Static path and file-name helpers that share no state. They provide a loose same-directory
 * comparison, Path.Combine chains for two to five parts, detection and replacement of characters
 * the platform rejects in file names or paths, and creation of an empty, uniquely named file. Both
 * replacement methods check each character against the array from Path.GetInvalidFileNameChars or
 * GetInvalidPathChars through the private ContainsChar helper.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace A
{
    public static class PathHelper
    {
        public static bool IsSameDirectory(string firstPath, string secondPath)
        {
            // A null or empty value on either side returns false, even when both are empty.
            if (string.IsNullOrEmpty(firstPath))
            {
                return false;
            }

            if (string.IsNullOrEmpty(secondPath))
            {
                return false;
            }

            if (string.Equals(firstPath, secondPath, StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }

            // Paths that are not equal can still match only when one is exactly one character
            // longer, ends in a backslash and otherwise equals the other. Example: "C:\Data\"
            // against "c:\data" gives iLen 1 and a trailing '\', and the first 7 characters
            // compare equal, so the result is true. No other normalization is done, so forward
            // slashes or "." segments return false.
            int iLen = firstPath.Length - secondPath.Length;

            if (iLen == 1)
            {
                if (firstPath[firstPath.Length - 1] != '\\')
                {
                    return false;
                }

                // Compares only the first secondPath.Length characters of each string, which
                // leaves out the trailing backslash.
                return string.Compare(firstPath, 0, secondPath, 0, secondPath.Length, StringComparison.CurrentCultureIgnoreCase) == 0;
            }

            if (iLen == -1)
            {
                if (secondPath[secondPath.Length - 1] != '\\')
                {
                    return false;
                }

                // Mirror of the case above, with the second path as the longer one.
                return string.Compare(firstPath, 0, secondPath, 0, firstPath.Length, StringComparison.CurrentCultureIgnoreCase) == 0;
            }

            return false;
        }


        public static string CombinePath(string path1, string path2)
        {
            return Path.Combine(path1, path2);
        }


        public static string CombinePath(string path1, string path2, string path3)
        {
            // Each nested Path.Combine keeps its rule that a rooted later part discards the
            // earlier ones, so CombinePath(a, C:\x, y) gives C:\x\y.
            return Path.Combine(Path.Combine(path1, path2), path3);
        }


        public static string CombinePath(string path1, string path2, string path3, string path4)
        {
            return Path.Combine(Path.Combine(Path.Combine(path1, path2), path3), path4);
        }


        public static string CombinePath(string path1, string path2, string path3, string path4, string path5)
        {
            return Path.Combine(Path.Combine(Path.Combine(Path.Combine(path1, path2), path3), path4), path5);
        }


        public static bool ContainsInvalidFileNameChars(string fileName)
        {
            // Null is reported as containing invalid characters.
            if (fileName == null)
            {
                return true;
            }

            return fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0;
        }


        public static string ReplaceInvalidFileNameChars(string fileName, char replacement)
        {
            if (fileName == null)
            {
                // Null gives an empty string instead of throwing. Otherwise each invalid character
                // is replaced one for one, so the length is unchanged: "a:b?" with '_' becomes
                // "a_b_" on Windows.
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder(fileName.Length);

            char[] chrInvalidFileNameChars = Path.GetInvalidFileNameChars();

            for (int i = 0; i < fileName.Length; i++)
            {
                char chrTmp = fileName[i];

                if (!ContainsChar(chrTmp, chrInvalidFileNameChars))
                {
                    builder.Append(chrTmp);
                }
                else
                {
                    builder.Append(replacement);
                }
            }

            return builder.ToString();
        }


        public static string ReplaceInvalidFileNameChars(string fileName)
        {
            // The default replacement is a space, so "a:b" becomes "a b" on Windows.
            return ReplaceInvalidFileNameChars(fileName, ' ');
        }


        public static string ReplaceInvalidPathChars(string path, char replacement)
        {
            if ((path == null))
            {
                return string.Empty;
            }

            StringBuilder builder = new StringBuilder(path.Length);
            // The invalid-path set does not include directory separators, so separators pass
            // through unchanged, unlike with the file-name variant.
            char[] chrInvalidPathChars = Path.GetInvalidPathChars();

            for (int i = 0; i < path.Length; i++)
            {
                char chrTmp = path[i];

                if (!ContainsChar(chrTmp, chrInvalidPathChars))
                {
                    builder.Append(chrTmp);
                }
                else
                {
                    builder.Append(replacement);
                }
            }

            return builder.ToString();
        }


        /// <summary>
        /// Linear scan over the invalid-character array, run once for each input character.
        /// </summary>
        private static bool ContainsChar(char value, char[] chars)
        {
            foreach (char chrTmp in chars)
            {
                if (value == chrTmp)
                {
                    return true;
                }
            }

            return false;
        }


        public static string CreateTempFile(string prefix, string extension, string directory)
        {
            string strFilePath = string.Empty;

            // A null or empty directory falls back to the user's temp folder; a missing directory
            // is created along with any missing parents.
            if (string.IsNullOrEmpty(directory))
            {
                directory = Path.GetTempPath();
            }

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            strFilePath = StringConcat2.Concat(prefix, Guid.NewGuid().ToString());
            // Path.ChangeExtension replaces whatever follows the last '.' in the name with the
            // extension, or appends the extension when there is no '.'; a null extension removes
            // any extension instead.
            strFilePath = Path.ChangeExtension(strFilePath, extension);
            strFilePath = Path.Combine(directory, strFilePath);

            // Creating and closing the file means the returned path names an existing empty file;
            // FileInfo.Create overwrites a file that already has that name.
            using (FileStream f = new FileInfo(strFilePath).Create())
            {
                f.Close();
            }

            return strFilePath;
        }
    }
}
