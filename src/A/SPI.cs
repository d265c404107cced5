/*
 * Event delegate that passes an XPI argument and is hidden from COM.
 */
using System.Runtime.InteropServices;
namespace A
{
    [ComVisible(false)]
    public delegate void SPI(object sender, XPI e);
}
