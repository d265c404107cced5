namespace A
{
    public enum DNI
    {
        I,
        Z,
        DL,
        LL,
        WL
    }
}
