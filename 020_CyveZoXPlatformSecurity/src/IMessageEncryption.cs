/*
 * Disposable contract for symmetric byte-array encryption, implemented by both AuthEncryption
 * classes.
 */
using System;

namespace CyveZo.XPlatform.Security
{
    public interface IMessageEncryption : IDisposable
    {
        byte[] Encrypt(byte[] plainText);
        byte[] Decrypt(byte[] cipherText);
    }
}
