/*
 * Fitting-session exception for detection failures, carrying only a DetectErrorCode and no side.
 * GetSuggestedAction maps each known code to an action. Convert passes DetectException instances
 * through and wraps any other exception with code Unknown.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.FittingSessionExceptions;

namespace CyveZo.Ratatosk.Fitting.FittingSessionExceptions{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class DetectException : FittingSessionException<DetectErrorCode> {

        /// <summary>
        /// Builds an exception with an empty message, so the error code is the only detail it
        /// carries.
        /// </summary>
        internal DetectException(DetectErrorCode errorCode)
            : base(string.Empty, errorCode) {
        }

        internal DetectException(string message, DetectErrorCode errorCode)
            : base(message, errorCode) {
        }

        internal DetectException(string message, DetectErrorCode errorCode, System.Exception inner)
            : base (message, errorCode, inner){
        }

        /// <summary>
        /// An aggregate of several failures is always reported as MultipleErrors, which suggests
        /// Cancel.
        /// </summary>
        internal DetectException(AggregateException aggregateException) : 
            base(aggregateException, DetectErrorCode.MultipleErrors) {
        }

        protected override SuggestedAction GetSuggestedAction(DetectErrorCode errorCode) {
            switch (errorCode) {
                case DetectErrorCode.StartDetectFailed:
                case DetectErrorCode.DetectionProtocolsAreNotSupported:
                case DetectErrorCode.FatalScanError:
                    return SuggestedAction.Close;
                case DetectErrorCode.Unknown:
                case DetectErrorCode.MultipleErrors:
                case DetectErrorCode.UnexpectedError:
                    return SuggestedAction.Cancel;
                // AlreadyDetecting is the only code that suggests Restart.
                case DetectErrorCode.AlreadyDetecting:
                    return SuggestedAction.Restart;
                case DetectErrorCode.NotAllNodesFound:
                case DetectErrorCode.WorkflowBusy:
                    return SuggestedAction.StartOver;
                case DetectErrorCode.StopDetectFailed:
                    return SuggestedAction.TryAlternativeAction;
                // Codes without a case throw NotSupportedException, so each new DetectErrorCode
                // needs a mapping here.
                default:
                    throw new NotSupportedException(string.Format("{0} does not have a matching suggested action",errorCode));
            }
        }

        protected override FittingSessionException<DetectErrorCode> Convert(System.Exception ex) {
            var e = ex as DetectException;
            if (e != null)
                return e;
            // The original exception is kept as inner exception and its message is reused.
            return new DetectException(ex.Message, GetErrorCode(ex), ex);
        }

        /// <summary>
        /// Reads the code from a DetectException and gives Unknown for every other type.
        /// </summary>
        private static DetectErrorCode GetErrorCode(System.Exception ex) {
            var exception = ex as DetectException;
            if (exception != null) {
                return exception.ErrorCode;
            }

            return DetectErrorCode.Unknown;
        }
    }
}
