/*
 * Event delegate taking a sender and an ARI argument; it has the same shape as KRI.
 */
namespace A
{
    public delegate void YRI(object sender, ARI e);
}
