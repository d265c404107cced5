/*
 * Flags enum in which Z is 6, the bits 2 and 4 together, so HasFlag(Z) needs both bits set; every
 * other member is a single power of two from 1 up to 32768.
 */
using System;
namespace A
{
    [Flags]
    public enum RRI
    {
        I = 1,
        Z = 6,
        DL = 8,
        LL = 16,
        WL = 32,
        QL = 64,
        BL = 128,
        VL = 256,
        OL = 512,
        PL = 1024,
        SL = 2048,
        XL = 4096,
        NL = 8192,
        IL = 16384,
        JL = 32768
    }
}
