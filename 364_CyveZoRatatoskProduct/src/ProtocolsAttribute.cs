using System;

namespace CyveZo.Ratatosk.Product
{
    /// <summary>
    /// Limits a command to the channel protocols it supports.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public sealed class ProtocolsAttribute : Attribute
    {
        /// <summary>
        /// Gets the protocols the command supports.
        /// </summary>
        public Protocols Protocols { get; private set; }

        public ProtocolsAttribute(Protocols protocols)
        {
            Protocols = protocols;
        }
    }
}
