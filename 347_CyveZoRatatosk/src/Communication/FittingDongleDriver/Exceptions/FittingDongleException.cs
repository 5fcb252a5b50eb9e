/*
 * Exception type for fitting dongle driver errors: a RatatoskException subtype whose constructors
 * pass the message and inner cause straight to the base.
 */
using System;

namespace CyveZo.Ratatosk.Communication.FittingDongleDriver.Exceptions
{
    public class FittingDongleException : RatatoskException
    {
        public FittingDongleException()
        {
        }

        public FittingDongleException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Keeps the underlying exception as the inner cause, so the original failure stays
        /// visible.
        /// </summary>
        public FittingDongleException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }
}
