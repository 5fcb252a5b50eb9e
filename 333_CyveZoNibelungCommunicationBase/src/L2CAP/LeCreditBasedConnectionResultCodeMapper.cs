/*
 * Turns an LeCreditBasedConnectionResult into a readable message through a fixed lookup table. Any
 * value the table lacks falls back to a formatted unknown-result text.
 */
using System.Collections.Generic;
using CyveZo.Nibelung.Communication.Base.L2CAP.Response;

namespace CyveZo.Nibelung.Communication.Base.L2CAP
{
    public static class LeCreditBasedConnectionResultCodeMapper
    {
        /// <summary>
        /// Internal and writable, so code in this assembly can change the fallback text. The result
        /// code is inserted at {0}, and a format without that placeholder simply leaves it out.
        /// </summary>
        internal static string UnknownResultFormatString = "Unknown Result: {0}";

        private static readonly Dictionary<LeCreditBasedConnectionResult, string> ResultCodeToMessageMap = new Dictionary<LeCreditBasedConnectionResult, string>
        {
            [LeCreditBasedConnectionResult.Success] = "Connection successful",
            [LeCreditBasedConnectionResult.LePsmNotSupported] = "LE_PSM not supported",
            [LeCreditBasedConnectionResult.NoResourcesAvailable] = "No resources available",
            [LeCreditBasedConnectionResult.InsufficientAuthentication] = "Insufficient authentication",
            [LeCreditBasedConnectionResult.InsufficientAuthorization] = "Insufficient authorization",
            [LeCreditBasedConnectionResult.InsufficientEncryptionKeySize] = "Insufficient encryption key size",
            [LeCreditBasedConnectionResult.InsufficientEncryption] = "Insufficient encryption",
            [LeCreditBasedConnectionResult.InvalidSourceCid] = "Invalid Source CID",
            [LeCreditBasedConnectionResult.SourceCidAlreadyAllocated] = "Source CID already allocated",
            [LeCreditBasedConnectionResult.UnacceptableParameters] = "Unacceptable parameters",
            [LeCreditBasedConnectionResult.CommandRejected] = "LE Credit Based Connection Request Command Rejected",
        };

        /// <summary>
        /// A value the enum does not define, such as one cast from an unused number, is formatted
        /// as that number. The message then reads "Unknown Result: " followed by the number.
        /// </summary>
        public static string MapResultCodeToString(LeCreditBasedConnectionResult resultCode)
        {
            if (!ResultCodeToMessageMap.TryGetValue(resultCode, out var message))
                return string.Format(UnknownResultFormatString, resultCode);
            return message;
        }
    }
}
