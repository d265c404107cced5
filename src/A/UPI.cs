namespace A
{
    public enum UPI
    {
        I,
        Z,
        DL,
        LL
    }
}
