/*
 * Non-generic abstract base, itself an AggregateException, so callers can catch every
 * fitting-session exception as one type.
 */
using System;

namespace CyveZo.Ratatosk.Product.FittingSessionExceptions
{
    public abstract class FittingSessionException : AggregateException
    {
        protected FittingSessionException(string message) : base(message)
        {
        }

        protected FittingSessionException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
