/*
 * Converts the domain-support Product into the markets catalog Product, and FuseAccessory into
 * Accessory, through AutoMapper. The constructor only registers the two maps. The private helpers
 * run later, when a map is applied, and build the nested family, battery, firmware image, property
 * and calibration values. Mapping a product also changes its source: each calibration it maps gets
 * its UIDeviceImagePaths set on the source's own calibration objects, and those same objects are
 * placed on the target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AutoMapper;
using DRANOZA.Markets.Products;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using Product = CyveZo.Fuse3.DomainSupport.Product;
using Family = DRANOZA.Markets.Products.Family;

namespace DRANOZA.ProductCatalog.MapperProfiles
{
    public class ProductProfile : Profile
    {
        /// <summary>
        /// Both maps must be registered here for AutoMapper to find them, because a profile is read
        /// only through its constructor.
        /// </summary>
        public ProductProfile()
        {
            CreateMap<Product, DRANOZA.Markets.Products.Product>()
                .ForMember(target => target.ProductId, mapper =>
                {
                    mapper.MapFrom(source => source.ProductID);
                })
                .ForMember(target => target.ModelName, mapper =>
                {
                    mapper.MapFrom(source => source.ModelName);
                })
                .ForMember(target => target.Family, mapper =>
                {
                    // Family is not copied from a single source member; it is rebuilt from the
                    // flat FamilyGroup and FamilyName values, as GetGNFamily shows.
                    mapper.MapFrom(source => GetGNFamily(source));
                })
                .ForMember(target => target.DisplayMode, mapper =>
                {
                    mapper.MapFrom(source => source.DisplayMode);
                })
                .ForMember(target => target.AlgoPackage, mapper =>
                {
                    mapper.MapFrom(source => source.AlgoPackage);
                })
                .ForMember(target => target.Battery, mapper =>
                {
                    // A new Battery is built on every map. Its NameId becomes "0" when BatteryName
                    // is null.
                    mapper.MapFrom(source => new Battery()
                    {
                        NameId = GetBatteryNameId(source),
                        BatterySize = source.BatterySize
                    });
                })
                .ForMember(target => target.FormFactor, mapper =>
                {
                    mapper.MapFrom(source => source.AidType);
                })
                .ForMember(target => target.FormFactorNameId, mapper =>
                {
                    // Unlike the battery name, a missing FormFactorName gives an empty string
                    // rather than "0". CableNameId below does the same.
                    mapper.MapFrom(source => source.FormFactorName != null ? $"{source.FormFactorName.StringID}" : string.Empty);
                })
                .ForMember(target => target.CableNameId, mapper =>
                {
                    mapper.MapFrom(source => source.CableName != null ? $"{source.CableName.StringID}" : string.Empty);
                })
                .ForMember(target => target.PricePoint, mapper =>
                {
                    mapper.MapFrom(source => source.PricePoint);
                })
                .ForMember(target => target.MinGainHandle, mapper =>
                {
                    mapper.MapFrom(source => source.GainHandleMin);
                })
                .ForMember(target => target.MidGainHandle, mapper =>
                {
                    mapper.MapFrom(source => source.GainHandleMid);
                })
                .ForMember(target => target.MaxGainHandle, mapper =>
                {
                    mapper.MapFrom(source => source.GainHandleMax);
                })
                .ForMember(target => target.Classifier, mapper =>
                {
                    // ClassifierHandles is stored as its plain int value, so the target keeps the
                    // number and not the enum type.
                    mapper.MapFrom(source => (int)source.ClassifierHandles);
                })
                .ForMember(target => target.Properties, mapper =>
                {
                    mapper.MapFrom(source => GetSupportedProperties(source));
                })
                .ForMember(target => target.Receivers, mapper =>
                {
                    // A null DevicePowerLevels becomes an empty sequence. Each calibration that is
                    // present is given its image paths before it is passed on.
                    mapper.MapFrom(source => (source.DevicePowerLevels ?? new List<DeviceCalibration>())
                        .Select(d => GetDeviceCalibrationWithImages(source, d)));
                })
                .ForMember(target => target.CurrentReceiver, mapper =>
                {
                    // CurrentDeviceCalibration must not be null here, because the helper reads its
                    // DeviceConfig before anything else.
                    mapper.MapFrom(source => GetDeviceCalibrationWithImages(source, source.CurrentDeviceCalibration));
                })
                .ForMember(target => target.Accessories, mapper =>
                {
                    mapper.MapFrom(source => source.SupportedAccessories);
                })
                .ForMember(target => target.FirmwareImages, mapper =>
                {
                    mapper.MapFrom(source => GetCDIs(source));
                });

            CreateMap<FuseAccessory, Accessory>()
                .ForMember(target => target.AccessoryName, mapper =>
                {
                    mapper.MapFrom(source => source.BleDeviceName);
                })
                .ForMember(target => target.AccessoryType, mapper =>
                {
                    mapper.MapFrom(source => source.Type);
                });   
        }

        /// <summary>
        /// Creates one DeviceFirmwareImage per CDIDrivers entry, using the driver's FullName as
        /// Firmware. CDIDrivers must not be null, because unlike DevicePowerLevels it gets no
        /// fallback.
        /// </summary>
        private List<DeviceFirmwareImage> GetCDIs(Product source)
        {
            return source.CDIDrivers
                .Select(cdi => new DeviceFirmwareImage()
                {
                    Firmware = cdi.FullName
                })
                .ToList();
        }

        /// <summary>
        /// Copies the source's family group name and family name into the nested Family and
        /// FamilyGroup shape that the target expects.
        /// </summary>
        private Family GetGNFamily(Product source)
        {
            return new Family()
            {
                FamilyGroup = new FamilyGroup()
                {
                    GroupName = source.FamilyGroup,
                },
                FamilyName = source.FamilyName
            };
        }

        /// <summary>
        /// Asks the product for the image paths of this calibration and its DeviceConfig, always
        /// for EarSide.Left. It stores them on the calibration it was given and returns that same
        /// object, not a copy.
        /// </summary>
        private IDeviceCalibration GetDeviceCalibrationWithImages(Product product, IDeviceCalibration deviceCalibration)
        {
            IUIDeviceImagePaths iDeviceCalibration = product.GetDeviceImagePaths(deviceCalibration, deviceCalibration.DeviceConfig, EarSide.Left, false);
            deviceCalibration.UIDeviceImagePaths = iDeviceCalibration;
            return deviceCalibration;
        }

        private string GetBatteryNameId(Product product)
        {
            // With StringID 1234 this gives "1234". With a null BatteryName the fallback 0 gives
            // "0".
            return $"{product.BatteryName?.StringID ?? 0}";
        }

        /// <summary>
        /// Each key is the name published for a capability, and each predicate decides whether the
        /// product has it. Most predicates read one boolean. DAIAutoJump is the inverse of
        /// IsDAIAutoJumpDisabled, Telecoil checks a device option, and OTC compares the HI
        /// classification.
        /// </summary>
        private List<DomainProperty> GetSupportedProperties(Product product)
        {
            var supportedProperties = new Dictionary<string, Func<Product, bool>>
            {
                { "E2E", p => p.IsE2ESupported},
                { "MultiButton", p => p.IsMultiButtonDevice},
                { "Insitu", p => p.IsInSituSupported},
                { "Satisfy", p => p.IsSatisfySupported},
                { "TSG", p => p.IsTSGSupported},
                { "TSGNaturalSounds", p => p.IsTSGNatualSoundsSupported},
                { "DualMicrophone", p => p.IsDualMicroPhoneDevices},
                { "MFI", p => p.IsMFISupported},
                { "MFI2", p => p.IsMFI2Supported},
                { "RFT", p => p.IsRFTSupported},
                { "RFU", p => p.IsRFUSupported},
                { "Wireless", p => p.IsWireless},
                { "Pediatric", p => p.PediatricSupported},
                { "AutoPhone", p => p.IsAutoPhoneSupported},
                { "DAIAutoJump", p => !p.IsDAIAutoJumpDisabled},
                { "LED", p => p.IsLedSupported},
                { "LEDLightPattern", p => p.IsLEDLightPatternSupported},
                { "MaRIE", p => p.IsMaRIEReceiverSupported},
                { "LongPush", p => p.IsLongPushSupported},
                { "Bimodal", p => p.IsBimodalPairingSupported},
                { "Rechargeable", p => p.IsRechargeable},
                { "Streamer", p => p.IsStreamerSupported},
                { "LegacyOpen", p => p.IsLegacyOpenDevice},
                { "VolumeControlPushButtonAsMultiButton", p => p.IsVCPBAsMultiButtonDevice},
                { "EVFT", p => p.IsEVFTSupported},
                { "CrosBiCros", p => p.IsCrosBiCrosSupported},
                { "CrosTransmitter", p => p.IsCrosTxSupported},
                { "Legacy", p => p.IsLegacy},
                { "Telecoil", p => p.HasDeviceOption(DeviceOptions.Telecoil)},
                { "DetectableReceiver", p => p.IsDetectableReceiverSupported},
                { "PushToSelect", p => p.IsPushToSelectSupported},
                { "MultiPoint", p => p.IsMultipleCommunicationsSupported},
                { "Custom", p => p.IsCustomDevice()},
                { "OTC", p => p.HIClassification == HIClassification.OTC},
                { "Flex", p => p.IsFlexDeviceSupported},
                { "DedicatedBimodal", p => p.IsBimodalDedicatedProduct()},
            };
            // Gives one DomainProperty for each predicate that returns true. For example, a
            // product where only IsWireless and IsRechargeable are true, and IsDAIAutoJumpDisabled
            // is false, yields Wireless, DAIAutoJump and Rechargeable. A product where every
            // predicate is false yields an empty list.
            return supportedProperties
                .Where(kv => kv.Value(product))
                .Select(kv => new DomainProperty()
                {
                    PropertyName = kv.Key
                })
                .ToList();
        }
    }
}
