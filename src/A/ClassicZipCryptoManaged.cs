/*
 * Exposes the cipher through block-cipher-style members fixed to one-byte blocks and 12-byte
 * (96-bit) keys. It holds a private copy of the key, which is generated randomly on first read if
 * none was set. CreateEncryptor and CreateDecryptor store the given key and pass a clone of it to
 * a new transform, and the IV is ignored.
 */
using System.Security.Cryptography;
namespace A
{
	public sealed class ClassicZipCryptoManaged : global::A.ClassicZipCrypto
	{
		private byte[] key;
		public override int BlockSize
		{
			get
			{
				return 8;
			}
			// Only 8 is accepted, and nothing is stored because the size is fixed.
			set
			{
				if (value != 8)
				{
					throw new global::System.Security.Cryptography.CryptographicException(NAI.I(15517));
				}
			}
		}
		public override global::System.Security.Cryptography.KeySizes[] LegalKeySizes
		{
			get
			{
				return new global::System.Security.Cryptography.KeySizes[]
				{
					new global::System.Security.Cryptography.KeySizes(96, 96, 0)
				};
			}
		}
		public override global::System.Security.Cryptography.KeySizes[] LegalBlockSizes
		{
			get
			{
				return new global::System.Security.Cryptography.KeySizes[]
				{
					new global::System.Security.Cryptography.KeySizes(8, 8, 0)
				};
			}
		}
		public override byte[] Key
		{
			get
			{
				if (this.key == null)
				{
					this.GenerateKey();
				}
				// A clone is returned so callers cannot change the stored key.
				return ByteArrayCast.Cast(this.key.Clone());
			}
			set
			{
				if (value == null)
				{
					throw new global::System.ArgumentNullException(NAI.I(6186));
				}
				if ((int)ByteArrayLength.Length(value) != 12)
				{
					throw new global::System.Security.Cryptography.CryptographicException(NAI.I(15560));
				}
				this.key = global::A.ByteArrayCast.Cast(value.Clone());
			}
		}
		public ClassicZipCryptoManaged()
		{
		}
		public override void GenerateKey()
		{
			this.key = global::A.ByteArrayFactory.Create(12);
			using (global::System.Security.Cryptography.RNGCryptoServiceProvider random = new global::System.Security.Cryptography.RNGCryptoServiceProvider())
			{
				random.GetBytes(this.key);
			}
		}
		public override void GenerateIV()
		{
		}
		public override global::System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
		{
			// The length is not checked here. A null key makes the Key getter generate a random
			// one, and a key that is not 12 bytes long makes SetKeys in the encryptor throw
			// InvalidOperationException.
			this.key = rgbKey;
			return new global::A.ClassicZipEncryptTransform(this.Key);
		}
		public override global::System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
		{
			this.key = rgbKey;
			return new global::A.EJI(this.Key);
		}
	}
}
