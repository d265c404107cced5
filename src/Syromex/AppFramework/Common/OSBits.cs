/*
 * Classifies the operating system by word size (16, 32 or 64 bits), with Unknown as the zero
 * value.
 */
using Syromex.AppFramework.COM;

namespace Syromex.AppFramework.Common
{
  public enum OSBits
  {
    Unknown,
    OS16Bits,
    OS32Bits,
    OS64Bits
  }

}
