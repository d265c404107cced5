/*
 * Event delegate taking a sender and a ZRI argument; it has the same shape as FRI but is a
 * separate type.
 */
namespace A
{
    public delegate void CRI(object sender, ZRI e);
}
