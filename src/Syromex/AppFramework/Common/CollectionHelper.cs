/*
 * Extension methods copy collection contents into new arrays: a locked copy for any non-generic
 * ICollection, direct copies for dictionary value collections, and a string conversion for
 * object-valued dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Syromex.AppFramework.Common
{
    //CollectionHelper
    public static class CollectionHelper
    {
        /// <summary>
        /// Holds the collection's SyncRoot lock while sizing and copying, so Count and contents
        /// agree for code that also locks SyncRoot; elements must be assignable to T or CopyTo
        /// throws.
        /// </summary>
        public static T[] ToArray <T> (this ICollection This) 
        {
            lock (This.SyncRoot) 
            {
                T[] dest = new T[This.Count];
                This.CopyTo(dest, 0);
                return dest;
            }
        }


        public static TValue[] ToArray<TKey, TValue>(this Dictionary<TKey, TValue>.ValueCollection This)
        {
            TValue[] dest = new TValue[This.Count];
            This.CopyTo(dest, 0);
            return dest;
        }

        public static string[] ToArray(this Dictionary<string, string>.ValueCollection This)
        {
            string[] dest = new string[This.Count];
            This.CopyTo(dest, 0);
            return dest;
        }

        public static string[] ToArray(this Dictionary<string, object>.ValueCollection This)
        {
            // Each object value is converted to its string form; null values stay null.
            string[] dest = new string[This.Count];
            int i = 0;
            foreach (object value in This)
            {
                dest[i++] = value == null ? null : value.ToString();
            }
            return dest;
        }
    }
}
