/*
 * Dual COM interface that extends QPI with read-only members: two strings, two longs, an int, a
 * point in time and two durations.
 */
using System;
using System.Runtime.InteropServices;
namespace A
{
    /// <summary>
    /// The fixed Guid is the interface's COM identity, so changing it breaks clients built against
    /// the current value.
    /// </summary>
    [ComVisible(true), Guid("5E676E08-F5B0-4C6A-96CA-14C547F7AF49"), InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface BPI : QPI
    {
        string DL { get; }
        string ZL { get; }
        long GL { get; }
        long YL { get; }
        int EL { get; }
        DateTime KL { get; }
        TimeSpan FL { get; }
        TimeSpan UL { get; }
    }
}
