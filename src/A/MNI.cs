/*
 * Declares MNI, an interface with no members of its own.
 */
namespace A
{
    public interface MNI
    {
    }
}
