/*
 * Holds string constants for platform codes, fully qualified BTLE fitting data type names, and a
 * firmware revision property name. It also holds the size of a wireless certificate's leader. The
 * type name prefixes differ between P6/D1 and D2/D3, so they can't be built from one pattern.
 */
using System;

namespace CyveZo.Fuse2.DeviceAccessLayer.Common
{
    class Platforms
    {
        public const String Palpatine6Platform = "P6";
        public const String Dooku1Platform = "D1";
        public const String Dooku2Platform = "D2";
        public const String Dooku3Platform = "D3";

        public const String Palpatine6BtleFittingData = "CyveZo.Ratatosk.Platforms.OperatingSystem.Palpatine6.BtleFittingData";
        public const String Dooku1BtleFittingData = "CyveZo.Ratatosk.Platforms.OperatingSystem.Dooku1.BtleFittingData";
        public const String Dooku2BtleFittingData = "CyveZo.OperatingSystem.Dooku2.Controls.BtleFittingData";
        public const String Dooku3BtleFittingData = "CyveZo.OperatingSystem.Dooku3.Controls.BtleFittingData";

        public const string FirmwareRevisionProperty = "FirmwareRevision";

        public const int CertificateHeaderSize = 6;  /* Wireless certificate has a 6 bytes leader. */
    }
}
