/*
 * Enum with the sparse values 0, 8, 9, 11 and 99; numbers between them still cast to it without
 * error.
 */
namespace A
{
    public enum NRI
    {
        I,
        Z = 8,
        DL = 9,
        LL = 11,
        WL = 99
    }
}
