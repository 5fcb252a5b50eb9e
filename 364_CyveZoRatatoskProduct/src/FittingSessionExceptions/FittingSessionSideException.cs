/*
 * Adds the side of the session to a fitting session exception whose error code is an enum. Every
 * constructor sets the public Side field, and ToString puts the runtime type name and the side in
 * front of the base text.
 */
namespace CyveZo.Ratatosk.Product.FittingSessionExceptions
{
    using System;

    public abstract class FittingSessionSideException<T> : FittingSessionException<T>
        where T : Enum
    {
        /// <summary>
        /// The side on which the exception occurred
        /// </summary>
        public Side Side;

        /// <summary>
        /// Same as the message constructor, with an empty message.
        /// </summary>
        protected FittingSessionSideException
        (Side side, T errorCode) : this(string.Empty, side, errorCode)
        {
        }

        protected FittingSessionSideException(string message, Side side, T errorCode) : base(message, errorCode)
        {
            Side = side;
        }

        protected FittingSessionSideException(string message, Side side, T errorCode, Exception innerException) : base(message, errorCode, innerException)
        {
            Side = side;
        }

        /// <summary>
        /// Takes its error code from the inner exception with the highest suggested action.
        /// </summary>
        protected FittingSessionSideException(AggregateException aggregateException, Side side) : base(aggregateException?.Message, aggregateException)
        {
            // Side is set before SetFromAggregateException runs, so the side is already in place
            // if that call reaches a Convert override; both Convert overrides copy Side into the
            // exceptions they create.
            Side = side;
            SetFromAggregateException(aggregateException);
        }

        public override string ToString() => $"{GetType().Name}: {nameof(Side)}: {Side}" + Environment.NewLine + base.ToString();
    }
}
