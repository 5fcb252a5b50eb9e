/*
 * Exposes the BouncyCastle secure random generator through IRandom, so callers fill byte buffers
 * with secure random data; Dispose releases nothing.
 */
using CyveZo.Nibelung.Core;
using System;

namespace CyveZo.Nibelung.SMP
{
    internal class BouncyCastleSecureRandom : IRandom, IDisposable
    {
        private readonly Org.BouncyCastle.Security.SecureRandom _rnd;

        public BouncyCastleSecureRandom()
        {
            _rnd = new Org.BouncyCastle.Security.SecureRandom();
        }

        public void NextBytes(byte[] buffer)
        {
            _rnd.NextBytes(buffer);
        }

        public void Dispose()
        {
        }
    }
}
