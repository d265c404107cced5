namespace A
{
    /// <summary>
    /// Predefined resource types (RT_*), in the order none, cursor, bitmap, icon, font, raw data,
    /// cursor directory, icon directory, manifest; g and h are the two directories.
    /// </summary>
    public enum a
    {
        a = 0,
        b = 1,
        c = 2,
        d = 3,
        e = 8,
        f = 10,
        g = 12,
        h = 14,
        i = 24
    }
}
