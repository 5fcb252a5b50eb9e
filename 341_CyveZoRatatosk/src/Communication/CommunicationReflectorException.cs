/*
 * A RatatoskException subtype whose only constructor requires a message and inner exception,
 * passing both unchanged to the base.
 */
using System;
using CyveZo.Ratatosk.Core;

namespace CyveZo.Ratatosk.Communication
{
    public class CommunicationReflectorException : RatatoskException
    {
        public CommunicationReflectorException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
