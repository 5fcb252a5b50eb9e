using System;
using System.Collections.Generic;
using System.Text;


namespace CyveZo.Ratatosk.Communication.Authentication
{
    /// <summary>
    /// Represents a Capability result code. This is the result for a Get Capability command.
    /// </summary>
    public class CapabilitiesResult
    {
        /// <summary>
        /// Gets the status/error code.
        /// </summary>
        public AuthGnErrorCodes StatusCode { get; }

        /// <summary>
        /// Gets the Key Version. A version for a group of key indices.
        /// </summary>
        public ushort KeyVersion { get; }

        /// <summary>
        /// Gets the Key Index. A key index for a credential type.
        /// </summary>
        public ushort KeyIndex { get; }

        /// <summary>
        /// Gets the Fitting Type. A fitting type like Left Right.
        /// </summary>
        public FittingType FittingType { get; }

        /// <summary>
        /// Gets the Protocol Version. The Authentication protocol version that is supported by the hearing instrument.
        /// </summary>
        public ProtocolVersionType ProtocolVersion { get; }

        /// <summary>
        /// Gets or sets the Mode Type. The supported Message Integrity Check modes.
        /// </summary>
        public MicModeType MicMode { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether this is a success result.
        /// </summary>
        public bool IsSuccess => StatusCode == AuthGnErrorCodes.Ok;

        /// <summary>
        /// Gets a value indicating whether it is allowed to transfer messages without MIC.
        /// </summary>
        public bool IsNoMicSupported => MicMode == MicModeType.NoMic || MicMode == MicModeType.Optional;

        /// <summary>
        /// Gets a value indicating whether it is allowed to transfer messages with MIC.
        /// </summary>
        public bool IsMicSupported => MicMode == MicModeType.Optional || MicMode == MicModeType.Required;

        /// <summary>
        /// Initializes a new instance of the <see cref="CapabilitiesResult"/> class.
        /// </summary>
        /// <param name="statusCode">An error code indicating the result.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown if <see cref="AuthGnErrorCodes.Ok"/> is supplied.</exception>
        public CapabilitiesResult(AuthGnErrorCodes statusCode)
        {
            // Ok is refused so that only the full constructor can produce a success. Error results
            // keep zero or default values in every other property.
            if (statusCode == AuthGnErrorCodes.Ok)
            {
                throw new ArgumentOutOfRangeException(nameof(statusCode), "Status code must indicate an error");
            }
            StatusCode = statusCode;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CapabilitiesResult"/> class.
        /// </summary>
        /// <param name="keyVersion">Gets the Key Version, a version of a group of key indices.</param>
        /// <param name="keyIndex">Gets the Key index, a key index for a credential type.</param>
        /// <param name="fittingType">Gets the Fitting Type, a fitting type like Left Right.</param>
        /// <param name="protocolVersion">Gets the Protocol Version, the Authentication protocol version that is supported by the hearing instrument.</param>
        /// <param name="micMode">Gets the Mode Type, the supported Message Integrity Check modes.</param>
        public CapabilitiesResult(ushort keyVersion, ushort keyIndex, FittingType fittingType, ProtocolVersionType protocolVersion, MicModeType micMode)
        {
            // Ok is set here, so IsSuccess is true exactly for results built with real capability
            // data.
            StatusCode = AuthGnErrorCodes.Ok;
            KeyVersion = keyVersion;
            KeyIndex = keyIndex;
            FittingType = fittingType;
            ProtocolVersion = protocolVersion;
            MicMode = micMode;
        }

        /// <summary>
        /// Formats a list of results to a capabilities string.
        /// Unsuccessful capabilities result in a error message.
        /// </summary>
        /// <param name="capabilities">The list of results to output.</param>
        /// <returns>Returns a string formatted containing the results.</returns>
        public static string FormatCapabilitiesToString(IReadOnlyList<CapabilitiesResult> capabilities)
        {
            if (capabilities == null)
            {
                throw new ArgumentNullException(nameof(capabilities));
            }

            StringBuilder builder = new StringBuilder();
            // The first two columns line up with the row format: "Version  " matches "{0,-6}" plus
            // three spaces (9 chars), and "Key-Index  " matches "{1,-9}" plus two spaces (11
            // chars).
            builder.AppendLine("Version  Key-Index  Type              MicMode     Protocol-Version    ");
            builder.AppendLine("==================================================================    ");

            for (var i = 0; i < capabilities.Count; i++)
            {
                var capability = capabilities[i];
                if (capability.IsSuccess)
                {
                    // FittingType is printed as its enum name and then as hex of its ushort value.
                    // For example, a value of 10 gives "(0xA)". The last two columns are not
                    // padded.
                    builder.AppendFormat("{0,-6}   {1,-9}  {2,-10} (0x{3:X})  {4} {5} {6}",
                        capability.KeyVersion,
                        capability.KeyIndex,
                        capability.FittingType,
                        (ushort)capability.FittingType,
                        capability.MicMode.ToString(),
                        capability.ProtocolVersion.ToString(),
                        Environment.NewLine
                    );
                }
                else
                {
                    // Error results carry no key fields, so the row shows the list position
                    // instead. The status is printed as its name and as four-digit hex, so 5
                    // becomes "0x0005".
                    builder.AppendFormat("{0,-5}  Error Code: {1} (0x{2:X4}){3}", i, capability.StatusCode, (int)capability.StatusCode, Environment.NewLine);
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// This does not check other for null. It is only reached from Equals(object), after the
        /// null and type checks.
        /// </summary>
        protected bool Equals(CapabilitiesResult other)
        {
            return StatusCode == other.StatusCode && KeyVersion == other.KeyVersion && KeyIndex == other.KeyIndex && FittingType == other.FittingType && ProtocolVersion == other.ProtocolVersion && MicMode == other.MicMode;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            // This is an exact runtime type match, so a derived instance never equals a base
            // instance with the same fields.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((CapabilitiesResult)obj);
        }

        /// <summary>
        /// MicMode is part of the hash and can be set inside the assembly. Do not change it while
        /// the instance is a key in a hash-based collection.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (int)StatusCode;
                hashCode = (hashCode * 397) ^ KeyVersion.GetHashCode();
                hashCode = (hashCode * 397) ^ KeyIndex.GetHashCode();
                hashCode = (hashCode * 397) ^ (ushort)FittingType;
                hashCode = (hashCode * 397) ^ (byte)ProtocolVersion;
                hashCode = (hashCode * 397) ^ (byte)MicMode;
                return hashCode;
            }
        }

        /// <summary>
        /// This binds to the static object.Equals. Two nulls compare equal, one null compares
        /// unequal, and otherwise the virtual Equals(object) decides.
        /// </summary>
        public static bool operator ==(CapabilitiesResult left, CapabilitiesResult right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(CapabilitiesResult left, CapabilitiesResult right)
        {
            return !Equals(left, right);
        }

        public override string ToString()
        {
            // Error results have only default key fields, so only the status is worth printing.
            if (!IsSuccess)
            {
                return "Error: " + StatusCode;
            }

            return $"KeyVersion: {KeyVersion}, KeyIndex: {KeyIndex}, FittingType: {FittingType} (0x{(ushort)FittingType:X}), MicMode {MicMode}, ProtocolVersion: {ProtocolVersion}";
        }
    }
}
