/*
 * Converts the error code of an ATT error response into an exception object that carries the
 * request opcode, attribute handle and connection handle. Each instance builds its own table of
 * factory delegates keyed by error code. MapErrorCodeToException looks up a factory through
 * TryToMapAndThrowAttException, and when none applies it falls back to a plain
 * AttErrorResponseException that records the code itself. AddAttErrorException changes only the
 * instance it is called on.
 */
using System.Collections.Generic;
using CyveZo.Nibelung.ATT.Exceptions.Response;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.ATT
{
    /// <summary>
    /// Maps the ATT error codes to an ATT error response exception.
    /// </summary>
    internal class AttErrorCodeToExceptionMapper
    {
        /// <summary>
        /// Per-instance table, filled by the constructor. Entries can still be added or replaced
        /// later through AddAttErrorException.
        /// </summary>
        private readonly Dictionary<AttErrorCode, MapAndGetAttException> _attMapThrowAttExceptionMap = null;

        public AttErrorCodeToExceptionMapper()
        {
            _attMapThrowAttExceptionMap = GetStandardAttExceptionMappers();
        }

        /// <summary>
        /// Maps an ATT error code to its corresponding Exception.
        /// </summary>
        public AttErrorResponseException MapErrorCodeToException(AttErrorCode errorCode, RequestCommandOpcode requestOpcode, AttributeHandle attributeHandle, ConnectionHandle connectionHandle)
        {
            // Try to map it to a known attException, and then return that
            AttErrorResponseException exception = TryToMapAndThrowAttException(errorCode, requestOpcode, attributeHandle, connectionHandle);
            // A null result means either that no factory is registered for the code or that the
            // registered factory returned null. Both cases take the generic path below.
            if (exception != null)
            {
                return exception;
            }

            // Otherwise Wrap it in a generic ATT Error Response Exception
            return new AttErrorResponseException(requestOpcode, attributeHandle, connectionHandle, errorCode);
        }

        public void AddAttErrorException(AttErrorCode errorCode, MapAndGetAttException attException)
        {
            // Replaces any existing factory for the code, including the standard ones, so a caller
            // can substitute its own exception type for a given code.
            _attMapThrowAttExceptionMap[errorCode] = attException;
        }

        /// <summary>
        /// Returns the exception built by the registered factory without throwing it, leaving the
        /// caller to decide whether to throw.
        /// </summary>
        private AttErrorResponseException TryToMapAndThrowAttException(AttErrorCode errorCode, RequestCommandOpcode attOpcode, AttributeHandle attributeHandle, ConnectionHandle connectionHandle)
        {
            // Try to map it to a known attException, and then return that
            if (_attMapThrowAttExceptionMap.TryGetValue(errorCode, out var mapAndThrowAttException))
            {
                return mapAndThrowAttException(attOpcode, attributeHandle, connectionHandle);
            }

            return null;   
        }

        private static Dictionary<AttErrorCode, MapAndGetAttException> GetStandardAttExceptionMappers()
        {
            // Standard codes that have a dedicated exception type. Codes left out, such as NoError
            // and CommandCanceled, get the generic AttErrorResponseException instead. Each lambda
            // receives the opcode, attribute handle and connection handle in that order and passes
            // them straight to the constructor.
            return new Dictionary<AttErrorCode, MapAndGetAttException>
            {
                { AttErrorCode.InvalidHandle, (o, a, c) => new AttInvalidHandleException(o, a, c)},
                { AttErrorCode.ReadNotPermitted, (o, a, c) => new AttReadNotPermittedException(o, a, c)},
                { AttErrorCode.WriteNotPermitted, (o, a, c) => new AttWriteNotPermittedException(o, a, c)},
                { AttErrorCode.InvalidPDU, (o, a, c) => new AttInvalidPduException(o, a, c)},
                { AttErrorCode.InsufficientAuthentication, (o, a, c) => new AttInsufficientAuthenticationException(o, a, c)},
                { AttErrorCode.RequestNotSupported, (o, a, c) => new AttRequestNotSupportedException(o, a, c)},
                { AttErrorCode.InvalidOffset, (o, a, c) => new AttInvalidOffsetException(o, a, c)},
                { AttErrorCode.InsufficientAuthorization, (o, a, c) => new AttInsufficientAuthorzationException(o, a, c)},
                { AttErrorCode.PrepareQueueFull, (o, a, c) => new AttPrepareQueueFullException(o, a, c)},
                { AttErrorCode.AttributeNotFound, (o, a, c) => new AttAttributeNotFoundException(o, a, c)},
                { AttErrorCode.AttributeTooLong, (o, a, c) => new AttAttributeTooLongException(o, a, c)},
                { AttErrorCode.InsufficientEncryptionKeySize, (o, a, c) => new AttInsufficientEncryptionKeySizeException(o, a, c)},
                { AttErrorCode.InvalidAttributeValueLength, (o, a, c) => new AttInvalidAttributeValueLengthException(o, a, c)},
                { AttErrorCode.UnlikelyError, (o, a, c) => new AttUnlikelyErrorException(o, a, c)},
                { AttErrorCode.InsufficientEncryption, (o, a, c) => new AttInsufficientEncryptionException(o, a, c)},
                { AttErrorCode.UnsupportedGroupType, (o, a, c) => new AttUnsupportedGroupTypeException(o, a, c)},
                { AttErrorCode.InsufficientResources, (o, a, c) => new AttInsufficientResourcesException(o, a, c)},
            };
        }
    }
}
