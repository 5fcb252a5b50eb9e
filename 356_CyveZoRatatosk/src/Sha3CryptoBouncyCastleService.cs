/*
 * Computes SHA-3 with Bouncy Castle at the bit length given to the constructor, so the result has
 * bitLength/8 bytes. Null or empty input returns an empty array instead of a digest.
 */
using Org.BouncyCastle.Crypto.Digests;

namespace CyveZo.Ratatosk
{
	/// <summary>
	/// A fallback crypto service if .Net's implemenation isn't available.
	/// </summary>
	public class Sha3CryptoBouncyCastleService : ICryptoService
	{
		private readonly int bitLength;

		public Sha3CryptoBouncyCastleService(int bitLength)
		{
			this.bitLength = bitLength;
		}

		public byte[] ComputeHash(byte[] buffer)
		{
			if ((buffer == null) || (buffer.Length == 0))
				return new byte[0];

			var digest = new Sha3Digest(bitLength);
			digest.BlockUpdate(buffer, 0, buffer.Length);
			var result = new byte[digest.GetDigestSize()];
			digest.DoFinal(result, 0);
			return result;
		}
	}
}
