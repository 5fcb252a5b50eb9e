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
        /// <summary>
        /// Set by each ReadOrganizationBleProperties call and read when the property lists are
        /// built. Null means every value is listed.
        /// </summary>
        private Organizations? _currentOrganization;

        private readonly object _organizationLock = new object();

        /// <inheritdoc />
        public IOrganizationBleProperties ReadOrganizationBleProperties(Organizations? organization)
        {
            // Must be assigned before building the result, because the filters below read this
            // field instead of taking a parameter.
            lock (_organizationLock)
            {
                _currentOrganization = organization;
                return ReadOrganizationInformation();
            }
        }

        /// <summary>
        /// Gets the <see cref="TargetOrganizationAttribute" /> from the corresponding <see cref="Enum" /> value if set.
        /// </summary>
        /// <returns>The <see cref="TargetOrganizationAttribute" />.</returns>
        /// <param name="value">The <see cref="Enum" /> value.</param>
        internal static TargetOrganizationAttribute GetTargetOrganizationAttribute(Enum value)
        {
            return value.GetAttribute<TargetOrganizationAttribute>();
        }

        private IOrganizationBleProperties ReadOrganizationInformation()
        {
            return new OrganizationBleProperties
            {
                Organization = _currentOrganization,
                Brands = GetEnumsMatchingOrganization<Brand>(BrandHelper.BrandsDisplayLookUp),
                HardwarePlatforms = GetEnumsMatchingOrganization<HardwarePlatform>(HardwarePlatformHelper
                    .HardwarePlatformsDisplayLookUp),
                WirelessConfigurations = GetEnumsMatchingOrganization<WirelessConfiguration>(
                    WirelessHelper.WirelessConfigurationDisplayLookUp),
                MicrophoneConfigurations = GetEnumsMatchingOrganization<MicrophoneConfiguration>(
                    MicrophoneConfigurationHelper.MicrophoneConfigurationDisplayLookUp),
                BatterySizes = GetEnumsMatchingOrganization<BatterySize>(BatterySizeHelper.BatterySizesDisplayLookUp),
                AlgoPackages = GetEnumsMatchingOrganization<AlgoPackage>(AlgorithmPlatformHelper.AlgoPackagesDisplayLookUp),
                PricePoints = GetEnumsMatchingOrganization<PricePoint>(PricePointHelper.PricePointsDisplayLookUp),
                DeviceConfigurations =
                    GetEnumsMatchingOrganization<DeviceConfiguration>(DevicePowerLevelHelper.DevicePowerLevelsDisplayLookUp),
                FormFactors = GetEnumsMatchingOrganization<FormFactor>(FormfactorHelper.FormFactorsDisplayLookUp),
                ModelExtensions = GetEnumsMatchingOrganization<ModelExtension>(ModelExtensionHelper.ModelExtensionDisplayLookUp),
                BrandTypes = GetBrandTypes()
            };
        }

        /// <summary>
        /// Returns a deferred query. Filtering and display-name lookup run only when the caller
        /// enumerates it, using the organization that _currentOrganization held when this was called.
        /// </summary>
        private IEnumerable<BleProperty<T>> GetEnumsMatchingOrganization<T>(IDictionary<T, string> displayNames) where T : struct
        {
            // The struct constraint alone admits non-enum types, so this is checked at run time.
            if (!(typeof(T).GetTypeInfo()).IsEnum)
            {
                throw new ArgumentException("T must be an enumerated type");
            }

            var organization = _currentOrganization;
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
                        // This is an exact equality test. A value tagged for one organization is
                        // dropped for any other.
                        return x.OrganizationAttribute.Organizations == organization;
                    }

                    return true;
                })
                .Select(x => new BleProperty<T>(x.Value, displayNames[x.Value]));

            // displayNames must hold every member of T. Otherwise enumeration throws
            // KeyNotFoundException.
            return result;
        }

        /// <summary>
        /// This ignores the organization, so all brands carrying BrandTypeAttribute are included. A
        /// brand without that attribute is left out instead of failing.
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
