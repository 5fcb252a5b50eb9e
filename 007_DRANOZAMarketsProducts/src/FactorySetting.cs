/*
 * Identifies a factory setting by six hardware attributes (battery size, form factor, wireless
 * flag, platform, configuration and microphone configuration) and holds the factory programs that
 * go with it. Equality and the hash both use exactly those six members. Two settings with the same
 * hardware but a different Id or FactoryPrograms are therefore equal and collapse to one entry in
 * a set or dictionary key.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System;
using CyveZo.XPlatform.BleIdentifier;

namespace DRANOZA.Markets.Products
{
    [DebuggerDisplay("{HardwarePlatform} - {FormFactor,nq} - {Configuration} - {MicConfiguration} - {BatterySize,nq}")]
    public class FactorySetting : BaseEntity, IEquatable<FactorySetting?>
    {
        public BatterySize BatterySize { get; set; }
        public FormFactor FormFactor { get; set; }
        public bool IsWireless { get; set; }
        public HardwarePlatform HardwarePlatform { get; set; }
        public DeviceConfiguration Configuration { get; set; }
        public MicrophoneConfiguration MicConfiguration { get; set; }
        /// <summary>
        /// Not part of equality or the hash; unlike FactoryProgram.FactorySettings, this side of
        /// the link carries no JsonIgnore and is serialized.
        /// </summary>
        public List<FactoryProgram> FactoryPrograms { get; set; } = new();
        public override bool Equals(object? obj)
        {
            return Equals(obj as FactorySetting);
        }

        public bool Equals(FactorySetting? other)
        {
            return other is not null &&
                   BatterySize == other.BatterySize &&
                   FormFactor == other.FormFactor &&
                   IsWireless == other.IsWireless &&
                   HardwarePlatform == other.HardwarePlatform &&
                   Configuration == other.Configuration &&
                   MicConfiguration == other.MicConfiguration;
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(BatterySize, FormFactor, IsWireless, HardwarePlatform, Configuration, MicConfiguration);
        }

        public static bool operator ==(FactorySetting? left, FactorySetting? right)
        {
            return EqualityComparer<FactorySetting>.Default.Equals(left, right);
        }

        public static bool operator !=(FactorySetting? left, FactorySetting? right)
        {
            return !(left == right);
        }
    }
}
