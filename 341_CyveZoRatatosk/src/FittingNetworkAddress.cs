using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;

namespace CyveZo.Ratatosk
{
    using System.Collections.Generic;

    /// <summary>
    /// Abstract class for storing information about network protocolsized addresses of fitting network nodes. The address can be
    /// cast to one of the subtypes.
    /// mandatory.
    /// </summary>
    public abstract class FittingNetworkAddress : IEquatable<FittingNetworkAddress>
    {
        public abstract bool IsAddressGood { get; }

        public abstract Protocols Protocols { get; }

        public abstract void SetFrom(FittingNetworkAddress otherAddress);

        public abstract FittingNetworkAddress Clone();

        public abstract IEnumerable<byte> GetBytes();
        
        /// <summary>
        /// The override below casts to this type, so a non-address argument arrives here as null
        /// and each subtype's Equals must handle null.
        /// </summary>
        public abstract bool Equals(FittingNetworkAddress other);

        public override bool Equals(object obj)
        {
            var other = obj as FittingNetworkAddress;
            return this.Equals(other);
        }

        public override int GetHashCode()
        {
            // Hashes the address bytes, so subtypes must make Equals agree with GetBytes.
            return HashUtility.GetHashCodeOfByteArray(this.GetBytes());
        }


        public virtual XElement ToXml()
        {
            return null;
        }

        [DebuggerStepThrough]
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual T GetByType<T>() where T:class
        {
            // The base type never matches any requested type. Only subtypes can return something.
            return null;
        }
        
        /// <summary>
        /// A human-readable textual representation of the address.
        /// </summary>
        public override string ToString()
        {
            // Convert each byte to hex, separated 
            return "0x" + string.Join(" ", this.GetBytes().Select(b => $"{b:X2}"));
        }
    }
}
