/*
 * Adds the state shared by DFU certificates: a hash, a hash format, a DFU type and an update table
 * of address-to-size pairs. Setters enforce defined enum values and a 32-byte hash, and the
 * certificate version can be set only once. Subclasses supply the hashing service and fill the
 * update table.
 */
namespace CyveZo.Ratatosk
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    [CLSCompliant(false)]
    public abstract class DfuCertificate : Certificate
    {
        protected const int DfuHashLength = 32;

        /// <summary>
        /// This hides, rather than overrides, the base property. The write-once check applies only
        /// when the object is accessed through DfuCertificate or a subclass, not through a
        /// Certificate reference.
        /// </summary>
        [CLSCompliant(false)]
        public new ushort CertificateVersion
        {
            get => base.CertificateVersion;

            // While the version is 0, any value is accepted. After that, assigning the same value
            // is a no-op and any different value throws. For example, setting 1 and then 1 again
            // is fine, but then setting 2 throws.
            set
            {
                if (!this.CertificateVersion.Equals(0))
                {
                    if (!base.CertificateVersion.Equals(value))
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                }
                else
                {
                    base.CertificateVersion = value;
                }
            }
        }

        public abstract ICryptoService HashingAlgorithm();

        public abstract void SetDfuUpdateTableContent(IReadOnlyCollection<KeyValuePair<uint, uint>> layoutItemsAddressToSize);

        /// <summary>
        /// Each pair is (address, size), as the parameter name of SetDfuUpdateTableContent
        /// indicates. The list starts empty, never null.
        /// </summary>
        private byte[] _dfuHash;
        public List<KeyValuePair<uint, uint>> DfuUpdateTable { get; set; } = new List<KeyValuePair<uint, uint>>();

        private DfuTypes _dfuType;

        public DfuTypes DfuType
        {
            get => this._dfuType;

            set
            {
                // Enum.IsDefined rejects any integer cast to DfuTypes that has no named member.
                if (!Enum.IsDefined(typeof(DfuTypes), value))
                {
                    throw new ArgumentOutOfRangeException($"{nameof(this.DfuType)}" + ": " + $"{value} not defined in {nameof(DfuTypes)}");
                }

                this._dfuType = value;
            }
        }

        public byte[] DfuHash
        {
            get => this._dfuHash;
            
            set
            {
                // Shorter hashes are padded with trailing zeros. For example, a 20-byte value
                // gains 12 zero bytes. Longer values are left as they are for the length check
                // below.
                if (value.Length < DfuHashLength)
                {
                    value = ZeroPadByteArray(value, DfuHashLength);
                }

                // Passes 32 as both bounds of the range check, so only an exactly 32-byte array is
                // stored.
                this.ValidateVersionValue(value, DfuHashLength, nameof(this.DfuHash));
                this._dfuHash = value;
            }
        }

        private DfuHashFormats _dfuHashFormat;

        public DfuHashFormats DfuHashFormat
        {
            get => this._dfuHashFormat;

            set
            {
                if (!Enum.IsDefined(typeof(DfuHashFormats), value))
                {
                    throw new ArgumentOutOfRangeException($"Unsupported {nameof(this.DfuHashFormat)} value: {value}");
                }

                this._dfuHashFormat = value;
            }
        }

        /// <summary>
        /// Rejects null, then asks Certificate.ValidateRange to check the array length against
        /// versionLength, used as both minimum and maximum.
        /// </summary>
        protected void ValidateVersionValue(byte[] value, int versionLength, string versionName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            Certificate.ValidateRange((uint)value.Length, (uint)versionLength, (uint)versionLength, versionName);
        }

        /// <summary>
        /// Copies input to the front of a new zeroed array of outputLength bytes. An input longer
        /// than outputLength throws, and an input of equal length comes back as a copy.
        /// </summary>
        internal static byte[] ZeroPadByteArray(byte[] input, uint outputLength)
        {
            if (input.Length > outputLength)
            {
                throw new ArgumentOutOfRangeException(nameof(input));
            }

            byte[] output = new byte[outputLength];
            Buffer.BlockCopy(input, 0, output, 0, input.Length);
            return output;
        }
    }
}
