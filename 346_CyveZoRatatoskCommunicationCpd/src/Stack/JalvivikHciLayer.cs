/*
 * Sends the three vendor fitting-authentication HCI commands and returns their typed replies. Each
 * method checks its byte arrays, calls EnsureCommandsAreAllowed with the opcode, and writes an API
 * log line when that logging is enabled. It then packs the opcode, a zero reserved byte,
 * keyVersion, keyIndex, type and the challenge with StructPack, plus a token base key for the
 * session-token command, and sends the buffer with SendHciCommand. The reply object comes from the
 * parser JalvivikEventManager registered for the same opcode, and its Result is returned.
 */
using System;
using NLog;
using CyveZo.Ratatosk.Communication.Cpd.Response;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.HCI;
using CyveZo.Nibelung.HCI.Manager;
using CyveZo.Nibelung.HCI.Manager.Event;
using CyveZo.Nibelung.NoahLink;

namespace CyveZo.Ratatosk.Communication.Cpd.Stack
{
    internal class JalvivikHciLayer : HciLayer, IJalvivikHciLayer
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        public JalvivikHciLayer
        (
            IConnectionFactory connectionFactory,
            ICommunicator communicator,
            IHciEvents hciEvents,
            ICommunicationManager communicationManager,
            IConnectionListUpdater connectionList,
            IEventManager eventManager,
            IAirLink airlink,
            IWaitForL2CapResponseFactory l2CapResponseFactory,
            IRemovedConnectionCache removedConnectionCache,
            ScanReportMerger scanReportMerger,
            CyveZo.Nibelung.NibelungOptions options) :
            base(connectionFactory, communicator, hciEvents, communicationManager, connectionList, eventManager, airlink, l2CapResponseFactory, removedConnectionCache, scanReportMerger, options)
        {
            Logger.Debug("Instantiating {0}() begin", GetType().Name);
        }

        /// <summary>
        /// Sends JalvivikGetFittingAuthKeys and returns what FittingAuthKeysResponse parses; this
        /// method does not inspect the reply's status itself.
        /// </summary>
        public FittingAuthKeysResponse JalvivikGetFittingAuthKeys(ushort keyVersion, ushort keyIndex, ushort type, byte[] hiChallenge)
        {
            if (hiChallenge == null) throw new ArgumentNullException(nameof(hiChallenge));
            // Only a lower bound is checked; the 36b field of the format is where the challenge
            // goes.
            if (hiChallenge.Length < 36) throw new ArgumentException("Must be at least 36 bytes", nameof(hiChallenge));

            // This runs before logging and packing, so it sees the command before anything is
            // built for it.
            EnsureCommandsAreAllowed(JalvivikCommandOpcode.JalvivikGetFittingAuthKeys);

            // The parameter dump is built only when API logging is on, and the challenge appears
            // as "[..]" instead of its bytes.
            if (CyveZo.Nibelung.Core.ApiLoggingHelpers.IsApiLogEnabled(Logger))
            {
                CyveZo.Nibelung.Core.ApiLoggingHelpers.LogApiCall(Logger, CyveZo.Nibelung.Core.ApiLoggingHelpers.DumpParms("JALVIVIK GetFittingAuthKeys", "keyVersion", keyVersion, "keyIndex", keyIndex, "type", type, "hiChallenge", "[..]"));
            }

            // HCI Command: HB HHH36b
            // Opcode: H
            // Reserved: B
            // KeyVersion: HI
            // KeyIndex: HI
            // Type: H
            // Hi challenge data: 36b

            var buffer = StructPack.Pack(
                "HB HHH36b",
                JalvivikCommandOpcode.JalvivikGetFittingAuthKeys,
                0x00, //Reserved
                keyVersion,
                keyIndex,
                type,
                hiChallenge);

            // The response type given here matches the parser registered for this opcode in
            // JalvivikEventManager.
            var response = SendHciCommand<FittingAuthKeysResponse>(JalvivikCommandOpcode.JalvivikGetFittingAuthKeys, buffer);
            return response.Result;
        }

        /// <summary>
        /// Asks for the fitting authentication certificate. The command layout and the challenge
        /// rule are the same as for JalvivikGetFittingAuthKeys; only the opcode is different.
        /// </summary>
        public FittingAuthCertificateResponse JalvivikGetFittingAuthCertificate(ushort keyVersion, ushort keyIndex, ushort type, byte[] hiChallenge)
        {
            if (hiChallenge == null) throw new ArgumentNullException(nameof(hiChallenge));
            if (hiChallenge.Length < 36) throw new ArgumentException("Must be at least 36 bytes", nameof(hiChallenge));

            // Each command is checked under its own opcode, here the certificate one.
            EnsureCommandsAreAllowed(JalvivikCommandOpcode.JalvivikGetFittingAuthCertificate);

            // Logging follows the keys method, with the certificate command's name in the dump.
            if (CyveZo.Nibelung.Core.ApiLoggingHelpers.IsApiLogEnabled(Logger))
            {
                CyveZo.Nibelung.Core.ApiLoggingHelpers.LogApiCall(Logger, CyveZo.Nibelung.Core.ApiLoggingHelpers.DumpParms("JALVIVIK GetFittingAuthCertificate", "keyVersion", keyVersion, "keyIndex", keyIndex, "type", type, "hiChallenge", "[..]"));
            }

            // HCI Command: HB HHH36b
            // Opcode: H
            // Reserved: B
            // KeyVersion: HI
            // KeyIndex: HI
            // Type: H
            // Hi challenge data: 36b

            var buffer = StructPack.Pack(
                "HB HHH36b",
                JalvivikCommandOpcode.JalvivikGetFittingAuthCertificate,
                0x00, //Reserved
                keyVersion,
                keyIndex,
                type,
                hiChallenge);

            // FittingAuthCertificateResponse.CreateFromData builds this reply, so a 2-byte error
            // reply is parsed into an error response rather than rejected.
            var response = SendHciCommand<FittingAuthCertificateResponse>(JalvivikCommandOpcode.JalvivikGetFittingAuthCertificate, buffer);
            return response.Result;
        }

        /// <summary>
        /// Sends the JalvivikGetFittingAuthSessionToken opcode; the command uses the keys layout
        /// with a 32-byte token base key after the challenge.
        /// </summary>
        public FittingAuthFromSessionTokenResponse JalvivikGetFittingAuthKeysFromSessionToken(ushort keyVersion, ushort keyIndex, ushort type, byte[] hiChallenge, byte[] tokenBaseKey)
        {
            if (hiChallenge == null) throw new ArgumentNullException(nameof(hiChallenge));
            if (tokenBaseKey == null) throw new ArgumentNullException(nameof(tokenBaseKey));

            // Null checks for both arrays come before the length checks, so a null array gets
            // ArgumentNullException rather than a length error.
            if (hiChallenge.Length < 36) throw new ArgumentException("Must be at least 36 bytes", nameof(hiChallenge));
            // Unlike the challenge, which may be longer, the token base key must be exactly 32
            // bytes to match the 32b field.
            if (tokenBaseKey.Length != 32) throw new ArgumentException("Must be 32 bytes", nameof(tokenBaseKey));

            EnsureCommandsAreAllowed(JalvivikCommandOpcode.JalvivikGetFittingAuthSessionToken);

            if (CyveZo.Nibelung.Core.ApiLoggingHelpers.IsApiLogEnabled(Logger))
            {
                // Both byte arrays are masked as "[..]" in the log.
                CyveZo.Nibelung.Core.ApiLoggingHelpers.LogApiCall(Logger, CyveZo.Nibelung.Core.ApiLoggingHelpers.DumpParms("JALVIVIK JalvivikGetFittingAuthKeysFromSessionToken", "keyVersion", keyVersion, "keyIndex", keyIndex, "type", type, "hiChallenge", "[..]", "tokenBaseKey", "[..]"));
            }

            // HCI Command: HB HHH36b32b
            // Opcode: H
            // Reserved: B
            // KeyVersion: HI
            // KeyIndex: HI
            // Type: H
            // Hi challenge data: 36b
            // Token base key data: 32b
            var buffer = StructPack.Pack(
                "HB HHH36b32b",
                JalvivikCommandOpcode.JalvivikGetFittingAuthSessionToken,
                0x00, //Reserved
                keyVersion,
                keyIndex,
                type,
                hiChallenge,
                tokenBaseKey);

            // The reply is parsed by FittingAuthFromSessionTokenResponse, the parser registered
            // for JalvivikGetFittingAuthSessionToken.
            var response = SendHciCommand<FittingAuthFromSessionTokenResponse>(JalvivikCommandOpcode.JalvivikGetFittingAuthSessionToken, buffer);
            // The parsed reply's Result is what the caller gets.
            return response.Result;
        }
    }
}
