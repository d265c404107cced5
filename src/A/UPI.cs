/*
 * Processor architecture names: Unknown is 0, X86 is 1, X64 is 2 and IA64 is 3.
 */
namespace A
{
    public enum UPI
    {
        Unknown,
        X86,
        X64,
        IA64
    }
}
