/*
 * Fitting-session exception for connection failures, carrying a Side and a ConnectErrorCode. When
 * it is built from an arbitrary exception, GetErrorCode classifies that exception by type (and,
 * for ConnectionFailedException, by its FailedReason). GetSuggestedAction then maps the resulting
 * code to ExitWorkflow, Close or StartOver. Convert derives both code and side from the given
 * exception and always wraps it in a new instance, even when it already is a ConnectionException,
 * keeping the original as inner exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using CyveZo.Ratatosk.Communication;
using CyveZo.Ratatosk.Communication.Authentication;
using CyveZo.Ratatosk.Fitting.Workflows;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.FittingSessionExceptions;

namespace CyveZo.Ratatosk.Fitting.FittingSessionExceptions{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class ConnectionException : FittingSessionSideException<ConnectErrorCode> {
        public ConnectionException(string message, Side side, ConnectErrorCode errorCode)
            : base(message, side, errorCode) {}

        public ConnectionException(string message, Side side, ConnectErrorCode errorCode, System.Exception innerException)
            : base(message, side, errorCode, innerException) {}

        public ConnectionException(AggregateException aggregateException, Side side) : 
            base(aggregateException, side) {
        }

        /// <summary>
        /// The Side comes from the caller, not from GetSide; the error code is derived from the
        /// exception's type, so a StartStopProgramException, for example, yields
        /// FailedToStartProgram.
        /// </summary>
        public ConnectionException(System.Exception exception, Side side) : 
            base(exception.Message, side, GetErrorCode(exception), exception) {
        }

        /// <summary>
        /// Codes outside the listed cases throw, so a new ConnectErrorCode value must be added here
        /// before it can be reported.
        /// </summary>
        protected override SuggestedAction GetSuggestedAction(ConnectErrorCode connectErrorCode) {
            switch (connectErrorCode) {
                // Authentication and bonding failures exit the workflow instead of offering a
                // retry.
                case ConnectErrorCode.AuthenticationTokenNeeded:
                case ConnectErrorCode.FailedToBleBond : 
                    return SuggestedAction.ExitWorkflow;
                case ConnectErrorCode.AlreadyConnected:
                case ConnectErrorCode.Unknown:
                case ConnectErrorCode.MicNotSupported:
                case ConnectErrorCode.Validation:
                case ConnectErrorCode.SettingsTransferRequired :
                    return SuggestedAction.Close;
                case ConnectErrorCode.ReadingFittingBlockFailed:
                case ConnectErrorCode.SwitchToFittingModeFailed:
                case ConnectErrorCode.WorkFlowBusy:
                case ConnectErrorCode.FailedToBleConnect:
                case ConnectErrorCode.FailedToNegotiateMtuSize:
                case ConnectErrorCode.FailedToStartProgram :
                    return SuggestedAction.StartOver;
                default:
                    throw new System.ArgumentOutOfRangeException("connectErrorCode", connectErrorCode, string.Format("Unknown error code: {0}", connectErrorCode));
            }
        }

        /// <summary>
        /// Checks run in order and the first match wins, so ArgumentException and its subclasses
        /// are classified as Validation before any other test.
        /// </summary>
        private static ConnectErrorCode GetErrorCode(System.Exception ex) {
            if (ex is System.ArgumentException) {
                return ConnectErrorCode.Validation;
            }
            var exception = ex as ConnectionFailedException;
            if (exception != null)
            {
                // Example: FailedReason MtuExchangeTimeout maps to FailedToNegotiateMtuSize, which
                // suggests StartOver; an unlisted reason falls back to Unknown, which suggests
                // Close.
                switch (exception.FailedReason)
                {
                    case ConnectFailedReason.CannotConnect:
                    case ConnectFailedReason.RemoteDisconnect:
                        return ConnectErrorCode.FailedToBleConnect;
                    case ConnectFailedReason.NegotiateMtuFailed:
                    case ConnectFailedReason.MtuExchangeTimeout:
                        return ConnectErrorCode.FailedToNegotiateMtuSize;
                    case ConnectFailedReason.AlreadyConnected:
                        return ConnectErrorCode.AlreadyConnected;
                    case ConnectFailedReason.FailedToBond:
                        return ConnectErrorCode.FailedToBleBond;
                    default:
                        return ConnectErrorCode.Unknown;
                }
            }

            if (ex is StartStopProgramException) {
                return ConnectErrorCode.FailedToStartProgram;    
            }

            if (ex is AuthenticationFailedException || 
                ex is AuthenticationException)
            {
                return ConnectErrorCode.AuthenticationTokenNeeded;
            }

            if (ex is WorkFlowBusyException) {
                return ConnectErrorCode.WorkFlowBusy;
            }

            if (ex is MicVerificationException)
            {
                return ConnectErrorCode.MicNotSupported;
            }

            // An existing ConnectionException keeps its own code, so converting it again does not
            // lose its classification.
            var connectionException = ex as ConnectionException;
            if (connectionException != null)
            {
                return connectionException.ErrorCode;
            }

            // Workflow timeouts and every unmatched type end as Unknown, which suggests Close.
            if (ex is WorkFlowTimeoutException) {
                return ConnectErrorCode.Unknown;
            }
            return ConnectErrorCode.Unknown;
        }

        /// <summary>
        /// Prefers a side recorded on a ConnectionException or StartStopProgramException; a
        /// CommunicationException with no side, or any other type, is treated as Side.Both.
        /// </summary>
        private static Side GetSide(System.Exception ex) {
            var connectionException = ex as ConnectionException;
            if (connectionException != null)
            {
                return connectionException.Side;
            }

            var exception = ex as StartStopProgramException;
            if (exception != null) {
                return exception.Side;
            }

            var communicationException = ex as CommunicationException;
            if (communicationException != null)
            {
                return communicationException.Side ?? Side.Both;
            }
            return Side.Both;
        }

        protected override FittingSessionException<ConnectErrorCode> Convert(System.Exception ex) {
            var connectErrorCode = GetErrorCode(ex);
            var side = GetSide(ex);
            return new ConnectionException(ex.Message, side, connectErrorCode, ex);
        }
    }
}
