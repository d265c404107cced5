/*
 * Encrypts data one byte at a time. Each byte is XORed with the keystream byte from TransformByte,
 * and then the plaintext byte is fed to UpdateKeys. Key state therefore carries over from call to
 * call, including through TransformFinalBlock, and Dispose zeroes the keys.
 */
using System.Security.Cryptography;
namespace A
{
	internal class ClassicZipEncryptTransform : global::A.ClassicZipCryptoBase, global::System.Security.Cryptography.ICryptoTransform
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
		internal ClassicZipEncryptTransform(byte[] keyBlock)
		{
			this.SetKeys(keyBlock);
		}
		public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
		{
			byte[] result = global::A.ByteArrayFactory.Create(inputCount);
			this.TransformBlock(inputBuffer, inputOffset, inputCount, result, 0);
			return result;
		}
		public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
		{
			for (int i = inputOffset; i < inputOffset + inputCount; i++)
			{
				// Saved before the write so UpdateKeys gets the plaintext even when the output
				// overwrites the input in place.
				byte plainByte = inputBuffer[i];
				outputBuffer[outputOffset++] = (byte)(inputBuffer[i] ^ this.TransformByte());
				this.UpdateKeys(plainByte);
			}
			// A zero count writes nothing and returns 0.
			return inputCount;
		}
		public void Dispose()
		{
			this.Reset();
		}
	}
}
