/*
 * Disposable contract pairing byte-array encryption and decryption with an integer MIC
 * calculation.
 */
using System;

namespace CyveZo.XPlatform.Security
{
    public interface IDataEncryptor : IDisposable
    {
        byte[] Encrypt(byte[] data);
        byte[] Decrypt(byte[] data);
        int CalculateMic(byte[] data);
    }
}
