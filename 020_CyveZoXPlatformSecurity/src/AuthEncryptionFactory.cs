/*
 * Chooses the message encryption variant: plain AES counter mode when isMicDisabled is true, and
 * otherwise counter mode with a four-byte MIC appended to every non-empty message.
 */
using CyveZo.XPlatform.Logging;

namespace CyveZo.XPlatform.Security
{
    public class AuthEncryptionFactory
    {
        public IMessageEncryption CreateEncryptionInstance(byte[] encryptionKey,
            byte[] encryptionCounter, byte[] decryptionKey, byte[] decryptionCounter, bool isMicDisabled, ILogger logger)
        {
            if (isMicDisabled)
            {
                return new AuthEncryption(encryptionKey, encryptionCounter, decryptionKey, decryptionCounter, logger);
            }

            return new AuthEncryptionUsingMic(encryptionKey,
                encryptionCounter, decryptionKey, decryptionCounter, logger);
        }
    }
}
