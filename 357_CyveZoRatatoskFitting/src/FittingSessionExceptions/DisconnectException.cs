/*
 * Fitting-session exception for disconnect failures, carrying a Side and a DisconnectErrorCode.
 * Convert classifies an arbitrary exception by type through GetErrorCode and GetSide. It then
 * builds a new DisconnectException from that exception's message together with the derived side
 * and code.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.FittingSessionExceptions;

namespace CyveZo.Ratatosk.Fitting.FittingSessionExceptions{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class DisconnectException : FittingSessionSideException<DisconnectErrorCode> {
        
        public DisconnectException(string message, Side side, DisconnectErrorCode errorCode)
            : base(message, side, errorCode) {
        }

        public DisconnectException(string message, Side side, DisconnectErrorCode errorCode, System.Exception innerException)
            : base(message, side, errorCode, innerException) {
        }

        public DisconnectException(AggregateException aggregateException, Side side) :
            base(aggregateException, side) {
        }

        /// <summary>
        /// Wrapping an arbitrary exception directly always gives code Unknown, which suggests
        /// Close; only Convert classifies by type.
        /// </summary>
        public DisconnectException(System.Exception exception, Side side) :
            base(exception.Message, side, DisconnectErrorCode.Unknown, exception) {
            
        }

        /// <summary>
        /// This switch never throws; every code besides the two listed, Unknown included, suggests
        /// Close.
        /// </summary>
        protected override SuggestedAction GetSuggestedAction(DisconnectErrorCode errorCode) {
            switch (errorCode) {
                case (DisconnectErrorCode.DisconnectFailed):
                    return SuggestedAction.StartOver;
                case (DisconnectErrorCode.StopMonitoringFailed):
                    return SuggestedAction.TryAlternativeAction;
                default :
                    return SuggestedAction.Close;
            }
        }

        /// <summary>
        /// An existing DisconnectException keeps its code. Otherwise a CommunicationException maps
        /// to DisconnectFailed (StartOver), a MonitoringException to StopMonitoringFailed
        /// (TryAlternativeAction), and anything else to Unknown.
        /// </summary>
        private DisconnectErrorCode GetErrorCode(System.Exception ex) {
            var exception = ex as DisconnectException;
            if (exception != null)
            {
                return exception.ErrorCode;
            }
            if (ex is CommunicationException)
            {
                return DisconnectErrorCode.DisconnectFailed;
            }

            if (ex is MonitoringException)
            {
                return DisconnectErrorCode.StopMonitoringFailed;
            }
            return DisconnectErrorCode.Unknown;
        }

        /// <summary>
        /// A CommunicationException whose Side is null, or any unrecognised type, is treated as
        /// Side.Both.
        /// </summary>
        private static Side GetSide(System.Exception exception)
        {
            var disconnectException = exception as DisconnectException;
            if (disconnectException != null)
            {
                return disconnectException.Side;
            }

            var communicationException = exception as CommunicationException;
            if (communicationException != null)
            {
                return communicationException.Side ?? Side.Both;
            }
            return Side.Both;
        }

        protected override FittingSessionException<DisconnectErrorCode> Convert(System.Exception ex) {
            var disconnectErrorCode = GetErrorCode(ex);
            var side = GetSide(ex);
            return new DisconnectException(ex.Message, side, disconnectErrorCode);
        }
    }
}
