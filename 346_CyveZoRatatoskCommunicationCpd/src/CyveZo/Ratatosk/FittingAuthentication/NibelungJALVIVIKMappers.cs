/*
 * Translates authentication status codes from the library's enum into this layer's enum through a
 * fixed lookup table. GNAuthenticationResult calls the conversion in its constructor, so the
 * mapped value sets its StatusCode and therefore IsSuccess, which is true only for NoError.
 * Nothing else in the type holds state; the table is built once and afterwards only read.
 */
using System.Collections.Generic;
using CyveZo.Ratatosk.Communication.Authentication;
using CyveZo.XPlatform.BLE.TALDERIO.Contracts;

namespace CyveZo.Ratatosk.FittingAuthentication
{
    /// <summary>
    /// Handles nibelung to JALVIVIK mappings
    /// </summary>
    internal static class NibelungJALVIVIKMappers
    {
        /// <summary>
        /// Every entry pairs members of the same name except Ok, which maps to NoError. The table
        /// is filled by the type initializer, and a repeated key in it would make Add throw there,
        /// surfacing as a TypeInitializationException on first use. A library code added later
        /// needs its own entry here, or it will read as ResultUnknown.
        /// </summary>
        private static readonly Dictionary<AuthGnErrorCodes, GNAuthErrorCodes> ErrorCodeMap =
            new Dictionary<AuthGnErrorCodes, GNAuthErrorCodes>
            {
                {AuthGnErrorCodes.Ok,GNAuthErrorCodes.NoError},
                {AuthGnErrorCodes.NoLocalRole,GNAuthErrorCodes.NoLocalRole},
                {AuthGnErrorCodes.GenericFailure,GNAuthErrorCodes.GenericFailure},
                {AuthGnErrorCodes.HiidMismatch,GNAuthErrorCodes.HiidMismatch},
                {AuthGnErrorCodes.InvalidData,GNAuthErrorCodes.InvalidData},
                {AuthGnErrorCodes.InvalidState,GNAuthErrorCodes.InvalidState},
                {AuthGnErrorCodes.InvalidLength,GNAuthErrorCodes.InvalidLength},
                {AuthGnErrorCodes.InvalidParameter,GNAuthErrorCodes.InvalidParameter},
                {AuthGnErrorCodes.InvalidSignature,GNAuthErrorCodes.InvalidSignature},
                {AuthGnErrorCodes.InvalidCertificate,GNAuthErrorCodes.InvalidCertificate},
                {AuthGnErrorCodes.CertificateExpired,GNAuthErrorCodes.CertificateExpired},
                {AuthGnErrorCodes.InvalidToken,GNAuthErrorCodes.InvalidToken},
                {AuthGnErrorCodes.TokenExpired,GNAuthErrorCodes.TokenExpired},
                {AuthGnErrorCodes.TokenMismatch,GNAuthErrorCodes.TokenMismatch},
                {AuthGnErrorCodes.KeyNotFound,GNAuthErrorCodes.KeyNotFound},
                {AuthGnErrorCodes.KeyVersionMismatch,GNAuthErrorCodes.KeyVersionMismatch},
                {AuthGnErrorCodes.DecryptionFailed,GNAuthErrorCodes.DecryptionFailed},
                {AuthGnErrorCodes.EncryptionFailed,GNAuthErrorCodes.EncryptionFailed},
                {AuthGnErrorCodes.MicFailure,GNAuthErrorCodes.MicFailure},
                {AuthGnErrorCodes.Timeout,GNAuthErrorCodes.Timeout},
                {AuthGnErrorCodes.Busy,GNAuthErrorCodes.Busy},
                {AuthGnErrorCodes.NotSupported,GNAuthErrorCodes.NotSupported},
                {AuthGnErrorCodes.NotAuthenticated,GNAuthErrorCodes.NotAuthenticated},
                {AuthGnErrorCodes.AlreadyAuthenticated,GNAuthErrorCodes.AlreadyAuthenticated},
                {AuthGnErrorCodes.SessionNotFound,GNAuthErrorCodes.SessionNotFound},
                {AuthGnErrorCodes.InvalidCredential,GNAuthErrorCodes.InvalidCredential},
                {AuthGnErrorCodes.AccessDenied,GNAuthErrorCodes.AccessDenied},
                {AuthGnErrorCodes.OutOfMemory,GNAuthErrorCodes.OutOfMemory},
                {AuthGnErrorCodes.RetryOnNewConnection,GNAuthErrorCodes.RetryOnNewConnection},
                {AuthGnErrorCodes.RetryAfterRebootSameConnection,GNAuthErrorCodes.RetryAfterRebootSameConnection},
                {AuthGnErrorCodes.RetryOnNewConnectionReasonInvalidToken,GNAuthErrorCodes.RetryOnNewConnectionReasonInvalidToken},
                {AuthGnErrorCodes.RetryAfterReboot,GNAuthErrorCodes.RetryAfterReboot},
                {AuthGnErrorCodes.RetryOnNewConnect,GNAuthErrorCodes.RetryOnNewConnect},
                {AuthGnErrorCodes.RetryAfterRebootAndTokenRetrieve,GNAuthErrorCodes.RetryAfterRebootAndTokenRetrieve},
                {AuthGnErrorCodes.RetryTokenRetrieve,GNAuthErrorCodes.RetryTokenRetrieve},
                {AuthGnErrorCodes.RetryBootOrUseToken,GNAuthErrorCodes.RetryBootOrUseToken},
                {AuthGnErrorCodes.RetryBlockConnection,GNAuthErrorCodes.RetryBlockConnection},
                {AuthGnErrorCodes.ShortedCable,GNAuthErrorCodes.ShortedCable},
                {AuthGnErrorCodes.LeftDKTokeNotExpired, GNAuthErrorCodes.LeftDKTokeNotExpired}
            };

        /// <summary>
        /// TryGetValue turns any code absent from the table into ResultUnknown instead of throwing.
        /// Example: an unmapped library code yields ResultUnknown, which is not NoError, so an
        /// authentication result built from it reports IsSuccess as false and leaves its message
        /// transformer, HIID, token base key and credential fields unset.
        /// </summary>
        public static GNAuthErrorCodes AuthGnErrorCodes_To_GNAuthErrorCodes(AuthGnErrorCodes errorCode) =>
            ErrorCodeMap.TryGetValue(errorCode, out var errorFound)
                ? errorFound
                : GNAuthErrorCodes.ResultUnknown; // ideally we should never enter this case.
    }
}
