namespace A
{
    public enum CPI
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
        JL
    }
}
