/*
 * Event delegate with the same signature as CRI, a sender and a ZRI argument, yet it is a distinct
 * type that cannot be assigned to CRI.
 */
namespace A
{
    public delegate void FRI(object sender, ZRI e);
}
