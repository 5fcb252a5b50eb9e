/*
 * Holds a firmware version and name and classifies the hardware from them. The name decides
 * AirLink 1 versus AirLink 2, and a major version above 1 on AirLink 2 marks BLE support. Equality
 * and hashing use both values, so instances with the same version and name compare equal.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Nibelung.CPD.Annotations;
using Nibelung.CPD.Internal;
using NotNull = Nibelung.CPD.Annotations.NotNullAttribute;

namespace Nibelung.CPD
{
    public class PicInfo : IPicInfoEx
    {
        /// <summary>
        /// Casts to the interface so the explicitly implemented IsAirlink1 and IsAirlink2 members
        /// can be reached from inside the class.
        /// </summary>
        private IPicInfoEx PicInfoEx => this;

        public Version Version { get; }

        public string FirmwareName { get; }

        /// <summary>
        /// Example: a name starting with "AirLink2" and version 2.0 gives true, while version 1.5
        /// gives false.
        /// </summary>
        public bool IsBle => PicInfoEx.IsAirlink2 && Version.Major > 1;

        public string AirLinkTypeString
        {
            get
            {
                if (PicInfoEx.IsAirlink1)
                {
                    return "AirLink 1 (no BLE)";
                }

                if (IsBle)
                {
                    return "AirLink 2 BLE";
                }

                // Checks run in order: AirLink 1 first, then BLE, then AirLink 2 without BLE, and
                // a name matching neither yields "unknown".
                return PicInfoEx.IsAirlink2 ? "AirLink 2 (no BLE)" : "unknown";
            }
        }

        public PicInfo(
            [NotNull] Version version,
            [NotNull] string firmwareName)
        {
            Version = version ?? throw new ArgumentNullException(nameof(version));
            FirmwareName = firmwareName ?? throw new ArgumentNullException(nameof(firmwareName));
        }

        /// <summary>
        /// A case-insensitive exact match, whereas IsAirlink2 only needs the prefix.
        /// </summary>
        bool IPicInfoEx.IsAirlink1 => FirmwareName.Equals("Hearing AirLink", StringComparison.OrdinalIgnoreCase);

        bool IPicInfoEx.IsAirlink2 => FirmwareName.StartsWith("AirLink2", StringComparison.OrdinalIgnoreCase);


        public bool Equals(IPicInfo other)
        {
            var otherAsConcrete = other as PicInfo;
            return otherAsConcrete != null && Equals(otherAsConcrete);
        }

        protected bool Equals(PicInfo other)
        {
            // The name comparison here is culture-invariant and case-sensitive, unlike the
            // case-insensitive checks used for classification.
            return other != null && Equals(Version, other.Version) && string.Equals(FirmwareName, other.FirmwareName, StringComparison.InvariantCulture);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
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

            return Equals((PicInfo)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The version hash is multiplied by 397 and XORed with the name hash, and
                // unchecked lets the product wrap.
                return ((Version != null ? Version.GetHashCode() : 0) * 397) ^ (FirmwareName != null ? FirmwareName.GetHashCode() : 0);
            }
        }

        public static bool operator ==(PicInfo left, PicInfo right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(PicInfo left, PicInfo right)
        {
            return !Equals(left, right);
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"PIC Version: {Version}, FirmwareName: {FirmwareName}, Airlink Type: {AirLinkTypeString}";
        }
    }
}
