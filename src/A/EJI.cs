/*
 * Decrypts a byte stream one byte at a time as an ICryptoTransform, using key state kept by its
 * base class. The constructor sets the keys from a key block. Each input byte is XORed with the
 * next key byte, and the keys then advance on the result. Dispose calls Reset on that state.
 */
using System.Security.Cryptography;
namespace A
{
	/// <summary>
	/// The decrypting twin of ClassicZipEncryptTransform.
	/// </summary>
	internal class EJI : global::A.ClassicZipCryptoBase, global::System.Security.Cryptography.ICryptoTransform
	{
		bool global::System.Security.Cryptography.ICryptoTransform.CanReuseTransform
		{
			get
			{
				return true;
			}
		}
		int global::System.Security.Cryptography.ICryptoTransform.InputBlockSize
		{
			get
			{
				return 1;
			}
		}
		int global::System.Security.Cryptography.ICryptoTransform.OutputBlockSize
		{
			get
			{
				return 1;
			}
		}
		bool global::System.Security.Cryptography.ICryptoTransform.CanTransformMultipleBlocks
		{
			get
			{
				return true;
			}
		}
		internal EJI(byte[] keyBlock)
		{
			this.SetKeys(keyBlock);
		}
		public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
		{
			byte[] result = global::A.ByteArrayFactory.Create(inputCount);
			// The keys carry over between calls, so blocks must be passed in stream order, the
			// final one included.
			this.TransformBlock(inputBuffer, inputOffset, inputCount, result, 0);
			return result;
		}
		public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			for (int i = inputOffset; i < inputOffset + inputCount; i++)
			{
				// Keys advance on the plain byte, which here is the output.
				byte plainByte = (byte)(inputBuffer[i] ^ this.TransformByte());
				outputBuffer[outputOffset++] = plainByte;
				this.UpdateKeys(plainByte);
			}
			return inputCount;
		}
		public void Dispose()
		{
			this.Reset();
		}
	}
}
