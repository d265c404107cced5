/*
 * Event delegate type taking a sender and an HRI argument.
 */
namespace A
{
    public delegate void GRI(object sender, HRI e);
}
