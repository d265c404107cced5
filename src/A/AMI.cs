namespace A
{
    public enum AMI
    {
        I,
        Z
    }
}
