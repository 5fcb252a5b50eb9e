/*
 * Data holder implementing IOrganizationBleProperties: one sequence of BleProperty entries for
 * each enum category, plus a map from Brand to BrandType, for an optional organization.
 */
using System.Collections.Generic;

namespace CyveZo.XPlatform.BleIdentifier.Organization
{
    internal class OrganizationBleProperties : IOrganizationBleProperties
    {
        /// <summary>
        /// The setters are internal, so only code in this assembly fills these; nothing here
        /// initializes them, so each stays null until assigned.
        /// </summary>
        public Organizations? Organization { get; internal set; }

        public IEnumerable<BleProperty<Brand>> Brands { get; internal set; }
        public IEnumerable<BleProperty<HardwarePlatform>> HardwarePlatforms { get; internal set; }
        public IEnumerable<BleProperty<WirelessConfiguration>> WirelessConfigurations { get; internal set; }
        public IEnumerable<BleProperty<MicrophoneConfiguration>> MicrophoneConfigurations { get; internal set; }
        public IEnumerable<BleProperty<BatterySize>> BatterySizes { get; internal set; }
        public IEnumerable<BleProperty<AlgoPackage>> AlgoPackages { get; internal set; }
        public IEnumerable<BleProperty<PricePoint>> PricePoints { get; internal set; }
        public IEnumerable<BleProperty<DeviceConfiguration>> DeviceConfigurations { get; internal set; }
        public IEnumerable<BleProperty<FormFactor>> FormFactors { get; internal set; }
        public IEnumerable<BleProperty<ModelExtension>> ModelExtensions { get; internal set; }

        /// <summary>
        /// Exposed as a mutable IDictionary, unlike the IEnumerable sequences above.
        /// </summary>
        public IDictionary<Brand, BrandType> BrandTypes { get; internal set; }
    }
}
