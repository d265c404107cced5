/*
 * Extension methods that copy collections into new arrays sized to their current Count.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Syromex.AppFramework.Common
{
    //CollectionHelper
    public static class CollectionHelper
    {
        public static T[] ToArray <T> (this ICollection This) 
        {
            // Locking SyncRoot keeps code that locks the same root from changing the collection
            // between reading Count and CopyTo.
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
            string[] dest = new string[This.Count];
            This.CopyTo(dest, 0);
            return dest;
        }
    }
}
