/*
 * Builds a Windows-style environment block from a process's environment variables. Each entry is
 * written as key=value followed by a NUL character, entries are sorted by key without regard to
 * case, and the whole list is closed by one extra NUL. The resulting text can then be encoded to
 * bytes, as UTF-16 or in the default ANSI code page, with a size check on the result.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Collections.Specialized;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace Syromex.AppFramework.Common
{
    static class EnvironmentBlock
    {
        public static string GetEnvironmentVariablesString(this ProcessStartInfo This)
        {
            return ToString(This.EnvironmentVariables);
        }


        public static string ToString(StringDictionary sd)
        {
            StringBuilder result = new StringBuilder();
            if (sd.Count > 0)
            {
                string[] keys = new string[sd.Count];
                sd.Keys.CopyTo(keys, 0);
                string[] values = new string[sd.Count];
                sd.Values.CopyTo(values, 0);
                // The values array is reordered in step with the keys, so each pair stays matched;
                // for example, keys {"b","A"} become {"A","b"} and their values swap with them.
                Array.Sort(keys, values, OrdinalCaseInsensitiveComparer.Default);
                for (int i = 0; i < sd.Count; i++)
                {
                    result.Append(keys[i]);
                    result.Append('=');
                    result.Append(values[i]);
                    result.Append('\0');
                }
                // This second NUL ends the block. An empty dictionary yields an empty string with
                // no terminator at all.
                result.Append('\0');
            }
            return result.ToString();
        }

        public static byte[] ToByteArray(StringDictionary sd,bool unicode)
        {
            return ToByteArray(ToString(sd), unicode);
        }

        public static byte[] ToByteArray(string environmentVariables, bool unicode)
        {
            byte[] retval;
            if (unicode)
            {
                retval = Encoding.Unicode.GetBytes(environmentVariables);
            }
            else
            {
                retval = Encoding.Default.GetBytes(environmentVariables);
            }

            if (retval.Length > UInt16.MaxValue)
            {
                // Environment block cannot be larger than MAXUINT16
                throw new InvalidOperationException("EnvironmentBlock Too Long");
            }
            return retval;
        }

        internal class OrdinalCaseInsensitiveComparer : IComparer
        {
            internal static readonly OrdinalCaseInsensitiveComparer Default = new OrdinalCaseInsensitiveComparer();

            /// <summary>
            /// Two strings are compared ordinally by their invariant upper-case forms, so "path"
            /// and "PATH" compare equal. Any other pair of objects falls back to the default
            /// comparer.
            /// </summary>
            public int Compare(Object a, Object b)
            {
                String sa = a as String;
                String sb = b as String;
                if (sa != null && sb != null)
                    return String.CompareOrdinal(sa.ToUpperInvariant(), sb.ToUpperInvariant());
                else
                    return Comparer.Default.Compare(a, b);
            }
        }
    }
}
