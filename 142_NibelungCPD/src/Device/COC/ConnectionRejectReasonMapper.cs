using System;
using CyveZo.Nibelung.Communication.Base.L2CAP.Response;

namespace Nibelung.CPD.Device.COC
{
    /// <summary>
    /// Translates between L2CAP connection results and the library's reject reasons, and gives
    /// display text. Each method throws ArgumentOutOfRangeException for a value without a case, so
    /// a new enum member needs a case in every switch.
    /// </summary>
    static class ConnectionRejectReasonMapper
    {
        public static ConnectionRejectReason L2CapResultToConnectionRejectReason(LeCreditBasedConnectionResult result)
        {
            switch (result)
            {
                // Success maps to None, so a successful result can be passed here without
                // throwing.
                case LeCreditBasedConnectionResult.ConnectionSuccesful:
                    return ConnectionRejectReason.None;
                case LeCreditBasedConnectionResult.ConnectionRefusedLePsmnotSupported:
                    return ConnectionRejectReason.LePsmNotSupported;
                case LeCreditBasedConnectionResult.ConnectionRefusedNoResourcesAvailable:
                    return ConnectionRejectReason.NoResourcesAvailable;
                case LeCreditBasedConnectionResult.ConnectionRefusedInsufficientAuthentication:
                    return ConnectionRejectReason.InsufficientAuthentication;
                case LeCreditBasedConnectionResult.ConnectionRefusedInsufficientAuthorization:
                    return ConnectionRejectReason.InsufficientAuthorization;
                case LeCreditBasedConnectionResult.ConnectionRefusedInsufficientEncKeySize:
                    return ConnectionRejectReason.InsufficientEncryptionKeySize;
                case LeCreditBasedConnectionResult.ConnectionRefusedInsufficientEncryption:
                    return ConnectionRejectReason.InsufficientEncryption;
                case LeCreditBasedConnectionResult.ConnectionRefusedInvalidSouceCid:
                    return ConnectionRejectReason.InvalidSourceCid;
                case LeCreditBasedConnectionResult.ConnectionRefusedSouceCidAlreadyAllocated:
                    return ConnectionRejectReason.SourceCidAlreadyAllocated;
                case LeCreditBasedConnectionResult.ConnectionRefusedUnacceptableParameters:
                    return ConnectionRejectReason.UnacceptableParameters;
                case LeCreditBasedConnectionResult.LECreditBasedConnectionReqCommandRejected:
                    return ConnectionRejectReason.CommandRejected;
            }
            throw new ArgumentOutOfRangeException(nameof(result), result, "Unknown LeCreditBasedConnectionResult value");
        }


        /// <summary>
        /// Maps a reject reason back to an L2CAP result code. Unknown reasons throw rather than
        /// falling back to a default.
        /// </summary>
        public static LeCreditBasedConnectionResult ConnectionRejectReasonToL2CapResult(ConnectionRejectReason reason)
        {
            switch (reason)
            {
                case ConnectionRejectReason.None:
                    return LeCreditBasedConnectionResult.ConnectionSuccesful;
                case ConnectionRejectReason.LePsmNotSupported:
                    return LeCreditBasedConnectionResult.ConnectionRefusedLePsmnotSupported;
                case ConnectionRejectReason.NoResourcesAvailable:
                    return LeCreditBasedConnectionResult.ConnectionRefusedNoResourcesAvailable;
                case ConnectionRejectReason.InsufficientAuthentication:
                    return LeCreditBasedConnectionResult.ConnectionRefusedInsufficientAuthentication;
                case ConnectionRejectReason.InsufficientAuthorization:
                    return LeCreditBasedConnectionResult.ConnectionRefusedInsufficientAuthorization;
                case ConnectionRejectReason.InsufficientEncryptionKeySize:
                    return LeCreditBasedConnectionResult.ConnectionRefusedInsufficientEncKeySize;
                case ConnectionRejectReason.InsufficientEncryption:
                    return LeCreditBasedConnectionResult.ConnectionRefusedInsufficientEncryption;
                case ConnectionRejectReason.InvalidSourceCid:
                    return LeCreditBasedConnectionResult.ConnectionRefusedInvalidSouceCid;
                case ConnectionRejectReason.SourceCidAlreadyAllocated:
                    return LeCreditBasedConnectionResult.ConnectionRefusedSouceCidAlreadyAllocated;
                case ConnectionRejectReason.UnacceptableParameters:
                    return LeCreditBasedConnectionResult.ConnectionRefusedUnacceptableParameters;
                case ConnectionRejectReason.CommandRejected:
                    return LeCreditBasedConnectionResult.ConnectionRefusedNoResourcesAvailable;
            }
            throw new ArgumentOutOfRangeException(nameof(reason), reason, "Unknown ConnectionRejectReason value");
        }

        /// <summary>
        /// Display text for a reason. None reads "Success" rather than describing a refusal.
        /// </summary>
        public static string MapConnectionRejectReasonToString(ConnectionRejectReason reason)
        {
            switch (reason)
            {
                case ConnectionRejectReason.None:
                    return "Success";
                case ConnectionRejectReason.LePsmNotSupported:
                    return "PSM Not Supported";
                case ConnectionRejectReason.NoResourcesAvailable:
                    return "No Resources Available";
                case ConnectionRejectReason.InsufficientAuthentication:
                    return "Insufficient Authentication";
                case ConnectionRejectReason.InsufficientAuthorization:
                    return "Insufficient Authorization";
                case ConnectionRejectReason.InsufficientEncryptionKeySize:
                    return "Insufficient Encryption Key Size";
                case ConnectionRejectReason.InsufficientEncryption:
                    return "Insufficient Encryption";
                case ConnectionRejectReason.InvalidSourceCid:
                    return "Invalid Source CID";
                case ConnectionRejectReason.SourceCidAlreadyAllocated:
                    return "Source CID Already Allocated";
                case ConnectionRejectReason.UnacceptableParameters:
                    return "Unacceptable Parameters";
                case ConnectionRejectReason.CommandRejected:
                    return "LE Credit Based Connection Request Command Rejected";
            }
            throw new ArgumentOutOfRangeException(nameof(reason), reason, "Unknown ConnectionRejectReason value");
        }
    }
}
