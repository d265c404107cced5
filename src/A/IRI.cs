namespace A
{
    public enum IRI
    {
        I,
        Z,
        /// <summary>
        /// The members from here on carry fixed numeric values, so they can be matched against
        /// codes that arrive from outside; these values must not be changed.
        /// </summary>
        DL = 26113,
        LL = 26114,
        WL = 26115,
        QL = 26121,
        BL = 26126,
        VL = 26127,
        OL = 26128,
        PL = 26370,
        SL = 26400,
        XL = 26401,
        NL = 26625,
        /// <summary>
        /// This value is 65535, the largest unsigned 16-bit value.
        /// </summary>
        IL = 65535
    }
}
