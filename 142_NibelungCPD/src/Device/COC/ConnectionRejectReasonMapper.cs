/*
 * Translates between the lower L2CAP layer's LE credit-based connection result codes and this
 * library's ConnectionRejectReason, and turns a reason into readable text. Connect uses the first
 * direction to attach a reason to the exception it throws when a connection request is refused.
 * The reverse direction is an extension method on ConnectionRejectReason. Each of the three
 * methods is a switch that throws ArgumentOutOfRangeException for any value without a case,
 * including an integer cast to the enum outside its named members.
 */
using System;
using CyveZo.Nibelung.Communication.Base.L2CAP.Response;

namespace Nibelung.CPD.Device.COC
{
    static class ConnectionRejectReasonMapper
    {
        /// <summary>
        /// Each lower-layer result maps to the reason of the same name, apart from Success, which
        /// maps to None.
        /// </summary>
        public static ConnectionRejectReason L2CapResultToConnectionRejectReason(LeCreditBasedConnectionResult result)
        {
            switch (result)
            {
                // Success has a case, so a success code carried by a refusal exception still
                // yields None rather than an exception.
                case LeCreditBasedConnectionResult.Success:
                    return ConnectionRejectReason.None;
                case LeCreditBasedConnectionResult.LePsmNotSupported:
                    return ConnectionRejectReason.LePsmNotSupported;
                case LeCreditBasedConnectionResult.NoResourcesAvailable:
                    return ConnectionRejectReason.NoResourcesAvailable;
                case LeCreditBasedConnectionResult.InsufficientAuthentication:
                    return ConnectionRejectReason.InsufficientAuthentication;
                case LeCreditBasedConnectionResult.InsufficientAuthorization:
                    return ConnectionRejectReason.InsufficientAuthorization;
                case LeCreditBasedConnectionResult.InsufficientEncryptionKeySize:
                    return ConnectionRejectReason.InsufficientEncryptionKeySize;
                case LeCreditBasedConnectionResult.InsufficientEncryption:
                    return ConnectionRejectReason.InsufficientEncryption;
                case LeCreditBasedConnectionResult.InvalidSourceCid:
                    return ConnectionRejectReason.InvalidSourceCid;
                case LeCreditBasedConnectionResult.SourceCidAlreadyAllocated:
                    return ConnectionRejectReason.SourceCidAlreadyAllocated;
                case LeCreditBasedConnectionResult.UnacceptableParameters:
                    return ConnectionRejectReason.UnacceptableParameters;
                case LeCreditBasedConnectionResult.CommandRejected:
                    return ConnectionRejectReason.CommandRejected;
            }
            // Reached only for values with no case; inside Connect's catch block this exception
            // replaces the connect exception and is not wrapped.
            throw new ArgumentOutOfRangeException(nameof(result), result, "Unknown LeCreditBasedConnectionResult value");
        }


        /// <summary>
        /// Being an extension method, it can be called as
        /// reason.ConnectionRejectReasonToL2CapResult().
        /// </summary>
        public static LeCreditBasedConnectionResult ConnectionRejectReasonToL2CapResult(this ConnectionRejectReason reason)
        {
            switch (reason)
            {
                case ConnectionRejectReason.None:
                    return LeCreditBasedConnectionResult.Success;
                case ConnectionRejectReason.LePsmNotSupported:
                    return LeCreditBasedConnectionResult.LePsmNotSupported;
                case ConnectionRejectReason.NoResourcesAvailable:
                    return LeCreditBasedConnectionResult.NoResourcesAvailable;
                case ConnectionRejectReason.InsufficientAuthentication:
                    return LeCreditBasedConnectionResult.InsufficientAuthentication;
                case ConnectionRejectReason.InsufficientAuthorization:
                    return LeCreditBasedConnectionResult.InsufficientAuthorization;
                case ConnectionRejectReason.InsufficientEncryptionKeySize:
                    return LeCreditBasedConnectionResult.InsufficientEncryptionKeySize;
                case ConnectionRejectReason.InsufficientEncryption:
                    return LeCreditBasedConnectionResult.InsufficientEncryption;
                case ConnectionRejectReason.InvalidSourceCid:
                    return LeCreditBasedConnectionResult.InvalidSourceCid;
                case ConnectionRejectReason.SourceCidAlreadyAllocated:
                    return LeCreditBasedConnectionResult.SourceCidAlreadyAllocated;
                case ConnectionRejectReason.UnacceptableParameters:
                    return LeCreditBasedConnectionResult.UnacceptableParameters;
                case ConnectionRejectReason.CommandRejected:
                    return LeCreditBasedConnectionResult.NoResourcesAvailable;
            }
            throw new ArgumentOutOfRangeException(nameof(reason), reason, "Unknown ConnectionRejectReason value");
        }

        /// <summary>
        /// Gives fixed English display text for each reason, for example None gives "Success" and
        /// InvalidSourceCid gives "Invalid Source CID".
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
            // As in the other two methods, a value outside the listed cases raises
            // ArgumentOutOfRangeException and carries that value.
            throw new ArgumentOutOfRangeException(nameof(reason), reason, "Unknown ConnectionRejectReason value");
        }
    }
}
