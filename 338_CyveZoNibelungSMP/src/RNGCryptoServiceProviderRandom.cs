using System;
using System.Security.Cryptography;

namespace CyveZo.Nibelung.SMP
{
    /// <summary>
    /// Cryptographically secure random number generator. Used during pairing.
    /// </summary>
    internal class RNGCryptoServiceProviderRandom : IRandom, IDisposable
    {
        /// <summary>
        /// Wraps the platform CSPRNG so that pairing code can swap in another IRandom.
        /// </summary>
        private readonly RandomNumberGenerator _rngCryptoServiceProvider;

        public RNGCryptoServiceProviderRandom()
        {
            _rngCryptoServiceProvider = RandomNumberGenerator.Create();
        }

        /// <summary>
        /// Fills the whole buffer in place; the caller sets the length, e.g. 16 bytes for a nonce
        /// or 32 for a private key.
        /// </summary>
        public void NextBytes(byte[] buffer)
        {
            _rngCryptoServiceProvider.GetBytes(buffer);
        }

        /// <summary>
        /// Releases all the resources used by this class.
        /// </summary>
        public void Dispose()
        {
            _rngCryptoServiceProvider.Dispose();
        }
    }
}
