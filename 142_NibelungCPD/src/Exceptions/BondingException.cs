/*
 * Groups bonding failures under one CPDException subtype; BondingAuthException derives from it, so
 * catching this type also catches that one.
 */
namespace Nibelung.CPD.Exceptions
{
    using System;
    using System.Runtime.Serialization;

    [Serializable]
    public class BondingException : CPDException
    {
        public BondingException()
        {
        }

        public BondingException(string message)
            : base(message)
        {
        }

        public BondingException(string message, Exception inner)
            : base(message, inner)
        {
        }

        protected BondingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
