/*
 * Turns a fitting-authentication error code into display text that ends with the code in hex; the
 * message for a code sits at the array position equal to its byte value.
 */
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Ratatosk.Communication.Cpd.Response
{
    internal static class FittingAuthErrorCodeExtensions
    {
        private static readonly string[] ErrorCodeMessages =
        {
            "Success",
            "No Credentials Stored",
            "No Bluetooth Address Stored",
            "Flash Not Locked",
            "No Credential Request Stored",
            "Index Not Accepted",
            "Bad Input Data Length",
            "Version Not Accepted",
            "Checksum Not Accepted",
            "DeviceId Not Accepted",
            "Destination Address Not Accepted",
            "Signature Not Accepted",
            "Requested Credentials Not Supported",
            "Requested Input Not Accepted"
        };
        public static string MapToMessage(this FittingAuthErrorCode errorCode)
        {
            int code = (byte)errorCode;
            if (code >= ErrorCodeMessages.Length)
            {
                // Codes past the end of the table, such as 0x20, give "Unknown Error Code (0x20)".
                return $"Unknown Error Code (0x{code:X2})";
            }

            var message = ErrorCodeMessages[code];
            // Example: code 6 yields "Bad Input Data Length (0x06)".
            return $"{message} (0x{code:X2})";
        }
    }
}
