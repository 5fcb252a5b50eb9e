/*
 * Turns ATT error codes into readable messages through one static dictionary shared by the whole
 * process. The table starts with a message for each standard code. AddErrorCode can add or replace
 * entries at runtime. IsKnownErrorCode, MapErrorCodeToString and GetAllAttErrorCodes all read that
 * same table, so once a code is added, each of them sees it.
 */
using System;
using System.Collections.Generic;

namespace CyveZo.Nibelung.ATT
{
    /// <summary>
    /// ATT protocol layer error code mapper. Provides access to the String representation of
    /// an ATT error code.
    /// </summary>
    public static class AttErrorCodeMapper
    {
        /// <summary>
        /// Composite format used for codes that are not in the table. The X specifier prints the
        /// enum's numeric value in hexadecimal, padded to the width of its underlying type, so with
        /// a byte-backed enum the value 0x80 renders as Unknown ATT Error (0x80).
        /// </summary>
        private const string UnknownErrorCodeString = "Unknown ATT Error (0x{0:X})";

        /// <summary>
        /// Starting table. NoError is included so that success maps to a message rather than to the
        /// unknown-code format.
        /// </summary>
        private static readonly Dictionary<AttErrorCode, string> ErrorCodeToMessageMap =
            new Dictionary<AttErrorCode, string>
                {
                    {AttErrorCode.NoError, "Success"},
                    {AttErrorCode.InvalidHandle, "The attribute handle given was not valid on this server"},
                    {AttErrorCode.ReadNotPermitted, "The attribute cannot be read"},
                    {AttErrorCode.WriteNotPermitted, "The attribute cannot be written"},
                    {AttErrorCode.InvalidPDU, "The attribute PDU was invalid"},
                    {AttErrorCode.InsufficientAuthentication, "The attribute requires authentication before it can be read or written"},
                    {AttErrorCode.RequestNotSupported, "Attribute server does not support the request received from the client"},
                    {AttErrorCode.InvalidOffset, "Offset specified was past the end of the attribute"},
                    {AttErrorCode.InsufficientAuthorization, "The attribute requires authorization before it can be read or written"},
                    {AttErrorCode.PrepareQueueFull, "Too many prepare writes have been queued"},
                    {AttErrorCode.AttributeNotFound, "No attribute found within the given attribute handle range"},
                    {AttErrorCode.AttributeTooLong, "The attribute cannot be read or written using the Read Blob Request"},
                    {AttErrorCode.InsufficientEncryptionKeySize, "The Encryption Key Size used for encrypting this link is insufficient"},
                    {AttErrorCode.InvalidAttributeValueLength, "The attribute value length is invalid for the operation"},
                    {AttErrorCode.UnlikelyError, "The attribute request encountered an unlikely error"},
                    {AttErrorCode.InsufficientEncryption, "The attribute requires encryption before it can be read or written"},
                    {AttErrorCode.UnsupportedGroupType, "The attribute type is not a supported grouping attribute as defined by a higher layer specification."},
                    {AttErrorCode.InsufficientResources, "Insufficient Resources to complete the request"},
                    {AttErrorCode.CommandCanceled, "Command was canceled by higher layer"}
                };

        /// <summary>
        /// Add a error code.
        /// </summary>
        public static void AddErrorCode(AttErrorCode errorCode, String message)
        {
            // Assigning through the indexer overwrites the message of a code that is already
            // present instead of throwing on a duplicate. A null message is rejected before the
            // table changes.
            ErrorCodeToMessageMap[errorCode] = message ?? throw new ArgumentNullException(nameof(message));
        }

        /// <summary>
        /// Test if a error code is known.
        /// </summary>
        public static bool IsKnownErrorCode(AttErrorCode errorCode)
        {
            return ErrorCodeToMessageMap.ContainsKey(errorCode);
        }

        /// <summary>
        /// Maps a ATT error code to its string representation.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <returns>String</returns>
        public static string MapErrorCodeToString(AttErrorCode errorCode)
        {
            if (!ErrorCodeToMessageMap.TryGetValue(errorCode, out var result))
            {
                // Codes with no entry, including values that are not named members of the enum,
                // still produce a message instead of an exception.
                return string.Format(UnknownErrorCodeString, errorCode);
            }

            return result;
        }

        public static IEnumerable<Tuple<AttErrorCode, String>> GetAllAttErrorCodes()
        {
            // Lazy iterator over the live table, so pairs are produced only as enumeration
            // advances. Adding a new code while a caller is still enumerating makes the next step
            // throw InvalidOperationException.
            foreach (var pair in ErrorCodeToMessageMap)
            {
                yield return new Tuple<AttErrorCode, String>(pair.Key, pair.Value);
            }
        }
    }
}
