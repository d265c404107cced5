/*
 * Ordered stages of data arrival, from first notification to fully available, stored as uint.
 */
namespace System.Windows.Forms
{
   public enum BSCF : uint
   {
       FirstDataNotification = 0,
       IntermediateDataNotification = 1,
       LastDataNotification = 2,
       DataFullyAvailable = 3,
       AvailableDataSizeUnknown = 4,
   }
}
