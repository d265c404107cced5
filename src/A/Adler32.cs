/*
 * Computes a running Adler-32 checksum over bytes. The low 16 bits hold s1, which is one plus the
 * byte sum, and the high 16 bits hold s2, which is the sum of the s1 values; both are kept modulo
 * 65521. Reset sets the state to 1, each Update folds more bytes into it, and Value reads the
 * result. The WII members forward to these public methods.
 */
namespace A
{
	public sealed class Adler32 : global::A.WII
	{
		/// <summary>
		/// Largest prime below 65536; every sum is reduced modulo it.
		/// </summary>
		private const uint sm = 65521u;
		private uint checksum;
		public Adler32()
		{
			this.Reset();
		}
		long global::A.WII.I()
		{
			return this.Value;
		}
		void global::A.WII.Z()
		{
			this.Reset();
		}
		void global::A.WII.I(int value)
		{
			this.Update(value);
		}
		void global::A.WII.I(byte[] data)
		{
			this.Update(data);
		}
		void global::A.WII.I(byte[] buffer, int offset, int count)
		{
			this.Update(buffer, offset, count);
		}
		public long Value
		{
			get
			{
				return (long)((ulong)this.checksum);
			}
		}
		public void Reset()
		{
			this.checksum = 1u;
		}
		public void Update(int value)
		{
			uint s1 = this.checksum & 65535u;
			uint s2 = this.checksum >> 16;
			// Example: from the reset state 1, value 97 gives s1 = 98, s2 = 98 and checksum
			// 0x00620062. Only the low byte of value counts.
			s1 = (uint)(((int)s1 + (value & 255)) % 65521);
			s2 = (s1 + s2) % 65521u;
			this.checksum = (s2 << 16) + s1;
		}
		public void Update(byte[] buffer)
		{
			if (buffer == null)
			{
				throw new global::System.ArgumentNullException(NAI.I(763));
			}
			this.Update(buffer, 0, (int)ByteArrayLength.Length(buffer));
		}
		public void Update(byte[] buffer, int offset, int count)
		{
			if (buffer == null)
			{
				throw new global::System.ArgumentNullException(NAI.I(763));
			}
			if (offset < 0)
			{
				throw new global::System.ArgumentOutOfRangeException(NAI.I(787), NAI.I(15599));
			}
			if (count < 0)
			{
				throw new global::System.ArgumentOutOfRangeException(NAI.I(776), NAI.I(15599));
			}
			// An offset equal to the length throws even when count is 0, so an empty buffer is
			// rejected here and through Update(byte[]).
			if (offset >= (int)ByteArrayLength.Length(buffer))
			{
				throw new global::System.ArgumentOutOfRangeException(NAI.I(787), NAI.I(15636));
			}
			if (offset + count > (int)ByteArrayLength.Length(buffer))
			{
				throw new global::System.ArgumentOutOfRangeException(NAI.I(776), NAI.I(15695));
			}
			uint s1 = this.checksum & 65535u;
			uint s2 = this.checksum >> 16;
			while (count > 0)
			{
				// A 3800-byte block keeps s2 below 2^32 before reduction: at most 65520 + 3800 *
				// 65520 + 255 * 3800 * 3801 / 2, about 2.09e9.
				int blockLength = 3800;
				if (blockLength > count)
				{
					blockLength = count;
				}
				count -= blockLength;
				while (--blockLength >= 0)
				{
					s1 += (uint)(buffer[offset++] & 255);
					s2 += s1;
				}
				s1 %= sm;
				s2 %= sm;
			}
			this.checksum = (s2 << 16 | s1);
		}
	}
}
