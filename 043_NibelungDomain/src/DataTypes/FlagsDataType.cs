/*
 * Decodes the flags field into DataTypeFlags and exposes each defined bit as a boolean, or builds
 * the field from given flags. Equality compares only the decoded flags. ToString lists the set
 * bits as readable text through GetFlagsAsString.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Nibelung.Domain.DataTypes
{
    public class FlagsDataType : BaseDataType
    {
        public bool LELimitedDiscoverableMode => Flags.HasFlag(DataTypeFlags.LELimitedDiscoverableMode);
        public bool LEGeneralDiscoverableMode => Flags.HasFlag(DataTypeFlags.LEGeneralDiscoverableMode);
        public bool BREDRNotSupported => Flags.HasFlag(DataTypeFlags.BREDRNotSupported);
        public bool SimultaneousLEandBREDRController => Flags.HasFlag(DataTypeFlags.SimultaneousLEandBREDRController);
        public bool SimultaneousLEandBREDRHost => Flags.HasFlag(DataTypeFlags.SimultaneousLEandBREDRHost);

        public DataTypeFlags Flags { get; }

        public FlagsDataType(byte[] data)
            : base(DataFieldType.Flags, data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            // An empty payload is accepted. Flags keeps its default of zero, every boolean reads
            // false, and GetFlagsAsString returns an empty string.
            if (data.Length == 0)
            {
                return;
            }

            // Only the first byte is decoded. Any further bytes stay in RawData but do not affect
            // Flags.
            Flags = (DataTypeFlags)data[0];
        }

        public FlagsDataType(DataTypeFlags dataTypeFlags)
            : base(DataFieldType.Flags)
        {
            Flags = dataTypeFlags;
            // Encodes the flags as a single payload byte, which is what the byte-array constructor
            // reads.
            RawData = new[] {(byte) Flags};
        }

        /// <summary>
        /// Adds labels in a fixed order. A field with general discoverable mode and BR/EDR not
        /// supported gives "LE General Discoverable Mode, BR/EDR Not Supported".
        /// </summary>
        public string GetFlagsAsString()
        {
            var values = new List<string>();

            if (LELimitedDiscoverableMode)
            {
                values.Add("LE Limited Discoverable Mode");
            }

            if (LEGeneralDiscoverableMode)
            {
                values.Add("LE General Discoverable Mode");
            }

            if (BREDRNotSupported)
            {
                values.Add("BR/EDR Not Supported");
            }

            if (SimultaneousLEandBREDRController)
            {
                values.Add("Simultaneous LE and BR/EDR (Controller)");
            }

            if (SimultaneousLEandBREDRHost)
            {
                values.Add("Simultaneous LE and BR/EDR (Host)");
            }

            return string.Join(", ", values);
        }

        protected bool Equals(FlagsDataType other)
        {
            if (other == null)
            {
                return false;
            }

            // The GetType check in Equals(object) has already matched the class, so only the
            // decoded flags decide equality.
            return Flags == other.Flags;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((FlagsDataType) obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes the base hash of field type and payload with the flags value.
                return (base.GetHashCode() * 397) ^ (int) Flags;
            }
        }

        public static bool operator ==(FlagsDataType left, FlagsDataType right)
        {
            // The static object.Equals handles null operands before calling the overridden Equals.
            return Equals(left, right);
        }

        public static bool operator !=(FlagsDataType left, FlagsDataType right)
        {
            return !Equals(left, right);
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return GetFlagsAsString();
        }
    }
}
