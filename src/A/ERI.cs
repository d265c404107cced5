/*
 * Event delegate type that receives a sender and a TRI argument.
 */
namespace A
{
    public delegate void ERI(object sender, TRI e);
}
