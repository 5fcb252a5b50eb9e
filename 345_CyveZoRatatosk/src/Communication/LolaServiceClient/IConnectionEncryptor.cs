/*
 * Contract for turning data for a given Uuid into encrypted form and back, and for reporting an
 * encryption header size.
 */
namespace CyveZo.Ratatosk.Communication.LolaServiceClient
{
    using System;
    using XPlatform.Ble.Contracts;

    [CLSCompliant(false)]
    public interface IConnectionEncryptor
    {
        byte[] Encrypt(Uuid uuid, byte[] data);

        byte[] Decrypt(Uuid uuid, byte[] data);

        int EncryptionHeaderSize { get; }
    }
}
