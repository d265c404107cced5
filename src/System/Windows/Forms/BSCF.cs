/*
 * Bit flags, combinable with OR, marking the stage of a data-arrival notification.
 */
namespace System.Windows.Forms
{
   public enum BSCF : uint
   {
       FirstDataNotification = 0x01,
       IntermediateDataNotification = 0x02,
       LastDataNotification = 0x04,
       DataFullyAvailable = 0x08,
       AvailableDataSizeUnknown = 0x10,
   }
}
