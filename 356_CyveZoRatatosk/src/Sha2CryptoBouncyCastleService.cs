/*
 * Computes SHA-256 with Bouncy Castle and returns 32 bytes. Null or empty input returns an empty
 * array rather than the digest of empty data.
 */
using Org.BouncyCastle.Crypto.Digests;

namespace CyveZo.Ratatosk
{
	/// <summary>
	/// A fallback crypto service if .Net's implemenation isn't available.
	/// </summary>
	public class Sha2CryptoBouncyCastleService : ICryptoService
	{

		public byte[] ComputeHash(byte[] buffer)
		{
			if ((buffer == null) || (buffer.Length == 0))
				return new byte[0];

			var digest = new Sha256Digest();
			digest.BlockUpdate(buffer, 0, buffer.Length);
			var result = new byte[digest.GetDigestSize()];
			digest.DoFinal(result, 0);
			return result;
		}
	}
}
