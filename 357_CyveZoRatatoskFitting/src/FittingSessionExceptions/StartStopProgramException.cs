/*
 * Fitting-session exception for starting or stopping a program on a Side, carrying a
 * StartStopProgramErrorCode. Constructors that take a source exception classify it with
 * GetErrorCode, which matches on type and treats a blackboard write timeout as Timeout.
 * GetSuggestedAction then maps the code to Cancel, Close or StartOver. Convert passes existing
 * instances through and wraps others using this instance's own Side.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using System.Threading;

using CyveZo.Ratatosk.Fitting.Workflows;
using CyveZo.Ratatosk.Product;
using CyveZo.Ratatosk.Product.FittingSessionExceptions;

namespace CyveZo.Ratatosk.Fitting.FittingSessionExceptions{
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class StartStopProgramException : FittingSessionSideException<StartStopProgramErrorCode> {

        public StartStopProgramException(string message, Side side, StartStopProgramErrorCode errorCode, Exception innerException)
            : base(message, side, errorCode, innerException) {
        }

        public StartStopProgramException(AggregateException aggregateException, Side side)
            : base(aggregateException, side) {
        }

        public StartStopProgramException(Exception exception, Side side) :
            base(exception.Message, side, GetErrorCode(exception), exception) {
        }

        /// <summary>
        /// Classifies the same way as the previous constructor, but uses a caller-supplied message
        /// in place of the source exception's message.
        /// </summary>
        public StartStopProgramException(Exception exception, Side side, string message) : 
            base(message, side, GetErrorCode(exception), exception)
        {
        }

        protected override SuggestedAction GetSuggestedAction(StartStopProgramErrorCode startStopProgramErrorCode)
        {
            switch (startStopProgramErrorCode)
            {
                case StartStopProgramErrorCode.Unknown:
                    return SuggestedAction.Cancel;
				case StartStopProgramErrorCode.MultipleErrors:
				case StartStopProgramErrorCode.SettingsTransferRequiredException:
				case StartStopProgramErrorCode.ValidateException:
				case StartStopProgramErrorCode.ProductException:
				case StartStopProgramErrorCode.BlackboardError:
					return SuggestedAction.Close;
				case StartStopProgramErrorCode.WorkflowBusy:
				case StartStopProgramErrorCode.Timeout:
					return SuggestedAction.StartOver;
				// Unmapped codes fall back to Cancel instead of throwing.
				default:
                    return SuggestedAction.Cancel;
            }
        }

        private static StartStopProgramErrorCode GetErrorCode(Exception ex){
            // The first matching case wins. Example: a BlackboardException whose inner message
            // contains "Timeout of writing" becomes Timeout (StartOver); with any other inner
            // message, or none, it becomes BlackboardError (Close).
            switch (ex){
                case BlackboardException _:
                    //special case to deal with write timeout errors
                    if (ex.InnerException != null && Regex.IsMatch(ex.InnerException.Message, "Timeout of writing(.*)"))
                        return StartStopProgramErrorCode.Timeout;

                    return StartStopProgramErrorCode.BlackboardError;
                // ArgumentNullException derives from ArgumentException, so both lines yield
                // ValidateException.
                case ArgumentNullException _:
                case ArgumentException _:
                    return StartStopProgramErrorCode.ValidateException;
                case ProductException _:
                    return StartStopProgramErrorCode.ProductException;
                case SettingsTransferRequiredException _: 
                    return StartStopProgramErrorCode.SettingsTransferRequiredException;
                default:
                    return StartStopProgramErrorCode.Unknown;
            }
        }

		protected override FittingSessionException<StartStopProgramErrorCode> Convert(System.Exception ex) {
            var e = ex as StartStopProgramException;
            if (e != null)
                return e;
            // The new exception takes the Side of the instance doing the converting, not anything
            // from the source exception.
            return new StartStopProgramException(ex.Message, this.Side, GetErrorCode(ex), ex);
        }
    }
}
