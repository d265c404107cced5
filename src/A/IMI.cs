namespace A
{
    public enum IMI
    {
        I,
        Z
    }
}
