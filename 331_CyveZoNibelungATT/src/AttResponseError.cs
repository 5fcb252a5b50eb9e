/*
 * Represents a failed ATT exchange as a response object, pairing the exception that was raised
 * with its ATT error code. NoMoreData is true only for AttributeNotFound and false for every other
 * code.
 */
using CyveZo.Nibelung.Communication.Base.ATT.Response;
using System;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Communication.Base.L2CAP;

namespace CyveZo.Nibelung.ATT
{
    public class AttResponseError : AttResponseBase, IResponseWithException
    {
        public Exception Exception { get; }
        public AttErrorCode ErrorCode { get; }

        public bool NoMoreData => ErrorCode == AttErrorCode.AttributeNotFound;

        public AttResponseError(Exception exceptionThrown, AttErrorCode errorCode)
        {
            Exception = exceptionThrown;
            ErrorCode = errorCode;
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"ATT Error Code: {ErrorCode} (NoMoreData: {NoMoreData}), Exception: {Exception}";
        }
    }
}
