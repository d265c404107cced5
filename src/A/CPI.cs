/*
 * Windows version names numbered from Unknown at 0 to WinNewer at 14 by declaration order, so
 * inserting a member renumbers every later one.
 */
namespace A
{
    public enum CPI
    {
        Unknown,
        Win95,
        Win98,
        WinMe,
        WinNT351,
        WinNT4,
        Win2k,
        WinXP,
        Win2003,
        Win2008,
        Win2008r2,
        Win8,
        Win81,
        Win10,
        WinNewer
    }
}
