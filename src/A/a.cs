namespace A
{
    /// <summary>
    /// Predefined resource types (RT_*); g and h are the cursor and icon directories.
    /// </summary>
    public enum a
    {
        i = 0,
        b = 1,
        c = 2,
        d = 3,
        e = 8,
        f = 10,
        g = 12,
        h = 14,
        j = 24
    }
}
