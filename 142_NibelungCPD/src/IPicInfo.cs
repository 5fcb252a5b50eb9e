/*
 * Describes one firmware by version, name, BLE support and air-link type, with equality
 * comparison.
 */
using System;

namespace Nibelung.CPD
{
    public interface IPicInfo : IEquatable<IPicInfo>
    {
        Version Version { get; }
        string FirmwareName { get; }
        bool IsBle { get; }
        string AirLinkTypeString { get; }
    }
}
