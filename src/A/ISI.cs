namespace A
{
    public enum ISI
    {
        I,
        Z,
        DL
    }
}
