/*
 * Reports a failed SMP exchange as a response that carries both the exception and the SMP error
 * code. NoMoreData is always false.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Communication.Base.SMP;

namespace CyveZo.Nibelung.SMP.Domain
{
    public class SmpResponseError : SmpResponseBase, IResponseWithException
    {
        public Exception Exception { get; }

        public bool NoMoreData => false;

        public SmpErrorCode ErrorCode { get;  }

        public SmpResponseError(Exception exceptionThrown, SmpErrorCode errorCode)
        {
            // Neither argument is checked, so Exception may be null.
            Exception = exceptionThrown;
            ErrorCode = errorCode;
        }

        [ExcludeFromCodeCoverage]
        public override string ToString() => $"SMP Error Code: {ErrorCode} (NoMoreData: {NoMoreData}), Exception: {Exception}";

    }
}
