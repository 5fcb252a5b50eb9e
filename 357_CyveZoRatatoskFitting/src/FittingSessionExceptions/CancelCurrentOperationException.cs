/*
 * Exception for a cancelled current operation, carrying a CancelCurrentOperationErrorCode; every
 * code suggests starting over. Convert passes through exceptions already in this error-code family
 * and wraps anything else with code Unknown, keeping the original as inner exception.
 */
using System;

using CyveZo.Ratatosk.Fitting.Workflows;
using CyveZo.Ratatosk.Product.FittingSessionExceptions;

namespace CyveZo.Ratatosk.Fitting.FittingSessionExceptions{
    public class CancelCurrentOperationException : FittingSessionException<CancelCurrentOperationErrorCode> {
        public CancelCurrentOperationException(string message, CancelCurrentOperationErrorCode errorCode) : base(message, errorCode) {
        }

        /// <summary>
        /// When only a message and inner exception are given, the code defaults to Unknown.
        /// </summary>
        public CancelCurrentOperationException(string message, System.Exception innerException)
            : base(message, CancelCurrentOperationErrorCode.Unknown, innerException) {
        }

        public CancelCurrentOperationException(string message, CancelCurrentOperationErrorCode errorCode, Exception innerException)
            : base(message, errorCode, innerException) {
        }

        protected override SuggestedAction GetSuggestedAction(CancelCurrentOperationErrorCode errorCode) {
            return SuggestedAction.StartOver;
        }

        protected override FittingSessionException<CancelCurrentOperationErrorCode> Convert(System.Exception ex) {
            // Any FittingSessionException with the same error-code type, not only this class, is
            // returned as is.
            var e = ex as FittingSessionException<CancelCurrentOperationErrorCode>;
            if (e != null)
                return e;
            return new CancelCurrentOperationException(ex.Message, CancelCurrentOperationErrorCode.Unknown, ex);
        }
    }
}
