/*
 * Reverses the byte order of 16-, 32- and 64-bit signed and unsigned integers, converting between
 * little- and big-endian forms. For example, Swap(0x12345678u) returns 0x78563412.
 */
using global::System;
namespace A
{
	public static class ByteOrder
	{
		public static short Swap(short value)
		{
			return (short)((value & 255) << 8 | (int)((value & 65280) >> 8));
		}
		public static int Swap(int value)
		{
			// The top byte is shifted as a uint, so the sign bit is not copied into the vacated
			// high bits.
			return (value & 255) << 24 | (value & 65280) << 8 | (int)((value & 16711680) >> 8) | (int)((uint)(value & -16777216) >> 24);
		}
		public static long Swap(long value)
		{
			// The top byte is shifted as a ulong for the same reason, which avoids sign extension.
			return (value & 255) << 56 | (value & 65280) << 40 | (value & 16711680) << 24 | (value & 4278190080L) << 8 | (value & 1095216660480L) >> 8 | (value & 280375465082880L) >> 24 | (value & 71776119061217280L) >> 40 | (long)((ulong)(value & -72057594037927936L) >> 56);
		}
		public static ushort Swap(ushort value)
		{
			return (ushort)(((int)(value & 255) << 8) | (int)((value & 65280) >> 8));
		}
		public static uint Swap(uint value)
		{
			return (value & 255u) << 24 | (value & 65280u) << 8 | (value & 16711680u) >> 8 | (value & 4278190080u) >> 24;
		}
		public static ulong Swap(ulong value)
		{
			return (value & 255ul) << 56 | (value & 65280ul) << 40 | (value & 16711680ul) << 24 | (value & 4278190080ul) << 8 | (value & 1095216660480ul) >> 8 | (value & 280375465082880ul) >> 24 | (value & 71776119061217280ul) >> 40 | (value & 18374686479671623680ul) >> 56;
		}
	}
}
