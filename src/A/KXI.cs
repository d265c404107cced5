/*
 * Event delegate taking a sender and an FXI argument; YHI.I casts objects to this type.
 */
namespace A
{
    public delegate void KXI(object sender, FXI e);
}
