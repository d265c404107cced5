/*
 * Abstract SymmetricAlgorithm subclass that ClassicZipCryptoManaged derives from.
 */
using System.Security.Cryptography;
namespace A
{
	public abstract class ClassicZipCrypto : global::System.Security.Cryptography.SymmetricAlgorithm
	{
		protected ClassicZipCrypto()
		{
		}
	}
}
