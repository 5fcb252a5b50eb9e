/*
 * Holds a PIC firmware version and firmware name and classifies the device from them. The type
 * checks compare names without regard to case: an exact name for AirLink 1 and an "AirLink2"
 * prefix for AirLink 2. An AirLink 2 with a major version above 1 counts as the BLE model.
 * Equality, hashing and the == and != operators instead compare Version and FirmwareName exactly,
 * so two names that differ only in case classify alike but are not equal.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Nibelung.NoahLink
{
    public class PicVersionInfo
    {
        public Version Version { get; }
        public string FirmwareName { get; }

        public bool IsAirlink1 => FirmwareName.Equals("Hearing AirLink", StringComparison.OrdinalIgnoreCase);
        public bool IsAirlink2 => FirmwareName.StartsWith("AirLink2", StringComparison.OrdinalIgnoreCase);
        /// <summary>
        /// An AirLink2 name with version 2.18 counts as BLE; with 1.5 it does not.
        /// </summary>
        public bool IsAirlink2Ble => IsAirlink2 && Version.Major > 1;

        public string AirLinkTypeString
        {
            get
            {
                if (IsAirlink1)
                    return "AirLink 1 (no BLE)";
                // Checked before IsAirlink2 because every BLE device also satisfies IsAirlink2.
                if (IsAirlink2Ble)
                    return "AirLink 2 BLE";
                if (IsAirlink2)
                    return "AirLink 2 (no BLE)";

                return "unknown";
            }
        }

        public string AirLinkTypeName
        {
            get
            {
                if (IsAirlink1)
                    return "AirLink 1";
                if (IsAirlink2Ble)
                    return "NoahLINK Wireless";
                if (IsAirlink2)
                    return "AirLink 2 (legacy)";

                return "unknown";
            }
        }


        public PicVersionInfo(Version version, string firmwareName)
        {
            if (version == null)
                throw new ArgumentNullException(nameof(version));

            Version = version;
            FirmwareName = firmwareName ?? throw new ArgumentNullException(nameof(firmwareName));
        }

        protected bool Equals(PicVersionInfo other)
        {
            return other != null && Equals(Version, other.Version) && string.Equals(FirmwareName, other.FirmwareName);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Requires an exact type match, so a subclass instance never equals a base-class
            // instance.
            if (obj.GetType() != GetType())
                return false;
            return Equals((PicVersionInfo)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return ((Version != null ? Version.GetHashCode() : 0) * 397) ^ (FirmwareName != null ? FirmwareName.GetHashCode() : 0);
            }
        }

        public static bool operator ==(PicVersionInfo left, PicVersionInfo right)
        {
            // object.Equals deals with a null on either side before calling the override, so two
            // null operands compare equal.
            return Equals(left, right);
        }

        public static bool operator !=(PicVersionInfo left, PicVersionInfo right)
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
