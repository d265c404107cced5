/*
 * Event delegate taking a sender and an ARI argument; it has the same shape as YRI.
 */
namespace A
{
    public delegate void KRI(object sender, ARI e);
}
