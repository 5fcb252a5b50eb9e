using System;
using System.Collections.Generic;
using CyveZo.Nibelung.Communication.Base.SMP;

namespace CyveZo.Nibelung.SMP
{
    /// <summary>
    /// Maps <see cref="SmpErrorCode"/>s to human readable strings.
    /// </summary>
    /// <remarks>
    /// This class acts as a global registry. If you add your own manufacturer specific (or add missing) error codes, remember that any others
    /// class in the project will use the same mappings, meaning they will see your additions as well.
    /// </remarks>
    public static class SmpErrorCodeMapper
    {
        /// <summary>
        /// The doubled braces leave a literal {0} placeholder after interpolation, so string.Format
        /// later inserts the error code's enum name, or its number when the value has no name.
        /// </summary>
        internal static string UnknownErrorFormatString = $"Unknown SMP Error: {{0}}";

        /// <summary>
        /// Shared mutable state with no locking: AddErrorCode and RemoveErrorCode change it for
        /// every caller, and concurrent writes or enumeration during a write are not guarded.
        /// </summary>
        private static readonly Dictionary<SmpErrorCode, string> ErrorCodeToMessageMap = new Dictionary<SmpErrorCode, string>
        {
            { SmpErrorCode.NoError,                        "Success"},
            { SmpErrorCode.PasskeyEntryFailed,             $"The user input of passkey failed," +
                                                               $" for example, the user canceled the operation"},
            { SmpErrorCode.OobNotAvailable,                $"The OOB data is not available"},
            { SmpErrorCode.AuthenticationRequirements,     $"The pairing procedure cannot be performed as authentication requirements" +
                                                               $" cannot be met due to IO capabilities of one or both devices"},
            { SmpErrorCode.ConfirmValueFailed,             $"The confirm value does not match the calculated compare value"},
            { SmpErrorCode.PairingNotSupported,            $"Pairing is not supported by the device"},
            { SmpErrorCode.EncryptionKeySize,              $"The resultant encryption key size is insufficient for the security requirements of this device"},
            { SmpErrorCode.CommandNotSupported,            $"The SMP command received is not supported on this device"},
            { SmpErrorCode.UnspecifiedReason,              $"Pairing failed due to an unspecified reason"},
            { SmpErrorCode.RepeatedAttempts,               $"Pairing or authentication procedure is disallowed because too little time has elapsed" +
                                                               $" since last pairing request or security request"},
            { SmpErrorCode.InvalidParameters,              $"The Invalid Parameters error code indicates that the command length is invalid or" +
                                                               $" that a parameter is outside of the specified range"},
            { SmpErrorCode.DHKeyCheckFailed,               $"Indicates to the remote device that the DHKey Check value received doesn’t match" +
                                                               $" the one calculated by the local device"},
            { SmpErrorCode.NumericComparisonFailed,        $"Indicates that the confirm values in the numeric comparison protocol do not match"},
            { SmpErrorCode.PairingInProgress,              $"Indicates that the pairing over the LE transport failed due to a Pairing Request sent" +
                                                               $" over the BR/EDR transport in process"},
            { SmpErrorCode.CrossTransportKeyDerivationGeneration,
                                                           $"Indicates that the BR/EDR Link Key generated on the BR/EDR transport cannot be used" +
                                                               $" to derive and distribute keys for the LE transport"},
        };

        /// <summary>
        /// Map <see cref="SmpErrorCode"/> to a human readable string.
        /// If the error code isn't known, this method will return <see cref="UnknownErrorFormatString"/> with the specified error code value.
        /// </summary>
        /// <param name="errorCode">The error code value to map.</param>
        /// <returns>Human readable error message.</returns>
        /// <remarks>
        /// This method uses a global registry of all <see cref="SmpErrorCode"/>s known to this class.
        /// If you add your own manufacturer specific error codes, remember that any others
        /// class in the project will use the same mappings, meaning they will see your additions as well.
        /// </remarks>
        public static string MapErrorCodeToString(SmpErrorCode errorCode)
        {
            // A missing code is not an error here; the caller always gets a message, never an
            // exception.
            return !ErrorCodeToMessageMap.TryGetValue(errorCode, out string message) ?
                //Show that we didnt find the error code, and print the value
                string.Format(UnknownErrorFormatString, errorCode) :
                //Otherwise print out te found message
                message;
        }

        /// <summary>
        /// Adds (or changes) an existing <see cref="SmpErrorCode"/> mapping.
        /// </summary>
        /// <param name="errorCode">The <see cref="SmpErrorCode"/> value to add/change.</param>
        /// <param name="message">The human readable message to map this error code to.</param>
        /// <remarks>
        /// This class acts as a global registry. If you add your own manufacturer specific (or add missing) error codes, remember that any others
        /// class in the project will use the same mappings, meaning they will see your additions as well.
        /// </remarks>
        public static void AddErrorCode(SmpErrorCode errorCode, string message)
        {
            // Null is rejected so MapErrorCodeToString never returns null for a registered code;
            // an empty string is still accepted.
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            // The indexer overwrites an existing entry instead of throwing, so this both adds and
            // replaces.
            ErrorCodeToMessageMap[errorCode] = message;
        }

        /// <summary>
        /// Removes an existing <see cref="SmpErrorCode"/> mapping if such exists.
        /// If the <see cref="SmpErrorCode"/> isn't known, calling this method has no effect.
        /// </summary>
        /// <param name="errorCode">The <see cref="SmpErrorCode"/> value to remove.</param>
        /// <remarks>
        /// This class acts as a global registry. If you add your own manufacturer specific (or add missing) error codes, remember that any others
        /// class in the project will use the same mappings, meaning they will see your additions as well.
        /// </remarks>
        public static void RemoveErrorCode(SmpErrorCode errorCode)
        {
            // Dictionary.Remove returns false for an absent key, so removing an unknown code is a
            // no-op.
            ErrorCodeToMessageMap.Remove(errorCode);
        }

        /// <summary>
        /// Checks if the specified <see cref="SmpErrorCode"/> is one of the known error codes to this class.
        /// </summary>
        /// <param name="errorCode">The <see cref="SmpErrorCode"/> value to check.</param>
        /// <returns>true if the error code is known, false otherwise.</returns>
        /// <remarks>
        /// This class acts as a global registry. If you add your own manufacturer specific (or add missing) error codes, remember that any others
        /// class in the project will use the same mappings, meaning they will see your additions as well.
        /// </remarks>
        public static bool IsKnownErrorCode(SmpErrorCode errorCode)
        {
            return ErrorCodeToMessageMap.ContainsKey(errorCode);
        }

        /// <summary>
        /// Enumerates all known <see cref="SmpErrorCode"/>s.
        /// </summary>
        /// <remarks>
        /// This class acts as a global registry. If you add your own manufacturer specific (or add missing) error codes, remember that any others
        /// class in the project will use the same mappings, meaning they will see your additions as well.
        /// </remarks>
        public static IEnumerable<Tuple<SmpErrorCode, string>> GetAllSmpErrorCodes()
        {
            // Lazily enumerated, so calling AddErrorCode or RemoveErrorCode while this is being
            // iterated makes the Dictionary enumerator throw.
            foreach (KeyValuePair<SmpErrorCode, string> pair in ErrorCodeToMessageMap)
            {
                // Each pair is wrapped in a new Tuple so callers cannot reach the dictionary
                // itself.
                yield return new Tuple<SmpErrorCode, string>(pair.Key, pair.Value);
            }
        }
    }
}
