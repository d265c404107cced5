/*
 * Enum whose members are numbered 0 through 19 by declaration order, except YL, which is pinned to
 * 99 apart from the sequence.
 */
namespace A
{
    public enum DXI
    {
        I,
        Z,
        DL,
        LL,
        WL,
        QL,
        BL,
        VL,
        OL,
        PL,
        SL,
        XL,
        NL,
        IL,
        JL,
        AL,
        TL,
        HL,
        ZL,
        GL,
        YL = 99
    }
}
