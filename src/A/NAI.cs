namespace A
{
    /// <summary>
    /// Look-up of the hidden strings by key. The string table is not part of the project, so
    /// the key's number stands in for the text.
    /// </summary>
    internal sealed class NAI
    {
        internal static string I(int key)
        {
            return key.ToString(global::System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
