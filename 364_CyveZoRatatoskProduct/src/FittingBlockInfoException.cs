using CyveZo.Ratatosk.Product.FittingSessionExceptions;
using System;
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Handles block information errors...
    /// </summary>
    [ExcludeFromCodeCoverage]
    [Serializable]
    public class FittingBlockInfoException : FittingSessionSideException<FittingBlockInfoErrorCode>
    {
        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="FittingBlockInfoException"/> class.
        /// </summary>
        /// <param name="side">The parameter side.</param>
        /// <param name="errorCode">The parameter errorCode.</param>
        internal FittingBlockInfoException(Side side, FittingBlockInfoErrorCode errorCode)
            : base(side, errorCode)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FittingBlockInfoException"/> class.
        /// </summary>
        /// <param name="message">The parameter message.</param>
        /// <param name="side">The parameter side.</param>
        /// <param name="errorCode">The parameter errorCode.</param>
        internal FittingBlockInfoException(string message, Side side, FittingBlockInfoErrorCode errorCode)
           : base(message, side, errorCode)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FittingBlockInfoException"/> class.
        /// </summary>
        /// <param name="message">The parameter message.</param>
        /// <param name="side">The parameter side.</param>
        /// <param name="errorCode">The parameter errorCode.</param>
        /// <param name="inner">The parameter inner.</param>
        internal FittingBlockInfoException(string message, Side side, FittingBlockInfoErrorCode errorCode, Exception inner)
            : base(message, side, errorCode, inner)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FittingBlockInfoException"/> class.
        /// </summary>
        /// <param name="side">The parameter side.</param>
        /// <param name="aggregateException">The parameter aggregateException.</param>
        internal FittingBlockInfoException(Side side, AggregateException aggregateException)
            : base(aggregateException, side)
        {
        }
        #endregion

        #region overloaded methods
        /// <summary>
        /// Gets the suggested action from the error code.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <returns>Returns the suggested action.</returns>
        protected override SuggestedAction GetSuggestedAction(FittingBlockInfoErrorCode errorCode)
        {
            // Only these five codes have a mapping. Any other value of the enum, including one
            // added later, throws NotSupportedException instead of falling back to a default
            // action, so a new code must be added here.
            switch (errorCode)
            {
                case FittingBlockInfoErrorCode.Unknown:
                    return SuggestedAction.Unknown;

                // Every known failure of reading block info ends the operation, and none of them
                // is offered a retry.
                case FittingBlockInfoErrorCode.GetBlockInfoError:
                case FittingBlockInfoErrorCode.InvalidOperation:
                case FittingBlockInfoErrorCode.BlueShellError:
                case FittingBlockInfoErrorCode.ArgumentException:
                    return SuggestedAction.Abort;

                default:
                    throw new NotSupportedException(string.Format("{0} does not have a matching suggested action", errorCode));
            }
        }

        /// <summary>
        /// Converts the specified exception to a <see cref="FittingBlockInfoException"/>.
        /// </summary>
        /// <param name="ex">The parameter ex.</param>
        /// <returns>Returns the converted <see cref="FittingBlockInfoException"/>.</returns>
        protected override FittingSessionException<FittingBlockInfoErrorCode> Convert(Exception ex)
        {
            // An exception that already carries this error-code type is returned unchanged, so its
            // code and side are kept. Anything else is wrapped with the Unknown code and this
            // instance's side, and the original is kept as the inner exception.
            var existing = ex as FittingSessionException<FittingBlockInfoErrorCode>;
            return existing ?? new FittingBlockInfoException(ex.Message, this.Side, FittingBlockInfoErrorCode.Unknown, ex);
        }
        #endregion
    }
}
