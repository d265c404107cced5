/*
 * Event delegate type taking a sender and a ZNI argument.
 */
namespace A
{
    public delegate void TNI(object sender, ZNI e);
}
