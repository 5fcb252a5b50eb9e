/*
 * Turns LoLa status codes into readable text. A fixed table keyed by the code's byte value
 * supplies the message, and IsKnownErrorCode tests table membership. MapErrorCodeToString returns
 * the bare message, and MapErrorCodeToStringEx appends the code in hex. Codes missing from the
 * table get a fallback text that shows both the enum value and its hex number, so neither mapping
 * method throws for an unlisted code.
 */
using System.Collections.Generic;

namespace CyveZo.Ratatosk.FittingDongleDriver.LolaService
{
    public static class LolaStatusCodeMapper
    {
        /// <summary>
        /// Keyed by byte so that every lookup casts the enum the same way; because the initializer
        /// adds entries one by one, two members with the same byte value would make the class fail
        /// on first use.
        /// </summary>
        private static readonly Dictionary<byte, string> ErrorCodeToMessageMap = new Dictionary<byte, string>
                                                                                     {
                                                                                         { (byte)LoLaStatusCode.Success, "Success" },
                                                                                         { (byte)LoLaStatusCode.Retry, "Retry" },
                                                                                         { (byte)LoLaStatusCode.ProtocolError, "Protocol Error" },
                                                                                         { (byte)LoLaStatusCode.SizeMismatch, "Size Mismatch" },
                                                                                         { (byte)LoLaStatusCode.RuntimeError, "Runtime Error" },
                                                                                         { (byte)LoLaStatusCode.Busy, "Busy" },
                                                                                         { (byte)LoLaStatusCode.AccessViolation, "Access Violation" },
                                                                                         { (byte)LoLaStatusCode.Interrupted, "Interrupted" },
                                                                                         { (byte)LoLaStatusCode.PreparingRetry, "Preparing Retry" },
                                                                                         { (byte)LoLaStatusCode.Timeout, "Timeout" },
                                                                                         { (byte)LoLaStatusCode.Fail, "Fail" },
                                                                                         { (byte)LoLaStatusCode.UnknownOperation, "Unknown Operation" },
                                                                                         { (byte)LoLaStatusCode.UnknownMemory, "Unknown Memory" }, 
                                                                                         { (byte)LoLaStatusCode.UnsupportedParameter, "Unsupported Parameter" },
                                                                                         { (byte)LoLaStatusCode.AddressOutOfRange, "Address Out Of Range" },
                                                                                         { (byte)LoLaStatusCode.UnsupportedSize, "Unsupported Size" },
                                                                                         { (byte)LoLaStatusCode.AlignmentError, "Alignment Error" },
                                                                                         { (byte)LoLaStatusCode.CertificateTypeUnsupported, "Certificate Type Unsupported" },
                                                                                         { (byte)LoLaStatusCode.CertificateDeviceIdMismatch, "Certificate Device-ID Mismatch" },
                                                                                         { (byte)LoLaStatusCode.CertificateVerificationFailed, "Certificate Verification Failed" },
                                                                                     };

        /// <summary>
        /// {1:X} has no width, so byte 5 prints as 0x5, while {1:X2} in the extended format pads it
        /// to 0x05; {0} shows the enum's name when the value has one and its number otherwise.
        /// </summary>
        private const string UnknownErrorCodeString = "Unknown LOLA Status Code '{0}' (0x{1:X})";
        private const string ExtendedErrorMappingString = "{0} (0x{1:X2})";

        /// <summary>
        /// Membership is tested on the byte value, so this is true for exactly the codes that
        /// MapErrorCodeToString can name.
        /// </summary>
        public static bool IsKnownErrorCode(LoLaStatusCode loLaStatusCode)
        {
            return ErrorCodeToMessageMap.ContainsKey((byte)loLaStatusCode);
        }

        public static string MapErrorCodeToString(LoLaStatusCode loLaStatusCode)
        {
            string message;

            if (ErrorCodeToMessageMap.TryGetValue((byte)loLaStatusCode, out message))
            {
                return message;
            }

            // For example, an unlisted value 200 with no enum name yields Unknown LOLA Status Code
            // '200' (0xC8).
            return string.Format(UnknownErrorCodeString, loLaStatusCode, (byte)loLaStatusCode);
        }

        public static string MapErrorCodeToStringEx(LoLaStatusCode loLaStatusCode)
        {
            string message;

            if (ErrorCodeToMessageMap.TryGetValue((byte)loLaStatusCode, out message))
            {
                // A listed code whose byte is 0x0B comes out as its message followed by (0x0B).
                return string.Format(ExtendedErrorMappingString, message, (byte)loLaStatusCode);
            }

            // The unknown text has no extended form, so both methods give the same output for
            // unlisted codes.
            return string.Format(UnknownErrorCodeString, loLaStatusCode, (byte)loLaStatusCode);
        }
    }
}
