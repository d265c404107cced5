/*
 * String-to-string dictionary shape with untyped Keys and Values collections, an indexer that sets
 * as well as gets, and TryGetValue for lookups that may miss.
 */
using System.Collections.Generic;
using System.Collections;

namespace Syromex.AppFramework
{
	public interface INameStringDictionary : ICollection
	{
		ICollection Keys { get; }

		void Add(string key, string value);
		void Clear();
		bool Contains(string key);

		ICollection Values { get; }
		string this[string key] { get; set; }

		bool TryGetValue(string key, out string value);
	}
}
