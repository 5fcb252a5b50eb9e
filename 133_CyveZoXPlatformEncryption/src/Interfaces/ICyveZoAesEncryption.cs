using System.Threading.Tasks;

namespace CyveZo.XPlatform.Encryption.Interfaces
{
    /// <summary>
    /// Encrypt and decrypt methods. Common encryption library for all components.
    /// </summary>
    public interface ICyveZoAesEncryption
    {
        /// <summary>
        /// Decrypts the cipher bytes with the given password and salt.
        /// </summary>
        Task<byte[]> DecryptAsync(byte[] cipherBytes, byte[] password, byte[] salt);

        /// <summary>
        /// Encrypts the plain bytes with the given password and salt.
        /// </summary>
        Task<byte[]> EncryptAsync(byte[] plainBytes, byte[] password, byte[] salt);
    }
}
