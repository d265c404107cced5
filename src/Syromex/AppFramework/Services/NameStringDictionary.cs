/*
 * Exposes a string-to-string dictionary through INameStringDictionary, passing its non-generic
 * members straight to the generic dictionary.
 */
using System.Collections;
using System.Collections.Generic;

namespace Syromex.AppFramework.Services
{
    /// <summary>
    /// Localised strings keyed by language id.
    /// </summary>
    internal class NameStringDictionary : Dictionary<string, string>, INameStringDictionary
    {
        /// <summary>
        /// Explicit implementation, so the generic Keys stays visible on the class itself.
        /// </summary>
        ICollection INameStringDictionary.Keys
        {
            get { return Keys; }
        }

        ICollection INameStringDictionary.Values
        {
            get { return Values; }
        }

        public bool Contains(string key)
        {
            return ContainsKey(key);
        }
    }
}
