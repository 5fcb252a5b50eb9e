/*
 * Sealed fitting-session exception for monitoring failures, carrying a Side and a
 * MonitorErrorCode. Only the public constructor is reachable outside the assembly, and it fixes
 * the code to Unknown and the side to Both. Convert does the same for any exception, keeping it as
 * inner exception.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.FittingSessionExceptions;

namespace CyveZo.Ratatosk.Fitting.FittingSessionExceptions {
    [ExcludeFromCodeCoverage]
    [Serializable]
    public sealed class MonitoringException : FittingSessionSideException<MonitorErrorCode> {
        public MonitoringException(string message, System.Exception exception) :
            this(message, MonitorErrorCode.Unknown, Side.Both, exception) {
        }

        /// <summary>
        /// These internal constructors let code in this assembly choose a specific code and side.
        /// </summary>
        internal MonitoringException(string message, MonitorErrorCode monitorErrorCode, Side side) :
            base(message, side, monitorErrorCode) {
        }

        internal MonitoringException(string message, MonitorErrorCode monitorErrorCode, Side side,
            System.Exception innerException) : base(message, side, monitorErrorCode, innerException) {
        }

        /// <summary>
        /// Unknown suggests Cancel, the two exception-named codes suggest Close, and any other code
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        protected override SuggestedAction GetSuggestedAction(MonitorErrorCode errorCode) {
            switch (errorCode) {
                case MonitorErrorCode.Unknown:
                    return SuggestedAction.Cancel;
				case MonitorErrorCode.InvalidOperationException:
				case MonitorErrorCode.NotSupportedException:
					return SuggestedAction.Close;
				default:
                    throw new System.ArgumentOutOfRangeException("errorCode", errorCode, string.Format("Value {0} is not supported", errorCode));
            }
        }

        protected override FittingSessionException<MonitorErrorCode> Convert(System.Exception ex) {
            return new MonitoringException(ex.Message, MonitorErrorCode.Unknown, Side.Both, ex);
        }
    }
}
