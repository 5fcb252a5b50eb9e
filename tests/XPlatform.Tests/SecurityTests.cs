using System.Linq;
using System.Security;
using System.Text;
using System.Threading.Tasks;
using CyveZo.XPlatform.Encryption;
using CyveZo.XPlatform.Helpers.Extensions;
using CyveZo.XPlatform.Security;
using Xunit;

namespace XPlatform.Tests
{
    public class SecurityTests
    {
        private static byte[] Bytes(byte start) => Enumerable.Range(start, 16).Select(i => (byte)i).ToArray();

        [Fact]
        public void PacketsWithMicDecryptOnThePeerAndTamperingIsRejected()
        {
            var factory = new AuthEncryptionFactory();
            using var sender = factory.CreateEncryptionInstance(Bytes(1), Bytes(40), Bytes(80), Bytes(120), false, null);
            using var receiver = factory.CreateEncryptionInstance(Bytes(80), Bytes(120), Bytes(1), Bytes(40), false, null);
            var plain = Encoding.ASCII.GetBytes("set volume 7 on both sides");

            var first = sender.Encrypt(plain);
            var second = sender.Encrypt(plain);

            Assert.Equal(plain.Length + 4, first.Length);
            Assert.NotEqual(first, second);
            Assert.Equal(plain, receiver.Decrypt(first));
            second[0] ^= 0x01;
            Assert.Throws<MicValidationException>(() => receiver.Decrypt(second));
        }

        [Fact]
        public async Task AesEncryptionAndSecureStringsRoundTrip()
        {
            var aes = new CyveZoAesEncryption();
            var password = Encoding.UTF8.GetBytes("pw");
            var salt = Encoding.UTF8.GetBytes("salt-salt");

            var cipher = await aes.EncryptAsync(Encoding.UTF8.GetBytes("license-42"), password, salt);

            Assert.Equal("license-42", Encoding.UTF8.GetString(await aes.DecryptAsync(cipher, password, salt)));
            SecureString secure = "s3cret".ToSecureString();
            Assert.Equal("s3cret", secure.ToUnsecureString());
            Assert.True(secure.SecureStringEquals("s3cret".ToSecureString()));
        }
    }
}
