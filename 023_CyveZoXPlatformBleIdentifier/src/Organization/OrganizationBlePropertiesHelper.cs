/*
 * Builds, for an optional organization, the values of each BLE device-property enum that the
 * organization may see, together with a brand-type map. ReadOrganizationBleProperties passes
 * straight to ReadOrganizationInformation, which pairs each enum with a display-name dictionary
 * from its helper and runs both through GetEnumsMatchingOrganization. That method reads each
 * member's TargetOrganization attribute by reflection and keeps the members that are untagged or
 * tagged with the requested organization, wrapping each one with its display name in a
 * BleProperty. GetBrandTypes collects BrandTypeAttribute values from Brand separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CyveZo.XPlatform.BleIdentifier.Attributes;
using CyveZo.XPlatform.BleIdentifier.Helpers;
using BlePropertyAttributeHelper = CyveZo.XPlatform.BleIdentifier.Helpers.AttributeHelper;

namespace CyveZo.XPlatform.BleIdentifier.Organization
{
    /// <inheritdoc />
    public class OrganizationBlePropertiesHelper: IOrganizationBlePropertiesHelper
    {
        /// <inheritdoc />
        public IOrganizationBleProperties ReadOrganizationBleProperties(Organizations? organization)
        {
            // Each call builds a new result object, and nothing is cached between calls or
            // organizations.
            return ReadOrganizationInformation(organization);
        }

        /// <summary>
        /// Gets the <see cref="TargetOrganizationAttribute" /> from the corresponding <see cref="Enum" /> value if set.
        /// </summary>
        /// <returns>The <see cref="TargetOrganizationAttribute" />.</returns>
        /// <param name="value">The <see cref="Enum" /> value.</param>
        internal static TargetOrganizationAttribute GetTargetOrganizationAttribute(Enum value)
        {
            // Returns null when the member has no TargetOrganization. The attribute's
            // AttributeUsage allows only one per member, so SingleOrDefault inside GetAttribute
            // never sees two.
            return value.GetAttribute<TargetOrganizationAttribute>();
        }

        private IOrganizationBleProperties ReadOrganizationInformation(Organizations? organization)
        {
            // Every list here is lazy except BrandTypes, so the reflection over each enum runs
            // again whenever a list is enumerated, not when this object is built.
            return new OrganizationBleProperties
            {
                Organization = organization,
                Brands = GetEnumsMatchingOrganization<Brand>(BrandHelper.BrandsDisplayLookUp, organization),
                HardwarePlatforms = GetEnumsMatchingOrganization<HardwarePlatform>(HardwarePlatformHelper
                    .HardwarePlatformsDisplayLookUp, organization),
                WirelessConfigurations = GetEnumsMatchingOrganization<WirelessConfiguration>(
                    WirelessHelper.WirelessConfigurationDisplayLookUp, organization),
                MicrophoneConfigurations = GetEnumsMatchingOrganization<MicrophoneConfiguration>(
                    MicrophoneConfigurationHelper.MicrophoneConfigurationDisplayLookUp, organization),
                BatterySizes = GetEnumsMatchingOrganization<BatterySize>(BatterySizeHelper.BatterySizesDisplayLookUp, organization),
                AlgoPackages = GetEnumsMatchingOrganization<AlgoPackage>(AlgorithmPlatformHelper.AlgoPackagesDisplayLookUp, organization),
                PricePoints = GetEnumsMatchingOrganization<PricePoint>(PricePointHelper.PricePointsDisplayLookUp, organization),
                DeviceConfigurations =
                    GetEnumsMatchingOrganization<DeviceConfiguration>(DevicePowerLevelHelper.DevicePowerLevelsDisplayLookUp, organization),
                FormFactors = GetEnumsMatchingOrganization<FormFactor>(FormfactorHelper.FormFactorsDisplayLookUp, organization),
                ModelExtensions = GetEnumsMatchingOrganization<ModelExtension>(ModelExtensionHelper.ModelExtensionDisplayLookUp, organization),
                BrandTypes = GetBrandTypes()
            };
        }

        /// <summary>
        /// Returns a deferred query. Filtering and display-name lookup run only when the caller
        /// enumerates it, using the organization passed in. Null means every value is listed.
        /// </summary>
        private IEnumerable<BleProperty<T>> GetEnumsMatchingOrganization<T>(IDictionary<T, string> displayNames, Organizations? organization) where T : struct
        {
            // The struct constraint admits value types that are not enums, so the enum check
            // happens at run time, when the method is called and before the deferred query is
            // returned.
            if (!(typeof(T).GetTypeInfo()).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }

            // Example with organization Callano over FormFactor: BehindTheEar (tagged GN) is
            // dropped, while BAHA (tagged Callano) and RIE (untagged) are kept.
            var result = Enum.GetValues(typeof(T)).Cast<T>()
                .Select(x =>
                    new
                    {
                        Value = x,
                        OrganizationAttribute =
                            BlePropertyAttributeHelper.GetAttribute<TargetOrganizationAttribute>(x as Enum)
                    })
                .Where(x =>
                {
                    // A value without TargetOrganization is kept for every organization. For
                    // BatterySize, Callano gets all six members and DRANOZA gets all but Custom.
                    if (organization.HasValue && x.OrganizationAttribute != null)
                    {
                        // This compares the lifted nullable values for exact equality, so a member
                        // tagged with any other organization is removed.
                        return x.OrganizationAttribute.Organizations == organization;
                    }

                    return true;
                })
                .Select(x => new BleProperty<T>(x.Value, displayNames[x.Value]));

            // Nothing has run yet, so if the display-name dictionary lacks a kept member, the
            // KeyNotFoundException appears only when the caller enumerates.
            return result;
        }

        /// <summary>
        /// Ignores the organization and maps every Brand that carries BrandTypeAttribute. Cytelin
        /// has no such attribute, so it is left out of the map.
        /// </summary>
        private static IDictionary<Brand, BrandType> GetBrandTypes()
        {
            return Enum.GetValues(typeof(Brand)).Cast<Brand>()
                .Select(x => new
                {
                    Value = x,
                    BrandTypeAttribute = x.GetAttribute<BrandTypeAttribute>()
                })
                .Where(x => x.BrandTypeAttribute != null)
                .ToDictionary(x => x.Value, y => y.BrandTypeAttribute.BrandType);
        }
    }
}
