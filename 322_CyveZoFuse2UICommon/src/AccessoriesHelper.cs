/*
 * Decides, from the product fitted in the current session, whether wireless accessories and
 * accessory programs can be offered. Most checks start from GetActiveProduct, which picks the
 * product on the side opposite a CROS transmitter, or else the product on the active side.
 * IsSupportedAccessory first applies a per-type rule in IsAccessorySupportedByProduct. For
 * products other than Farlander5 whose CROS transmitter side is monaural, it then replaces that
 * result using the product's streaming and CROS flags. AreAccessoriesDefeatured and
 * AreSessionProductsSupportAccessories add a product-level view, where programs at indexes 6 or 7
 * keep accessories available. All members are static and share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.UICommon
{
    /// <summary>
    /// Rules for whether the wireless accessories can be used with the fitted product in the
    /// current session.
    /// </summary>
    /// <summary>
    /// The program indexes of the wireless accessory programs (289 sets them up at 6 and 7 for a
    /// wireless product).
    /// </summary>
    public enum AccessoryProgram
    {
        AccessoryProgram1 = 6,
        AccessoryProgram2 = 7
    }

    public static class AccessoriesHelper
    {
        /// <summary>
        /// True only with a non-null handler in Normal mode, with neither side simulated against a
        /// connected other side, and with IsTAInSession false.
        /// </summary>
        public static bool IsConnectedActiveSession(IFittingAPISessionPropertiesHandler sessionHandler)
        {
            return sessionHandler != null && sessionHandler.Mode == FittingMode.Normal &&
                   !sessionHandler.IsOneSideConnectedOneSideSimulated() && !sessionHandler.IsTAInSession;
        }

        public static bool IsSessionProductSupportsNewBLE(IFittingAPISessionPropertiesHandler sessionHandler)
        {
            // sessionHandler must not be null, because GetActiveProduct calls it directly; a
            // missing product or product store gives false.
            IProduct productStore = GetActiveProduct(sessionHandler)?.ProductStore;
            if (productStore == null)
            {
                return false;
            }
            
            return productStore.IsMixInStreamingSupported;
        }

        public static bool IsSupportedAccessory(IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPICrosBiCrosHandler crosHandler, FuseAccessory accessory)
        {
            bool shouldCheckAccessorySupportCapability = false;
            // The result also stays false when the active product is not an ActiveProduct or its
            // store is not a Product, because both casts then yield null.
            if (sessionHandler == null || accessory == null)
            {
                return shouldCheckAccessorySupportCapability;
            }

            var sessionActiveProduct = GetActiveProduct(sessionHandler) as ActiveProduct;
            var sessionProduct = sessionActiveProduct?.ProductStore as Product;
            if (sessionProduct != null)
            {
                shouldCheckAccessorySupportCapability = IsAccessorySupportedByProduct(sessionHandler, accessory, sessionProduct);

                // Farlander5 (the fifth algorithm package) products rely only on the per-accessory rule. Newer products in
                // a monaural CROS setup replace that result.
                if (sessionProduct.AlgoPackage == AlgoPackage.Farlander5)
                {
                    return shouldCheckAccessorySupportCapability;
                }

                // A null crosHandler counts as not monaural, so the per-accessory result stands.
                bool isMonaural = crosHandler != null && crosHandler.TxSide.IsMonaural();
                if (isMonaural)
                {
                    bool isCrosTxSupported = sessionProduct.IsCrosTxSupported;
                    // New-generation LE counts only when the product can stream but is not itself
                    // a CROS transmitter. Example: streaming true and CrosTx true gives false, so
                    // in a CROS/BiCROS product every accessory is rejected.
                    bool isNewGenLeSupported = sessionProduct.IsMixInStreamingSupported && !isCrosTxSupported;

                    if (sessionProduct.IsCrosBiCrosSupported)
                    {
                        shouldCheckAccessorySupportCapability = isNewGenLeSupported;
                    }
                    else
                    {
                        // Without CROS/BiCROS support, the streaming flag alone decides for every
                        // accessory type.
                        shouldCheckAccessorySupportCapability = sessionProduct.IsMixInStreamingSupported;
                    }
                }
            }

            return shouldCheckAccessorySupportCapability;
        }
        
        /// <summary>
        /// The type checks run in this order, and the first match wins. New-generation LE follows
        /// the streaming flag. BLE types follow the supported list for legacy streamers and the MFI
        /// flag otherwise. MFI, spouse mic and simple BLE remotes use the supported list. Any other
        /// type also needs the product not to be defeatured.
        /// </summary>
        private static bool IsAccessorySupportedByProduct(IFittingAPISessionPropertiesHandler sessionHandler,
            FuseAccessory accessory, Product sessionProduct)
        {
            bool shouldCheckAccessorySupportCapability;
            
            // True only if the product's SupportedAccessories holds an entry of the same Type
            // marked IsSupported; a null product or list gives false.
            bool areProductSupportedAccessoriesEnabled =
                sessionProduct?.SupportedAccessories?.Any(a => a.Type == accessory.Type && a.IsSupported) == true;

            if (IsNewGenLETypeAccessory(accessory))
            {
                shouldCheckAccessorySupportCapability = sessionProduct.IsMixInStreamingSupported;
            }
            else if (IsBleTypeAccessory(accessory))
            {
                if (IsLegacyStreamerType(accessory))
                {
                    shouldCheckAccessorySupportCapability = areProductSupportedAccessoriesEnabled;
                }
                else
                {
                    shouldCheckAccessorySupportCapability = sessionProduct.IsMFISupported;
                }
            }
            else if (accessory.Type == FuseAccessoryType.MFI || accessory.Type == FuseAccessoryType.SpouseMicrophone || IsSimpleBleType(accessory))
            {
                shouldCheckAccessorySupportCapability = areProductSupportedAccessoriesEnabled;
            }
            else
            {
                shouldCheckAccessorySupportCapability = areProductSupportedAccessoriesEnabled &&
                                                        !AreAccessoriesDefeatured(sessionHandler);
            }

            return shouldCheckAccessorySupportCapability;
        }

        public static bool AreAccessoriesDefeatured(IFittingAPISessionPropertiesHandler sessionHandler)
        {
            // Keeps valid, supported accessories that are not MFI, extended spouse mics or BLE
            // types, one entry per type. Example: types A, A, B group to A and B, so the count is
            // 2 and the result is false.
            List<FuseAccessory> defaultSupportedAccessories =
                GetActiveProduct(sessionHandler)?.ProductStore?.SupportedAccessories
                    ?.Where(acc => acc.IsValid && acc.Type != FuseAccessoryType.MFI &&
                                   !IsAccessorySpouseMicExtendedType(acc) && !IsBleTypeAccessory(acc) && acc.IsSupported)
                    .GroupBy(x => x.Type)
                    .Select(y => y.First()).ToList();

            // A count of 0 or 1 means defeatured; a null list does not match the pattern, so a
            // missing product or list gives false.
            return defaultSupportedAccessories is { Count: <= 1 };
        }

        private static bool IsAccessorySpouseMicExtendedType(FuseAccessory acc)
        {
            return acc.Type == FuseAccessoryType.SpouseMicrophone2Pro || acc.Type == FuseAccessoryType.SpouseMicrophone2Micro;
        }

        /// <summary>
        /// Returns true directly when the product supports new BLE and is not defeatured; otherwise
        /// true only if either side's product has a program at index 6 or 7. sessionHandler must
        /// not be null.
        /// </summary>
        public static bool AreSessionProductsSupportAccessories(IFittingAPISessionPropertiesHandler sessionHandler)
        {
            if (!IsSessionProductSupportsNewBLE(sessionHandler) || AreAccessoriesDefeatured(sessionHandler))
            {
                // The left side is checked first; a match there falls through to the final true,
                // and only a miss on the left consults the right.
                if (sessionHandler.GetActiveProduct(EarSide.Left)?.AllPrograms?.Any(p =>
                        p.ProgramIndex == (int)AccessoryProgram.AccessoryProgram1 ||
                        p.ProgramIndex == (int)AccessoryProgram.AccessoryProgram2) != true)
                {
                    return sessionHandler.GetActiveProduct(EarSide.Right)?.AllPrograms?.Any(p =>
                        p.ProgramIndex == (int)AccessoryProgram.AccessoryProgram1 ||
                        p.ProgramIndex == (int)AccessoryProgram.AccessoryProgram2) == true;
                }
            }

            return true;
        }

        public static bool IsPalpatine6ProductSession(IFittingAPISessionPropertiesHandler sessionHandler)
        {
            // A missing product or store on one side simply fails that side's comparison.
            return sessionHandler.GetActiveProduct(EarSide.Left)?.ProductStore?.AlgoPackage == AlgoPackage.Palpatine6 ||
                   sessionHandler.GetActiveProduct(EarSide.Right)?.ProductStore?.AlgoPackage == AlgoPackage.Palpatine6;
        }

        public static bool IsBleTypeAccessory(FuseAccessory accessory)
        {
            // Accessory type BleDACType and Ble4Type are equal here:
            // Bluetooth LE type (AKA: DAC, BLE4)
            return accessory.Type == FuseAccessoryType.BLE ||
                   // Bluetooth LE Hybrid type (AKA: DAC+MFI)
                   accessory.Type == FuseAccessoryType.BleGenericCentral;
        }

        public static bool IsSimpleBleType(FuseAccessory accessory)
        {
            // A remote control counts as simple BLE only when its BleAddress is positive; a zero
            // address sends it to the defeature-aware branch.
            return accessory.Type == FuseAccessoryType.RemoteControl && accessory.BleAddress > 0;
        }

        public static bool IsNewGenLETypeAccessory(FuseAccessory accessory)
        {
            return accessory.Type == FuseAccessoryType.Apollo_TVStreamer ||
                   accessory.Type == FuseAccessoryType.Apollo_MultiMic;
        }

        public static bool IsMixInStreamingSupportedInFamilies(IConfigMan configMan)
        {
            // False for a null config or family list; null families or product lists are skipped.
            // The loop returns true at the first visible product with mix-in streaming.
            if (configMan?.ProductFamilies == null)
            {
                return false;
            }

            var families = new List<Family>(configMan.ProductFamilies);
            foreach (var family in families)
            {
                if (family?.Products == null)
                {
                    continue;
                }
                
                var availableProducts = family.Products.Where(product => product.IsMixInStreamingSupported && product.IsVisible);
                if (availableProducts?.ToList()?.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        private static IActiveProduct GetActiveProduct(IFittingAPISessionPropertiesHandler sessionHandler)
        {
            // Example: a CROS transmitter on the left selects the right product. With no
            // transmitter and a binaural active side, the left product is used.
            EarSide crosTxSide = sessionHandler.GetCrosTxSide();
            EarSide earSide = crosTxSide == EarSide.None
                ? sessionHandler.GetActiveProductSide()
                : crosTxSide.ReturnOppositeSide();
            return !earSide.IsBinaural() ? sessionHandler.GetActiveProduct(earSide) : sessionHandler.GetActiveProduct(EarSide.Left);
        }

        private static bool IsLegacyStreamerType(FuseAccessory accessory)
        {
            // New Accessory type constants
            return accessory.Type == FuseAccessoryType.Streamer ||
                   accessory.Type == FuseAccessoryType.StreamerPlus ||
                   accessory.Type == FuseAccessoryType.StreamerPro ||
                   accessory.Type == FuseAccessoryType.LegacyStreamer ||
                   accessory.Type == FuseAccessoryType.SASStreamer;
        }
    }
}
