/*
 * Describes the full set of BLE property values that apply to one organization. It pairs each
 * property enum with a collection of BleProperty entries for that type, and it maps each brand to
 * a BrandType.
 */
namespace CyveZo.XPlatform.BleIdentifier.Organization
{
    using System.Collections.Generic;

    public interface IOrganizationBleProperties
    {
        /// <summary>
        /// The property is nullable, so a property set can have no organization.
        /// </summary>
        Organizations? Organization { get; }
        IEnumerable<BleProperty<Brand>> Brands { get; }
        IEnumerable<BleProperty<HardwarePlatform>> HardwarePlatforms { get; }
        IEnumerable<BleProperty<WirelessConfiguration>> WirelessConfigurations { get; }
        IEnumerable<BleProperty<MicrophoneConfiguration>> MicrophoneConfigurations { get; }
        IEnumerable<BleProperty<BatterySize>> BatterySizes { get; }
        IEnumerable<BleProperty<AlgoPackage>> AlgoPackages { get; }
        IEnumerable<BleProperty<PricePoint>> PricePoints { get; }
        IEnumerable<BleProperty<DeviceConfiguration>> DeviceConfigurations { get; }
        IEnumerable<BleProperty<FormFactor>> FormFactors { get; }
        IEnumerable<BleProperty<ModelExtension>> ModelExtensions { get; }
        /// <summary>
        /// Keyed by Brand, so each brand maps to exactly one BrandType.
        /// </summary>
        IDictionary<Brand, BrandType> BrandTypes { get; }
    }
}
