/*
 * Copies a collection's elements into a new array sized from its Count, with overloads for
 * dictionary value collections.
 */
namespace A;

using System.Collections;
using System.Collections.Generic;

public static class CollectionHelper
{
	public static T[] ToArray<T>(ICollection collection)
	{
		// Locking SyncRoot keeps Count and CopyTo consistent only against writers that lock the
		// same root; elements must be assignable to T or CopyTo throws.
		lock (collection.SyncRoot)
		{
			T[] array = new T[collection.Count];
			collection.CopyTo(array, 0);
			return array;
		}
	}

	public static TValue[] ToArray<TKey, TValue>(Dictionary<TKey, TValue>.ValueCollection values)
	{
		TValue[] array = new TValue[values.Count];
		values.CopyTo(array, 0);
		return array;
	}

	public static string[] ToArray(Dictionary<string, string>.ValueCollection values)
	{
		string[] array = new string[values.Count];
		values.CopyTo(array, 0);
		return array;
	}

	public static string[] ToArray(Dictionary<string, object>.ValueCollection values)
	{
		string[] array = new string[values.Count];
		// Array covariance lets the string array be passed as object[]; each value must be a
		// string or null, otherwise the store throws ArrayTypeMismatchException.
		values.CopyTo((object[])array, 0);
		return array;
	}
}
