/*
 * Adds a two-byte checksum extension to byte arrays. It delegates to
 * Md5CryptoBouncyCastleService.Md5FirstTwoBytes, so null or empty input gives 0.
 */
using System.Security.Cryptography;

namespace CyveZo.Ratatosk
{
	/// <summary>
	/// Constains Extension Methods that operate on a range of bytes to provide CheckSums.
	/// This follows the original Ratatosk design of only using the first two bytes of the MD5 checksum.
	/// </summary>
	public static class ExCheckSums
	{
		/// <summary>
		/// Calculate an MD5 CRC (only 2 bytes) over the data provided.
		/// </summary>
		/// <param name="data">The bytes to calculate the CRC over.</param>
		/// <returns>A 2 byte CRC value.</returns>
		public static short CalculateCrc(this byte[] data)
		{
			return Md5CryptoBouncyCastleService.Md5FirstTwoBytes(data);
		}
	}
}
