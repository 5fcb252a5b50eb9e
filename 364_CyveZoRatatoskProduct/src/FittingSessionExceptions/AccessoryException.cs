/*
 * Accessory failures tied to one side, with each code mapped to a suggested action.
 * PairingException suggests RebootDevice and Unknown suggests Unknown. Every other code suggests
 * Abort, including ReadPairingTableException, which falls through to the default arm. Convert
 * passes any FittingSessionException<AccessoryErrorCode> on unchanged, even one of another class.
 * Any other exception is wrapped in an AccessoryException with code Unknown, its message, this
 * Side, and the original as the inner exception.
 */
namespace CyveZo.Ratatosk.Product.FittingSessionExceptions
{
    using System;

    /// <summary>
    /// Used for all Accessory exceptions
    /// </summary>
    public class AccessoryException : FittingSessionSideException<AccessoryErrorCode>
    {
        public AccessoryException(string message, Side side, AccessoryErrorCode errorCode) : base(message, side, errorCode)
        {
        }

        public AccessoryException(string message, Side side, AccessoryErrorCode errorCode, Exception innerException) : base(message, side, errorCode, innerException)
        {
        }

        /// <summary>
        /// Builds one exception from several failures. The message is the aggregate's own, and the
        /// error code is then chosen by the base constructor from the inner exceptions.
        /// </summary>
        public AccessoryException(AggregateException aggregateException, Side side) : base(aggregateException, side)
        {
        }

        /// <summary>
        /// What to do?  Use error code to determine if retrying makes sense
        /// </summary>
        /// <param name="errorCode"></param>
        /// <returns></returns>
        protected override SuggestedAction GetSuggestedAction(AccessoryErrorCode errorCode) =>
            errorCode switch
            {
                AccessoryErrorCode.Unknown => SuggestedAction.Unknown,
                AccessoryErrorCode.PairingTableFull => SuggestedAction.Abort,
                AccessoryErrorCode.PairingException => SuggestedAction.RebootDevice,
                AccessoryErrorCode.AssociateException => SuggestedAction.Abort,
                AccessoryErrorCode.WritePairingTableException => SuggestedAction.Abort,
                AccessoryErrorCode.GetConsolidatedPairingTableException => SuggestedAction.Abort,
                _ => SuggestedAction.Abort,
            };

        /// <summary>
        /// Convert the exception to this type
        /// </summary>
        /// <param name="ex"></param>
        /// <returns></returns>
        protected override FittingSessionException<AccessoryErrorCode> Convert(Exception ex) =>
            ex is FittingSessionException<AccessoryErrorCode> exception
                ? exception
                : new AccessoryException(ex.Message, Side, AccessoryErrorCode.Unknown, ex);
    }
}
