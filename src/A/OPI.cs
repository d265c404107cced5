/*
 * Event delegate type taking a sender and a PPI argument.
 */
namespace A
{
    public delegate void OPI(object sender, PPI e);
}
