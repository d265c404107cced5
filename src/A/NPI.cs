/*
 * Event delegate that passes an IPI argument and is hidden from COM by ComVisible(false).
 */
using System.Runtime.InteropServices;
namespace A
{
    [ComVisible(false)]
    public delegate void NPI(object sender, IPI e);
}
