namespace Org.BouncyCastle.Crypto
{
    /// <summary>The base interface for implementations of message digests.</summary>
    public interface IDigest
    {
        /// <summary>The algorithm name.</summary>
        string AlgorithmName { get; }

        /// <summary>Return the size, in bytes, of the digest produced by this message digest.</summary>
        /// <returns>The size, in bytes, of the digest produced by this message digest.</returns>
        int GetDigestSize();

        /// <summary>Return the size, in bytes, that this digest algorithm handles at once.</summary>
        /// <returns>The size, in bytes, that this digest algorithm handles at once.</returns>
        int GetByteLength();

        /// <summary>Update the message digest with a single byte.</summary>
        /// <param name="input">The input byte to be entered.</param>
        void Update(byte input);

        /// <summary>Update the message digest with a block of bytes.</summary>
        /// <param name="input">The byte array containing the data.</param>
        /// <param name="inOff">The offset into the byte array where the data starts.</param>
        /// <param name="length">The length of the data.</param>
        void BlockUpdate(byte[] input, int inOff, int length);

        /// <summary>
        /// Close the digest, producing the final digest value.
        /// The doFinal call leaves the digest reset.
        /// </summary>
        /// <param name="output">The array the digest is to be copied into.</param>
        /// <param name="outOff">The offset into the out array the digest is to start at.</param>
        int DoFinal(byte[] output, int outOff);

        /// <summary>
        /// Reset the digest back to it's initial state.
        /// </summary>
        void Reset();
    }
}
