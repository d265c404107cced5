/*
 * Three shared static string-to-int dictionaries, left null until some code assigns them.
 */
using System.Collections.Generic;

internal class StringDictionaries
{
    internal static Dictionary<string, int> FirstDictionary;
    internal static Dictionary<string, int> SecondDictionary;
    internal static Dictionary<string, int> ThirdDictionary;

}
