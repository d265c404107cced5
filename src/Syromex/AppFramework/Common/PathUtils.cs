/*
 * Static helpers for comparing two paths, joining up to five path segments, testing and replacing
 * characters the platform rejects in file names or paths, and creating an empty, uniquely named
 * file. The Combine overloads nest System.IO.Path.Combine from left to right. Both Replace methods
 * copy the input one character at a time and use CharInArray to test each character against the
 * platform's invalid-character set, so the output is always as long as the input.
 */
using System;
using System.Text;
using System.IO;

namespace Syromex.AppFramework.Common
{
    public static class PathUtils
    {
        /// <summary>
        /// Two non-empty paths are equal if they match case-insensitively, or if one is exactly one
        /// character longer, ends with the directory separator, and its leading part matches the
        /// shorter path. For example, on Windows "C:\Data\" and "C:\Data" give lenDiff 1 and a
        /// trailing '\', so the first 7 characters are compared and the method returns true. A null
        /// or empty argument, including two empty strings, returns false.
        /// </summary>
        public static bool PathEqual(string path1, string path2)
        {
            if (!string.IsNullOrEmpty(path1) && !string.IsNullOrEmpty(path2))
            {
                if (string.Equals(path1, path2, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
                else
                {
                    int lenDiff = path1.Length - path2.Length;
                    // A positive difference of one means path1 is the longer one and must carry
                    // the trailing separator. The -1 branch is the mirror case for path2.
                    if (lenDiff == 1)
                    {
                        if (path1[path1.Length - 1] == System.IO.Path.DirectorySeparatorChar)
                        {
                            // This prefix comparison uses string.Compare without an ignore-case
                            // flag, so case matters here, unlike the full-string check above.
                            return (string.Compare(path1, 0, path2, 0, path2.Length) == 0);
                        }

                    }
                    else if (lenDiff == -1)
                    {
                        if (path2[path2.Length - 1] == System.IO.Path.DirectorySeparatorChar)
                        {
                            return (string.Compare(path1, 0, path2, 0, path1.Length) == 0);
                        }
                    }
                }
            }

            return false;
        }

        public static string Combine(string path1, string path2)
        {
            return System.IO.Path.Combine(path1, path2);
        }

        /// <summary>
        /// Each call combines the result so far with the next segment. Path.Combine drops
        /// everything before a rooted segment, so a rooted path3 replaces path1 and path2.
        /// </summary>
        public static string Combine(string path1, string path2, string path3)
        {
            return System.IO.Path.Combine(System.IO.Path.Combine(path1, path2), path3);
        }

        public static string Combine(string path1, string path2, string path3, string path4)
        {
            return System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(path1, path2), path3), path4);
        }

        public static string Combine(string path1, string path2, string path3, string path4, string path5)
        {
            return System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.Combine(path1, path2), path3), path4), path5);
        }

        /// <summary>
        /// 判断windows文件是否包含非法字符
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool IsInvalidFileName(string fileName)
        {
            // A null name counts as invalid, so callers can use a false result as a go-ahead
            // without a separate null check.
            return fileName == null || fileName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0;
        }

        /// <summary>
        /// 将windows文件中的非法字符替换
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="replaceChar"></param>
        /// <returns></returns>
        public static string ReplaceFileNameInvalidChars(string fileName, char replaceChar)
        {
            // Null gives an empty string instead of throwing.
            if (fileName == null) return string.Empty;

            StringBuilder sb = new StringBuilder(fileName.Length);
            char[] illegalChars = System.IO.Path.GetInvalidFileNameChars();

            for (int i = 0; i < fileName.Length; i++)
            {
                char ch = fileName[i];
                if (CharInArray(ch, illegalChars))
                {
                    sb.Append(replaceChar);
                }
                else
                {
                    sb.Append(ch);
                }
            }

            return sb.ToString();
        }

        public static string ReplaceFileNameInvalidChars(string fileName)
        {
            // The default replacement is a space.
            return ReplaceFileNameInvalidChars(fileName, ' ');
        }

        public static string ReplacePathInvalidChars(string filePath, char replaceChar)
        {
            if (filePath == null) return string.Empty;

            StringBuilder sb = new StringBuilder(filePath.Length);
            // This uses the path-invalid set, not the file-name set, so characters that are legal
            // in a path but not in a single name stay unchanged.
            char[] illegalChars = System.IO.Path.GetInvalidPathChars();

            for (int i = 0; i < filePath.Length; i++)
            {
                char ch = filePath[i];
                if (CharInArray(ch, illegalChars))
                {
                    sb.Append(replaceChar);
                }
                else
                {
                    sb.Append(ch);
                }

            }

            return sb.ToString();

        }

        /// <summary>
        /// Linear scan. The arrays come from the framework and are short, so a lookup structure
        /// would not pay off.
        /// </summary>
        private static bool CharInArray(char ch, char[] array)
        {
            foreach (char c in array)
            {
                if (ch == c)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Creates a zero-length file named prefix + new GUID + extension in the given directory,
        /// or in the system temp folder when the directory is null or empty. The directory is
        /// created if it is missing. For example, prefix "img" and extension "png" give
        /// &lt;dir&gt;\img&lt;guid&gt;.png. The file is created, overwriting any file at that path,
        /// and closed at once, so the caller gets a path it can open.
        /// </summary>
        public static string GetTempFileName(string prefix, string extension, string directory)
        {
            string filePath = string.Empty;
            if (string.IsNullOrEmpty(directory))
            {
                directory = System.IO.Path.GetTempPath();
            }

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            //生成文件路径
            filePath = prefix + Guid.NewGuid().ToString();
            // The GUID string has no dot, so ChangeExtension appends "." plus the extension,
            // adding the dot when the extension lacks one. A null extension leaves no extension at
            // all.
            filePath = System.IO.Path.ChangeExtension(filePath, extension);
            filePath = System.IO.Path.Combine(directory, filePath);

            using (FileStream fs = new FileInfo(filePath).Create())
            {
                fs.Close();
            }

            return filePath;
        }


    }
}
