/*
 * Narrows BondingException to its own type, so callers can catch this case apart from other
 * bonding failures, while a catch of BondingException or CPDException still receives it.
 */
namespace Nibelung.CPD.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class BondingAuthException : BondingException
    {
        public BondingAuthException()
        {
        }

        public BondingAuthException(string message)
            : base(message)
        {
        }

        public BondingAuthException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected BondingAuthException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
