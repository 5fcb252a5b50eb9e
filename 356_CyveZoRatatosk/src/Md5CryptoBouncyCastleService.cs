/*
 * Computes MD5 digests with Bouncy Castle and derives a 16-bit checksum from them.
 */
using System;
using Org.BouncyCastle.Crypto.Digests;

namespace CyveZo.Ratatosk
{
	/// <summary>
	/// The Bouncy Castle version of the Md5 service.
	/// </summary>
	public class Md5CryptoBouncyCastleService : IMd5CryptoService, ICryptoService
	{
		public byte[] ComputeHash(byte[] buffer)
		{
			var digest = new MD5Digest();
			digest.BlockUpdate(buffer, 0, buffer.Length);
			var result = new byte[digest.GetDigestSize()];
			digest.DoFinal(result, 0);
			return result;
		}

		/// <summary>
		/// Calculate an MD5 CRC (only 2 bytes) over the data provided.
		/// </summary>
		/// <param name="data">The bytes to calculate the CRC over.</param>
		public static short Md5FirstTwoBytes(byte[] data)
		{
			// Returns 0 for null or empty data without hashing. ComputeHash, by contrast, digests
			// an empty array normally.
			if (data == null || data.Length == 0)
			{
				return 0;
			}

			// Reads the first two digest bytes in the machine's byte order, which is little-endian
			// on common platforms.
			return BitConverter.ToInt16(new Md5CryptoBouncyCastleService().ComputeHash(data), 0);
		}
	}
}
