using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using CyveZo.XPlatform.Encryption.Interfaces;

namespace CyveZo.XPlatform.Encryption
{
    /// <summary>
    /// AES-256 (CBC, PKCS7) with the key and IV derived from the password and salt by PBKDF2.
    /// </summary>
    public class CyveZoAesEncryption : ICyveZoAesEncryption
    {
        private const int Iterations = 10000;

        public Task<byte[]> DecryptAsync(byte[] cipherBytes, byte[] password, byte[] salt)
        {
            using (var aes = CreateAes(password, salt))
            using (var decryptor = aes.CreateDecryptor())
            {
                return Task.FromResult(decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length));
            }
        }

        public Task<byte[]> EncryptAsync(byte[] plainBytes, byte[] password, byte[] salt)
        {
            using (var aes = CreateAes(password, salt))
            using (var encryptor = aes.CreateEncryptor())
            {
                return Task.FromResult(encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length));
            }
        }

        private static Aes CreateAes(byte[] password, byte[] salt)
        {
            var keyAndIv = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, 48);
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = keyAndIv[..32];
            aes.IV = keyAndIv[32..];
            return aes;
        }
    }
}
