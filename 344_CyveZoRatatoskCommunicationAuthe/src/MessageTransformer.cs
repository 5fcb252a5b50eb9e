/*
 * Wraps an IMessageEncryption so outgoing payloads are encrypted and incoming ones decrypted,
 * turning a MIC validation failure on decrypt into a MicException after reporting it to the MIC
 * monitor when MIC is enabled. A test switch can overwrite the trailing four bytes of encrypted
 * output to provoke a MIC error at the receiving side. Disposing the transformer also disposes the
 * encryptor and the monitor, so it takes ownership of both.
 */
using NLog;
using CyveZo.Ratatosk.Communication.Authentication.MicMonitor;
using CyveZo.XPlatform.Security;
using System;

namespace CyveZo.Ratatosk.Communication.Authentication
{
    internal class MessageTransformer : IMessageTransformer, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IMicMonitorSignalling _micMonitor;

        private IMessageEncryption DataEncryptor { get; }

        public bool IsMicDisabled { get; }

        /// <summary>
        /// Next message sent will be modified to generate a MIC error. For testing purposes only.
        /// </summary>
        public bool GenerateMicErrorOnNextSend { get; set; }

        public MessageTransformer(IMessageEncryption dataEncryptor, bool isMicDisabled, IMicMonitorSignalling micMonitor)
        {
            this.DataEncryptor = dataEncryptor ?? throw new ArgumentNullException(nameof(dataEncryptor));
            IsMicDisabled = isMicDisabled;
            _micMonitor = micMonitor;

            // With MIC enabled a monitor is required to report errors to; with MIC disabled a null
            // monitor is accepted.
            if (!IsMicDisabled && micMonitor == null)
            {
                throw new InvalidOperationException("Must enable MIC to setup MIC Monitor");
            }
        }

        public byte[] TransformOutgoingMessage(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));
            // The array returned by Encrypt is changed in place below, so any test corruption ends
            // up in the bytes that are returned.
            var encryptedData = DataEncryptor.Encrypt(data);

            if (GenerateMicErrorOnNextSend)
            {
                // The last four bytes are treated as the MIC: for a 10-byte ciphertext, indexes 6
                // to 9 become 0xFF, while output of four bytes or fewer is returned unchanged and
                // only logged.
                if (encryptedData.Length > 4)
                {
                    encryptedData[encryptedData.Length - 4] = 0xFF;
                    encryptedData[encryptedData.Length - 3] = 0xFF;
                    encryptedData[encryptedData.Length - 2] = 0xFF;
                    encryptedData[encryptedData.Length - 1] = 0xFF;
                    Logger.Info("TransformOutgoingMessage: GenerateMicErrorOnNextSend is set - MIC value modified! " + encryptedData.ToHexString());
                }
                else
                {
                    Logger.Error("TransformOutgoingMessage: GenerateMicErrorOnNextSend is set BUT data is too short!");
                }
            }

            return encryptedData;
        }

        public byte[] TransformIncomingMessage(byte[] data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            try
            {
                return DataEncryptor.Decrypt(data);
            }
            catch (MicValidationException ex)
            {
                InvokeMicError(MicErrorType.MasterDetectedMicError, ex.Message);

                // Signal to MIC Monitor is not good, because it makes it
                // impossible to catch an exception upon MIC error, which
                // means behavior becomes different for the one upon MIC error.
                // Not wanted, so rethrow exception
                throw;
            }
        }

        /// <summary>
        /// Signals the monitor only when MIC is enabled, then throws MicException on every path, so
        /// execution never returns to the caller's catch block after this call.
        /// </summary>
        private void InvokeMicError(MicErrorType micErrorType, string message)
        {
            if (!IsMicDisabled)
                _micMonitor?.SignalMicError(micErrorType, message);
            throw new MicException($"MIC Error - {micErrorType} : {message}");
        }

        public void Dispose()
        {
            DataEncryptor.Dispose();
            _micMonitor?.Dispose();
        }
    }
}
