/*
 * Computes SHA-256 digests with BouncyCastle. One method hashes a string's UTF-8 bytes and returns
 * standard Base64 text; the other hashes a byte array and returns the raw 32 bytes.
 */
using System;
using System.Text;

using Org.BouncyCastle.Crypto.Digests;

namespace CyveZo.XPlatform.Helpers
{
    public static class HashingHelper
    {
        public static string GetHashValue(string datatoHashed)
        {
            byte[] dataBytes = Encoding.UTF8.GetBytes(datatoHashed);
            var digester = new Sha256Digest();
            var retValue = new byte[digester.GetDigestSize()];
            digester.BlockUpdate(dataBytes, 0, dataBytes.Length);
            digester.DoFinal(retValue, 0);
            // Standard Base64 with padding, so 32 bytes become 44 characters.
            return Convert.ToBase64String(retValue);
        }

        public static byte[] GetByteHashValue(byte[] byteArraytobeHashed)
        {
            var digester = new Sha256Digest();
            var retValue = new byte[digester.GetDigestSize()];
            // A null array throws at the Length access.
            digester.BlockUpdate(byteArraytobeHashed, 0, byteArraytobeHashed.Length);
            digester.DoFinal(retValue, 0);

            return retValue;
        }
    }
}
