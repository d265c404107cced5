/*
 * Keeps three 32-bit key words for a byte-wise stream cipher: SetKeys loads them from 12 bytes,
 * TransformByte derives each keystream byte, UpdateKeys advances them and Reset zeroes them.
 * SetKeys must run first, because keys starts out null.
 */
namespace A
{
	internal class ClassicZipCryptoBase
	{
		private uint[] keys;
		public ClassicZipCryptoBase()
		{
		}
		protected byte TransformByte()
		{
			// Only the low 16 bits of keys[2] count; for example 0xFF gives temp 0xFF,
			// 0xFF*0xFE=0xFD02, so the keystream byte is 0xFD.
			uint temp = (this.keys[2] & 65535u) | 2u;
			return (byte)((temp * (temp ^ 1u)) >> 8);
		}
		protected void SetKeys(byte[] keyData)
		{
			if (keyData == null)
			{
				throw new global::System.ArgumentNullException(NAI.I(15502));
			}
			if ((int)ByteArrayLength.Length(keyData) != 12)
			{
				throw new global::System.InvalidOperationException(NAI.I(15455));
			}
			this.keys = UIntArrayFactory.Create(3);
			// Little-endian, so bytes 01 02 03 04 give 0x04030201.
			this.keys[0] = (uint)((int)keyData[3] << 24 | (int)keyData[2] << 16 | (int)keyData[1] << 8 | (int)keyData[0]);
			this.keys[1] = (uint)((int)keyData[7] << 24 | (int)keyData[6] << 16 | (int)keyData[5] << 8 | (int)keyData[4]);
			this.keys[2] = (uint)((int)keyData[11] << 24 | (int)keyData[10] << 16 | (int)keyData[9] << 8 | (int)keyData[8]);
		}
		protected void UpdateKeys(byte value)
		{
			this.keys[0] = global::A.QII.I(this.keys[0], value);
			// Each word is updated from the one just changed before it, so the order of these
			// steps must stay as it is.
			this.keys[1] += (byte)this.keys[0];
			this.keys[1] = this.keys[1] * 134775813u + 1u;
			this.keys[2] = global::A.QII.I(this.keys[2], (byte)(this.keys[1] >> 24));
		}
		protected void Reset()
		{
			this.keys[0] = 0u;
			this.keys[1] = 0u;
			this.keys[2] = 0u;
		}
	}
}
