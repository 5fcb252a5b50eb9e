namespace CyveZo.Nibelung.Communication.Base.SMP
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using CyveZo.Nibelung.Core;
    using global::Nibelung.Domain;

    /// <summary>
    /// Immutable after construction. The key collections are copied into arrays and their lengths
    /// are checked.
    /// </summary>
    public sealed class ConnectedDeviceIdentity
    {
        /// <summary>
        /// Gets the address of the peer device.s
        /// </summary>
        public Address Address { get; }

        /// <summary>
        /// Gets the private IRK of the peer device.
        /// </summary>
        public IReadOnlyCollection<byte> Irk { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ConnectedDeviceIdentity"/> has an IRK.
        /// </summary>
        public bool HasIrk => this.Irk != null;

        /// <summary>
        /// Gets the Long Term Key (LTK).
        /// </summary>
        public IReadOnlyCollection<byte> Ltk { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ConnectedDeviceIdentity"/> has an LTK.
        /// </summary>
        public bool HasLtk => this.Ltk != null;

        /// <summary>
        /// Printed in hex by ToString. Its meaning is not interpreted anywhere in this type.
        /// </summary>
        public ushort Ediv { get; }

        /// <summary>
        /// Gets the value used to match a stored key to a peer pairing attempt.
        /// </summary>
        public IReadOnlyCollection<byte> Rand { get; }

        /// <summary>
        /// Gets a value indicating whether this <see cref="ConnectedDeviceIdentity"/> has a Rand.
        /// </summary>
        public bool HasRand => this.Rand != null;

        /// <summary>
        /// When present it is always 16 bytes, as checked by the constructor.
        /// </summary>
        public IReadOnlyCollection<byte> Csrk { get; }

        public bool HasCsrk => this.Csrk != null;

        public bool IsIntermediateDeviceIdentity { get; }

        public PairingType PairingMethod { get; }

        public PairingVerificationMethod PairingVerificationMethod { get; }

        /// <summary>
        /// True when the LTK and Rand are both present or both absent. A half-filled pair, with
        /// only one of them, cannot be used for bonding.
        /// </summary>
        public bool CanBeUsedForBonding
        {
            get
            {
                if (this.HasLtk && this.HasRand)
                {
                    // Long Term key - can be used for Bonding
                    return true;
                }

                if (!this.HasLtk && !this.HasRand)
                {
                    return true;
                }

                return false;
            }
        }

        public ConnectedDeviceIdentity(
            Address address,
            ushort ediv,
            IEnumerable<byte> irk,
            IEnumerable<byte> ltk,
            IEnumerable<byte> rand,
            IEnumerable<byte> csrk,
            bool isIntermediate,
            PairingType pairingMethod,
            PairingVerificationMethod pairingVerificationMethod)
        {
            if (address == null)
            {
                throw new ArgumentNullException("address");
            }

            // Builds a fresh Address from the given one and its type, rather than storing the
            // caller's reference.
            this.Address = Address.FromAddress(address, address.AddressType);
            this.Ediv = ediv;
            // A null stays null, which means "no key". An empty sequence becomes an empty array
            // and then fails the length check.
            this.Irk = irk?.ToArray();
            this.Ltk = ltk?.ToArray();
            this.Rand = rand?.ToArray();
            this.Csrk = csrk?.ToArray();
            this.IsIntermediateDeviceIdentity = isIntermediate;
            this.PairingMethod = pairingMethod;
            this.PairingVerificationMethod = pairingVerificationMethod;

            // The lengths are checked after every field is assigned. A bad length throws, and the
            // object is not returned.
            if (this.Irk != null && this.Irk.Count != 16)
            {
                throw new ArgumentException("Must be 16 bytes", "irk");
            }

            if (this.Ltk != null && this.Ltk.Count != 16)
            {
                throw new ArgumentException("Must be 16 bytes", "ltk");
            }

            if (this.Rand != null && this.Rand.Count != 8)
            {
                throw new ArgumentException("Must be 8 bytes", "rand");
            }

            if (this.Csrk != null && this.Csrk.Count != 16)
            {
                throw new ArgumentException("Must be 16 bytes", "csrk");
            }
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            // The LTK is labelled "STK" in this text. Keys are shown only as present or absent.
            return string.Format(
                "Address: {0}, IRK: {1}, STK: {2}, Ediv: {3:X}, Rand: {4}, CSRK: {5}, Intermediate: {6}, PairingMethod: {7}, PairingVerificationMethod {8}",
                this.Address,
                this.HasIrk ? "<set>" : "<n/a>",
                this.HasLtk ? "<set>" : "<n/a>",
                this.Ediv,
                this.HasRand ? "<set>" : "<n/a>",
                this.HasCsrk ? "<set>" : "<n/a>",
                this.IsIntermediateDeviceIdentity,
                this.PairingMethod,
                this.PairingVerificationMethod);
        }
    }
}
