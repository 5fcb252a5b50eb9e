/*
 * Produces a property-by-property copy of a Product through an extension method, so any Product
 * reference, even a null one, can be duplicated with product.Clone(). The method creates one new
 * object and fills it in a single object initializer from the source's current property values.
 */
namespace CyveZo.Fuse3.DomainSupport
{
    /// <summary>
    /// Extension methods for the product class.
    /// </summary>
    public static class ProductExtensions
    {
        /// <summary>
        /// Makes a copy of the Product.
        /// </summary>
        /// <param name="product"></param>
        public static Product Clone(this Product product)
        {
            // Because Clone is an extension method, it can be called on a null variable without a
            // NullReferenceException. That case is caught here and turned into a null result
            // rather than an empty Product.
            if (product == null)
            {
                // A null input stays null, so the caller still has to check the result before
                // using it.
                return null;
            }

            // The parameterless constructor runs first, then each listed property is set in the
            // order written from the source's getter. This method clones no member: each value is
            // passed over exactly as its getter returns it, so collections and configuration
            // objects are not duplicated here. A Product property missing from this list is not
            // carried over and keeps whatever a freshly constructed Product holds, so any new
            // Product property must be added here to survive cloning.
            Product newProduct = new Product
            {
                ProductID = product.ProductID,
                PricePoint = product.PricePoint,
                FormFactorFull = product.FormFactorFull,
                FormFactorName = product.FormFactorName,
                FamilyName = product.FamilyName,
                IsInSituSupported = product.IsInSituSupported,
                PediatricSupported = product.PediatricSupported,
                IsE2ESupported = product.IsE2ESupported,
                IsMFISupported = product.IsMFISupported,
                IsRFTSupported = product.IsRFTSupported,
                IsRFUSupported = product.IsRFUSupported,
                IsLedSupported = product.IsLedSupported,
                IsMaRIEReceiverSupported = product.IsMaRIEReceiverSupported,
                IsWireless = product.IsWireless,
                IsDualMicroPhoneDevices = product.IsDualMicroPhoneDevices,
                IsTSGNatualSoundsSupported = product.IsTSGNatualSoundsSupported,
                IsTSGSupported = product.IsTSGSupported,
                IsMultiButtonDevice = product.IsMultiButtonDevice,
                IsVCPBAsMultiButtonDevice = product.IsVCPBAsMultiButtonDevice,
                IsAutoPhoneSupported = product.IsAutoPhoneSupported,
                IsDAIAutoJumpDisabled = product.IsDAIAutoJumpDisabled,
                IsSatisfySupported = product.IsSatisfySupported,
                IsLongPushSupported = product.IsLongPushSupported,
                GainHandleAlternativeMax = product.GainHandleAlternativeMax,
                GainHandleMax = product.GainHandleMax,
                GainHandleMid = product.GainHandleMid,
                GainHandleMin = product.GainHandleMin,
                ClassifierHandles = product.ClassifierHandles,

                AlgoPackage = product.AlgoPackage,
                AlgoPackageName = product.AlgoPackageName,
                AidType = product.AidType,
                AvailableOptions = product.AvailableOptions,
                ReceiverDetailsPosition = product.ReceiverDetailsPosition,
                OptionsOnDevice = product.OptionsOnDevice,
                CDIDrivers = product.CDIDrivers,
                TubeAttachments = product.TubeAttachments,
                HookAttachments = product.HookAttachments,
                CurrentDeviceConfig = product.CurrentDeviceConfig,
                RecommendedDeviceConfig = product.RecommendedDeviceConfig,
                ReconfigureDeviceConfig = product.ReconfigureDeviceConfig,
                RecommendedReceiverConfig = product.RecommendedReceiverConfig,
                SupportedAccessories = product.SupportedAccessories,
                IsEVFTSupported = product.IsEVFTSupported,
                BatterySize = product.BatterySize,
                BatteryName = product.BatteryName,
                CableName = product.CableName,
                IsRechargeable = product.IsRechargeable,
                FrequencySet = product.FrequencySet,

                MaxProgramCount = product.MaxProgramCount,
                SpdFileName = product.SpdFileName,
                DevicePowerLevels = product.DevicePowerLevels,
                MarketingFeatures = product.MarketingFeatures,

                ModelName = product.ModelName,
                DisplayMode = product.DisplayMode,
                CustomerCode = product.CustomerCode,
                IsMFI2Supported = product.IsMFI2Supported,
                IsFavorite = product.IsFavorite,

                IsLegacy = product.IsLegacy,
                IsPrivateLabel = product.IsPrivateLabel,
                lBR = product.lBR,
                lFF = product.lFF,
                lEV = product.lEV,
                lPP = product.lPP,
                BandQtyList = product.BandQtyList,
                MaxGainList = product.MaxGainList,
                MaxOutputList = product.MaxOutputList,

                BandQtyDefaultValue = product.BandQtyDefaultValue,
                MaxGainDefaultValue = product.MaxGainDefaultValue,
                MaxOutputDefaultValue = product.MaxOutputDefaultValue,
                IsCrosBiCrosSupported = product.IsCrosBiCrosSupported,
                IsCrosTxSupported = product.IsCrosTxSupported,
                IsMixInStreamingSupported = product.IsMixInStreamingSupported
            };

            // The copy is a separate Product object, so reassigning one of its properties does not
            // replace the value held by the source object.
            return newProduct;
        }
    }
}
