/*
 * Fitting-session exception for synchronization failures, carrying a Side and a
 * SynchronizeErrorCode. Unknown suggests Cancel, WorkflowBusy suggests StartOver, and every other
 * code suggests Close without throwing.
 */
using System.Diagnostics.CodeAnalysis;

using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.FittingSessionExceptions;

namespace CyveZo.Ratatosk.Fitting.FittingSessionExceptions{
    public class SynchronizeException : FittingSessionSideException<SynchronizeErrorCode> {
        public SynchronizeException(string message, Side side, SynchronizeErrorCode errorCode)
            : base(message, side, errorCode) {
        }

        public SynchronizeException(string message, Side side, SynchronizeErrorCode errorCode, System.Exception innerException)
            : base(message, side, errorCode, innerException) {
        }

        /// <summary>
        /// No error code is passed here; the base constructor receives only the aggregate and the
        /// side.
        /// </summary>
        public SynchronizeException(System.AggregateException aggregateException, Side side)
            : base(aggregateException, side) {
        }

        protected override SuggestedAction GetSuggestedAction(SynchronizeErrorCode errorCode) {
            switch (errorCode){
                case SynchronizeErrorCode.Unknown:
                    return SuggestedAction.Cancel;
                case SynchronizeErrorCode.WorkflowBusy:
                    return SuggestedAction.StartOver;
                default:
                    return SuggestedAction.Close;
            }
        }
        
        /// <summary>
        /// Existing SynchronizeException instances pass through. Any other exception is wrapped
        /// with code Unknown, the converting instance's Side, and the original as inner exception.
        /// </summary>
        protected override FittingSessionException<SynchronizeErrorCode> Convert(System.Exception ex) {
            var e = ex as SynchronizeException;
            if (e != null)
                return e;
            return new SynchronizeException(ex.Message, this.Side, SynchronizeErrorCode.Unknown, ex);
        }
    }
}
