/*
 * Final-programming failures tied to one side. WorkflowBusy suggests Retry, NotConnect suggests
 * ReconnectDevice, and Unknown and UnexpectedError suggest Unknown. Every other code suggests
 * Abort, including CreateChannelException and ProgrammingFailed, which reach the default arm.
 * Convert keeps only FinalProgrammingException instances. Any other exception, even another
 * FittingSessionException with the same code type, is wrapped with code Unknown, its message, this
 * Side, and the original as the inner exception.
 */
namespace CyveZo.Ratatosk.Product.FittingSessionExceptions
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Used for exceptions containing EventId upon failure of Write Image
    /// </summary>
    [Serializable]
    [ExcludeFromCodeCoverage]
    public class FinalProgrammingException : FittingSessionSideException<FinalProgrammingErrorCode>
    {
        /// <summary>
        /// All constructors are internal, so only code in this assembly can create this exception;
        /// code outside can catch it but cannot build it.
        /// </summary>
        internal FinalProgrammingException(string message, Side side, FinalProgrammingErrorCode errorCode) : base(message, side, errorCode)
        {
        }

        internal FinalProgrammingException(string message, Side side, FinalProgrammingErrorCode errorCode, Exception innerException) : base(message, side, errorCode, innerException)
        {
        }

        /// <summary>
        /// Used for several failures at once: the message is taken from the aggregate, and the base
        /// constructor then picks the error code from its inner exceptions.
        /// </summary>
        internal FinalProgrammingException
        (AggregateException aggregateException, Side side) : base(aggregateException, side)
        {
        }

        /// <summary>
        /// What to do?  Use error code to determine if retrying makes sense
        /// </summary>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        protected override SuggestedAction GetSuggestedAction(FinalProgrammingErrorCode errorCode) =>
            errorCode switch
            {
                FinalProgrammingErrorCode.Unknown => SuggestedAction.Unknown,
                FinalProgrammingErrorCode.WorkflowBusy => SuggestedAction.Retry,
                FinalProgrammingErrorCode.UnexpectedError => SuggestedAction.Unknown,
                FinalProgrammingErrorCode.NotConnect => SuggestedAction.ReconnectDevice,
                FinalProgrammingErrorCode.MultipleErrors => SuggestedAction.Abort,
                FinalProgrammingErrorCode.ValidateException => SuggestedAction.Abort,
                FinalProgrammingErrorCode.WriteMiniIdentificationItemException => SuggestedAction.Abort,
                FinalProgrammingErrorCode.WriteFittingBlockException => SuggestedAction.Abort,
                FinalProgrammingErrorCode.FinalizeHearingInstrumentException => SuggestedAction.Abort,
                FinalProgrammingErrorCode.WriteGlobalPropertiesProgramException => SuggestedAction.Abort,
                FinalProgrammingErrorCode.WriteProgramException => SuggestedAction.Abort,
                FinalProgrammingErrorCode.UpdateProgramBitVectorException => SuggestedAction.Abort,
                FinalProgrammingErrorCode.WritePairingTableException => SuggestedAction.Abort,
                FinalProgrammingErrorCode.WriteLayoutItemException => SuggestedAction.Abort,
                _ => SuggestedAction.Abort,
            };

        /// <summary>
        /// Convert the exception to this type
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        protected override FittingSessionException<FinalProgrammingErrorCode> Convert(Exception ex) =>
            ex is FinalProgrammingException exception
                ? exception
                : new FinalProgrammingException(ex.Message, Side, FinalProgrammingErrorCode.Unknown, ex);
    }
}
