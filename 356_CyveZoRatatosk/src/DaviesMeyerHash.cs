/*
 * Computes a Davies-Meyer hash. The running hash starts as sixteen 0xff bytes. The input is split
 * into 16-byte blocks, and each block serves as the AES key that encrypts the running hash. The
 * encrypted result is then XORed back into the hash.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

namespace CyveZo.Ratatosk
{
	/// <summary>
	/// A crypto service for computing Davies-Meyer hashes using AES-128 with zeros as the initialization vector.
	/// This is used to ensure the integrity of certificates.
	/// </summary>
	public class DaviesMeyerHash : ICryptoService
	{
		private readonly byte[] seed = Enumerable.Repeat((byte)0xff, 16).ToArray();
		public byte[] LastBytes;

		public byte[] ComputeHash(byte[] buffer)
		{
			int index = 0;
			var hash = (byte[])seed.Clone();
			using (var aesService = Aes.Create())
			{
				// An empty buffer skips the loop. The method then returns the seed unchanged and
				// leaves LastBytes as an earlier call set it.
				while (index < buffer.Length)
				{
					// The final block is zero-padded. For example, a 20-byte buffer gives one
					// block of bytes 0–15 and a second of bytes 16–19 plus twelve zeros.
					var length = Math.Min(16, buffer.Length - index);
					byte[] block = new byte[16];
					Buffer.BlockCopy(buffer, index, block, 0, length);

					var temp = AesHash(aesService, block, hash);
					for (int j = 0; j < 16; j++)
					{
						hash[j] = (byte)(hash[j] ^ temp[j]);
					}
					index += length;
					// For the last block, buffer last 8 bytes as required for Type-6 certs.
					if (index >= buffer.Length)
						LastBytes = block.Take(8).ToArray();
				}
			}
			return hash;
		}
		public byte[] AesHash(SymmetricAlgorithm aesService, byte[] key, byte[] value)
		{
			aesService.Key = key;
			aesService.IV = new byte[16];
			using (var transform = aesService.CreateEncryptor())
			{
				var result = new byte[16];
				transform.TransformBlock(value, 0, 16, result, 0);
				return result;
			}
		}
	}
}
