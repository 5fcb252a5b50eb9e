/*
 * Extension methods on Product answer capability questions, classify the form factor, pick a tube
 * for a receiver and decide whether two products can be fitted as a binaural pair. Most capability
 * checks look for an entry in Properties whose PropertyName equals the name of a PropertyTypes
 * member. GetBinauralCompatibilityWith runs an ordered chain of pairwise tests built from those
 * checks and from the private helpers below, and IsBinaurallyCompatibleWith turns its result into
 * a Boolean. Several helpers decode ProductId into a BleIdentifier to read hardware platform,
 * algorithm package and model extension. The only shared state is a set of static hardware
 * platform groups, read when two CROS-fitted devices are on different platforms.
 */
using System;
using DRANOZA.Markets.Products;
using System.Linq;
using System.Collections.Generic;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.BleIdentifier;

namespace DRANOZA.Markets.Products
{
    /// <summary>
    /// Stateless apart from the static platform groups, which are built once and only read, so
    /// every method depends only on its arguments.
    /// </summary>
    public static class ProductExtensions
    {
        /// <summary>
        /// Platforms in one group count as the same platform when the two sides of a CROS fitting
        /// are compared in DevicesHaveCrosHwPlatformMismatch.
        /// </summary>
        private static List<HardwarePlatform> _Cros_MatchingHardwarePlatforms_Palladium = new List<HardwarePlatform>() { HardwarePlatform.Palladium_S, HardwarePlatform.Palladium_TX };
        /// <summary>
        /// Second platform group, used the same way as the Palladium group above.
        /// </summary>
        private static List<HardwarePlatform> _Cros_MatchingHardwarePlatforms_Gallium = new List<HardwarePlatform>() { HardwarePlatform.Gallium, HardwarePlatform.Gallium_TX };
        /// <summary>
        /// Static field initializers run in textual order, so the two group lists must stay
        /// declared above this one; otherwise this list would hold null entries and the group
        /// lookup would throw.
        /// </summary>
        private static List<List<HardwarePlatform>> _Cros_MatchingHardwarePlatforms = new List<List<HardwarePlatform>>() { _Cros_MatchingHardwarePlatforms_Palladium, _Cros_MatchingHardwarePlatforms_Gallium };

        /// <summary>
        /// Each flag method in this pattern is true when any entry in Properties has a PropertyName
        /// exactly equal to the member name from nameof, such as "Legacy". An empty Properties
        /// gives false, and a null product throws.
        /// </summary>
        public static Boolean IsLegacy(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.Legacy));

        /// <summary>
        /// Like every flag check here, string equality is ordinal and case sensitive, so a property
        /// stored as "e2e" would not be found.
        /// </summary>
        public static Boolean SupportsE2E(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.E2E));

        /// <summary>
        /// The match is exact, not by prefix, so a MultiButton entry is not found by
        /// SupportsVolumeControlPushButtonAsMultiButton, and the reverse also holds.
        /// </summary>
        public static Boolean SupportsMultiButton(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.MultiButton));

        public static Boolean SupportsInsitu(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.Insitu));

        public static Boolean SupportsSatisfy(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.Satisfy));

        public static Boolean SupportsTSG(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.TSG));

        public static Boolean SupportsTSGNaturalSounds(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.TSGNaturalSounds));

        public static Boolean IsDualMicrophone(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.DualMicrophone));

        /// <summary>
        /// Exact name match means an entry named MFI2 does not make this true; IsMFI2 checks that
        /// entry on its own.
        /// </summary>
        public static Boolean IsMFI(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.MFI));

        public static Boolean IsMFI2(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.MFI2));

        public static Boolean SupportsRFT(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.RFT));

        public static Boolean SupportsRFU(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.RFU));

        public static Boolean IsWireless(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.Wireless));

        public static Boolean SupportsPediatric(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.Pediatric));

        public static Boolean SupportsAutoPhone(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.AutoPhone));

        public static Boolean SupportsDAIAutoJump(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.DAIAutoJump));

        public static Boolean SupportsLED(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.LED));

        public static Boolean SupportsLEDLightPattern(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.LEDLightPattern));

        /// <summary>
        /// The method name and the property name differ: the entry looked for is named MaRIE, with
        /// no "Receivers" suffix.
        /// </summary>
        public static Boolean SupportsMaRIEReceivers(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.MaRIE));

        public static Boolean SupportsActiveVent(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.ActiveVent));

        public static Boolean SupportsLongPush(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.LongPush));

        /// <summary>
        /// Checks the Bimodal entry only; the DedicatedBimodal entry, which drives the binaural
        /// checks below, is a separate property tested by SupportsDedicatedBimodal.
        /// </summary>
        public static Boolean IsBimodal(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.Bimodal));

        public static Boolean IsCallano(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.Callano));

        /// <summary>
        /// Is BAHA device.
        /// </summary>
        public static Boolean IsBAHA(this Product product) =>
            product.Properties.Any(x => x.PropertyName == PropertyTypes.BAHA.ToString());
        
        /// <summary>
        /// Is Rechargeable device.
        /// </summary>
        public static Boolean IsRechargeable(this Product product) =>
            product.Properties.Any(x => x.PropertyName == PropertyTypes.Rechargeable.ToString());

        /// <summary>
        /// Whether the device supports the streamer device for wireless communication.
        /// </summary>
        public static Boolean SupportsStreamer(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.Streamer));

        /// <summary>
        /// Whether the device is a legacy open device.
        /// </summary>
        public static Boolean IsLegacyOpen(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.LegacyOpen));

        /// <summary>
        /// Whether the device supports volume control functionality as multi-button.
        /// </summary>
        public static Boolean SupportsVolumeControlPushButtonAsMultiButton(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.VolumeControlPushButtonAsMultiButton));

        /// <summary>
        /// Whether the device supports EVFT.
        /// </summary>
        public static Boolean SupportsEVFT(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.EVFT));

        /// <summary>
        /// Whether the device supports Cros Bi-cros.
        /// </summary>
        public static Boolean SupportsCrosBiCros(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.CrosBiCros));

        /// <summary>
        /// Whether the device supports Cros is a transmitter.
        /// </summary>
        public static Boolean SupportsCrosTransmitter(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.CrosTransmitter));

        /// <summary>
        /// Whether the device supports Telecoil.
        /// </summary>
        public static Boolean SupportsTelecoil(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.Telecoil));

        /// <summary>
        /// Whether the device is Custom.
        /// </summary>
        public static Boolean IsCustom(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.Custom));

        /// <summary>
        /// Whether the device supports SupportsDetectableReceiver.
        /// </summary>
        public static Boolean SupportsDetectableReceiver(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.DetectableReceiver));
        
        /// <summary>
        /// Whether the device supports SupportsMixInStreaming.
        /// </summary>
        public static Boolean SupportsMixInStreaming(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.MixInStreaming));

        /// <summary>
        /// Whether the device supports Hand Free function.
        /// </summary>
        public static Boolean SupportsHandsFree(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.HandsFree));

        /// <summary>
        /// Whether the device supports Bluetooth LE Audio.
        /// </summary>
        public static Boolean SupportsBleAudio(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.BleAudio));

        /// <summary>
        /// Whether the device supports Directional Noise Reduction.
        /// </summary>
        public static Boolean SupportsDNR(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.DNR));

        /// <summary>
        /// Whether the device supports Push To Select.
        /// </summary>
        public static Boolean SupportsPushToSelect(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.PushToSelect));

        /// <summary>
        /// Whether the device supports Accelerometer.
        /// </summary>
        public static Boolean SupportsAccelerometer(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.Accelerometer));
        
        /// <summary>
        /// Whether the device supports OTC.
        /// </summary>
        public static Boolean IsOTCDevice(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.OTC));
        
        /// <summary>
        /// Whether the device supports Multi-point communication.
        /// </summary>
        public static Boolean SupportsMultiPointCommunication(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.MultiPoint));

        /// <summary>
        /// Whether the device is a Flex device.
        /// </summary>
        public static Boolean IsFlexDevice(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.Flex));

        /// <summary>
        /// Whether the device supports Dedicated Bimodal.
        /// </summary>
        public static Boolean SupportsDedicatedBimodal(this Product product) =>
            product.Properties.Any(x => x.PropertyName == nameof(PropertyTypes.DedicatedBimodal));

        /// <summary>
        /// Find the aid type of the hearing instruments
        /// </summary>
        public static AidTypes GetAidType(this Product product)
        {
            // Maps the form factor to an aid type; any value not listed, including values added to
            // FormFactor later, falls to the default arm and is reported as BTE. For example,
            // Pure_Go_Pro_80R gives Earhooks and Obrirex_Ace_Q gives Earbuds.
            return product.FormFactor switch
            {
                FormFactor.Pure_Solo or
                FormFactor.Pure_80 or
                FormFactor.Pure_80R or
                FormFactor.Pure_Noah => AidTypes.BTE,

                FormFactor.Pure_Go_Pro or
                FormFactor.Pure_Go_Pro_80 or
                FormFactor.Pure_Go_Pro_80R => AidTypes.Earhooks,

                FormFactor.Pure_C or
                FormFactor.Pure_C_80 => AidTypes.CIC,
                
                FormFactor.Enzo_Q or
                FormFactor.Enzo_Q_R or
                FormFactor.Obrirex_Ace_Q => AidTypes.Earbuds,

                FormFactor.Pure_CIC or
                FormFactor.Pure_IIC => AidTypes.IIC,
                _ => AidTypes.BTE
            };
        }

        /// <summary>
        /// True only for a non-null product whose AlgoPackage is Dooku3 and whose ProductId decodes
        /// to the Olivia hardware platform. A null product returns false here rather than throwing,
        /// unlike most methods in this class.
        /// </summary>
        public static Boolean IsDooku3SPBTEDevice(this Product product)
        {
            var isDooku3SPBTE = false;

            if (product != null)
            {
                // The hardware platform is not a Product property; it is decoded from ProductId
                // each time this method is called.
                var productIdentifier = new CyveZo.XPlatform.BleIdentifier.BleIdentifier(product.ProductId);
                
                // The algorithm package is read from the Product itself here, whereas
                // HasDooku3Mismatch reads it from the decoded identifier.
                isDooku3SPBTE = product.AlgoPackage == AlgoPackage.Dooku3 && 
                                productIdentifier.HWPlatform == HardwarePlatform.Olivia;
            }

            return isDooku3SPBTE;
        }

        /// <summary>
        /// Bitwise AND of the available options with the requested ones, true when any requested
        /// bit is set. For example, available 0b0110 with requested 0b0010 gives 0b0010, which is
        /// true. A combined request passes if any one of its bits is present, not all of them.
        /// </summary>
        public static Boolean HasDeviceOption(this Product product, DeviceOptions options)
        {
            return ((Int64)product.AvailableOptions & (Int32)options) > 0;
        }

        /// <summary>
        /// Chooses a tube from the receiver's power class and the aid type. Arms are tried top to
        /// bottom, and the first whose pattern and guard both hold wins. CIC, IIC and Earbuds never
        /// match a named arm, so they always reach the default. A null receiver throws.
        /// </summary>
        public static Tubes GetTubeType(this Product product, Receiver receiver)
        {
            // Computed once so that every guard in the switch compares against the same aid type.
            var aidType = product.GetAidType();

            // Worked case: an i20 receiver on a BTE gives Flex20_FlexLP when the product is Dooku3
            // on Olivia, and Standard otherwise. A detectable receiver on Earhooks without the
            // DetectableReceiver property matches no arm and falls to the default. In the
            // i16_Detectable or Octopus arm, the when clause applies to both alternatives. The
            // default gives Custom only when the product is Custom and has the CustomTube option,
            // and None in every other case.
            return receiver.Power switch
            {
                DeviceConfiguration.i13 when aidType is AidTypes.Earhooks => Tubes.Flex13,
                DeviceConfiguration.i13 when aidType is AidTypes.BTE => Tubes.Flex20_FlexLP,
                DeviceConfiguration.i16 when aidType is AidTypes.Earhooks => Tubes.Flex16, 
                DeviceConfiguration.i16 when aidType is AidTypes.BTE => Tubes.Standard,
                DeviceConfiguration.i20 when aidType is AidTypes.Earhooks => Tubes.Flex20, 
                DeviceConfiguration.i20 when aidType is AidTypes.BTE && IsDooku3SPBTEDevice(product) => Tubes.Flex20_FlexLP, 
                DeviceConfiguration.i20 when aidType is AidTypes.BTE && !IsDooku3SPBTEDevice(product) => Tubes.Standard, 
                DeviceConfiguration.i25 when aidType is AidTypes.Earhooks => Tubes.Flex25, 
                DeviceConfiguration.i25 when aidType is AidTypes.BTE => Tubes.Standard,
                DeviceConfiguration.i13_Detectable when aidType is AidTypes.Earhooks && SupportsDetectableReceiver(product) => Tubes.Flex_Detec13, 
                DeviceConfiguration.i16_Detectable when aidType is AidTypes.Earhooks && SupportsDetectableReceiver(product) => Tubes.Flex_Detec16, 
                DeviceConfiguration.i16_Detectable or DeviceConfiguration.Octopus when aidType is AidTypes.BTE => Tubes.Flex25_Octopus,
                _ => IsCustom(product) && HasDeviceOption(product, DeviceOptions.CustomTube) ? Tubes.Custom : Tubes.None
            };
        }
        
        /// <summary>
        /// Lists the same four form factors as the BTE arm of GetAidType. Unlike GetAidType, it
        /// returns false for unlisted form factors instead of defaulting to BTE.
        /// </summary>
        public static Boolean IsBTEVariant(this Product product)
        {
            switch (product.FormFactor)
            {
                case FormFactor.Pure_Solo:
                case FormFactor.Pure_80:
                case FormFactor.Pure_80R:
                case FormFactor.Pure_Noah:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Lists the same three form factors that GetAidType maps to Earhooks.
        /// </summary>
        public static Boolean IsRIEVariant(this Product product)
        {
            switch (product.FormFactor)
            {
                case FormFactor.Pure_Go_Pro:
                case FormFactor.Pure_Go_Pro_80:
                case FormFactor.Pure_Go_Pro_80R:
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Returns the reason from the first failing test in a fixed order, so the order decides
        /// which reason is reported when several apply. Not every test is symmetric. With a CROS
        /// transmitter first and a dedicated bimodal second, the result is
        /// IncompatibleCrosFittingSupport; with the arguments swapped, it is
        /// IncompatibleDedicatedBimodal.
        /// </summary>
        public static BinauralCompatibility GetBinauralCompatibilityWith(this Product product, Product otherProduct)
        {
            var compatibility = BinauralCompatibility.Compatible;
            
            // The test where both sides are dedicated bimodal comes before the single-side test,
            // so a pair of bimodals gets its own plural reason.
            if (SupportsDedicatedBimodal(product) && SupportsDedicatedBimodal(otherProduct))
            {
                compatibility = BinauralCompatibility.IncompatibleDedicatedBimodals;
            }
            else if (SupportsCrosTransmitter(product) && SupportsDedicatedBimodal(otherProduct))
            {
                compatibility = BinauralCompatibility.IncompatibleCrosFittingSupport;
            }
            else if (SupportsDedicatedBimodal(product) || SupportsDedicatedBimodal(otherProduct))
            {
                compatibility = BinauralCompatibility.IncompatibleDedicatedBimodal;
            }
            else if (IsCICWireless(product) != IsCICWireless(otherProduct))
            {
                compatibility = BinauralCompatibility.IncompatibleCICWireless;
            }
            else if(product.AlgoPackage != otherProduct.AlgoPackage)
            {
                compatibility = BinauralCompatibility.IncompatibleAlgo;
            } 
            else if (SupportsCrosTransmitter(product) && SupportsCrosTransmitter(otherProduct))
            {
                compatibility = BinauralCompatibility.IncompatibleCROSTransmitters;
            }
            else if ((!HasCROSFitting(product, otherProduct) && NonCrosAndTxDeviceMismatch(product, otherProduct)) ||
                     (!HasCROSFitting(product, otherProduct) && DevicesHaveCROSSupportMismatch(product, otherProduct)))
            {
                compatibility = BinauralCompatibility.IncompatibleCrosFittingSupport;
            }
            else if(HasDifferentFamilyGroupMismatch(product, otherProduct))
            {
                compatibility = BinauralCompatibility.IncompatibleFamilyGroup;
            }
            else if (SupportsDetectableReceiver(product) != SupportsDetectableReceiver(otherProduct))
            {
                compatibility = BinauralCompatibility.IncompatibleReceiverType;
            }
            else if (IsWireless(product) != IsWireless(otherProduct))
            {
                compatibility = BinauralCompatibility.IncompatibleWireless;
            }
            else if (HasCROSFitting(product, otherProduct) && DevicesHaveCrosHwPlatformMismatch(product, otherProduct))
            {
                compatibility = BinauralCompatibility.IncompatibleFamilyGroup;
            }
            else if (!HasCROSFitting(product, otherProduct) && !HasSameAccessories(product, otherProduct))
            {
                compatibility = BinauralCompatibility.IncompatibleAccessories;
            }
            else if (!HasCROSFitting(product, otherProduct) && IsMFI(product) != IsMFI(otherProduct))
            {
                compatibility = BinauralCompatibility.IncompatibleMFI;
            }
            else if(HasDooku3Mismatch(product, otherProduct))
            {
                compatibility = BinauralCompatibility.IncompatibleFamilyGroup;
            }
            // Compatible remains only when every test in the chain passed.
            return compatibility;
        }

        /// <summary>
        /// True when the family groups differ and either mix-in streaming support differs or the
        /// first product is Dooku3, and the pair is not a CROS fitting. In the chain this runs
        /// after the algorithm package test, so the first product being Dooku3 means both are.
        /// </summary>
        private static Boolean HasDifferentFamilyGroupMismatch(Product product, Product otherProduct)
        {
            return HasDevicesFromDifferentFamilyGroups(product, otherProduct) && 
                   (DevicesHaveMixInStreamingSupportMismatch(product, otherProduct) || product.AlgoPackage == AlgoPackage.Dooku3) && 
                   !HasCROSFitting(product, otherProduct);
        }

        /// <summary>
        /// Applies only when both decoded identifiers report Dooku3 and the pair is not a CROS
        /// fitting. The package is taken from the ProductId decoding, not from Product.AlgoPackage.
        /// </summary>
        private static Boolean HasDooku3Mismatch(Product product, Product otherProduct)
        {
            var id = new CyveZo.XPlatform.BleIdentifier.BleIdentifier(product.ProductId);
            var otherId = new CyveZo.XPlatform.BleIdentifier.BleIdentifier(otherProduct.ProductId);
            
            // Only when the hardware platform has the dooku3 algorithms, and not cros fitting cases
            if (id.AlgoPackage != AlgoPackage.Dooku3 || otherId.AlgoPackage != AlgoPackage.Dooku3 || HasCROSFitting(product, otherProduct))
            {
                return false;
            }
            
            // match only when there are the same receiver types
            if ((id.ModelExtension == ModelExtension.Receiver) != (otherId.ModelExtension == ModelExtension.Receiver))
            {
                return true;
            }
            // match Dundee2/Camridbge3 with Dundee2/Camridbge3 and Dooku3 with Dooku3
            return !(IsDundee2OrCambridge3(id) == IsDundee2OrCambridge3(otherId));
        }

        /// <summary>
        /// Groups the two platforms that must be paired only with each other in HasDooku3Mismatch.
        /// </summary>
        private static Boolean IsDundee2OrCambridge3(CyveZo.XPlatform.BleIdentifier.BleIdentifier bleIdentifier)
        {
            return bleIdentifier.HWPlatform == HardwarePlatform.Dundee2 ||
                   bleIdentifier.HWPlatform == HardwarePlatform.Cambridge3;
        }

        /// <summary>
        /// Collapses the detailed reason to a Boolean; callers that need the reason should call
        /// GetBinauralCompatibilityWith directly.
        /// </summary>
        public static Boolean IsBinaurallyCompatibleWith(this Product product, Product otherProduct)
        {
            var compatibility = product.GetBinauralCompatibilityWith(otherProduct);

            return compatibility == BinauralCompatibility.Compatible;
        }

        /// <summary>
        /// Returns false for a null argument and for equal platforms. Different platforms count as
        /// a mismatch unless some group holds both. For example, Palladium_S with Palladium_TX
        /// gives false, and Palladium_S with Gallium gives true.
        /// </summary>
        private static Boolean DevicesHaveCrosHwPlatformMismatch(Product product1, Product product2)
        {
            if (product1 == null || product2 == null)
            {
                return false;
            }

            // Starts as no mismatch, so equal platforms need no group lookup at all.
            var hasCrosHwPlatformMismatch = false;
            var productHardwarePlatformIdentifier1 = new CyveZo.XPlatform.BleIdentifier.BleIdentifier(product1.ProductId);
            var productHardwarePlatformIdentifier2 = new CyveZo.XPlatform.BleIdentifier.BleIdentifier(product2.ProductId);

            if (productHardwarePlatformIdentifier1 != null && productHardwarePlatformIdentifier2 != null)
            {
                if (productHardwarePlatformIdentifier1.HWPlatform != productHardwarePlatformIdentifier2.HWPlatform)
                {
                    // Assumes a mismatch first; the group loop below can clear it.
                    hasCrosHwPlatformMismatch = true;

                    // Different platforms match only when both appear in the same group, as
                    // Palladium_S with Palladium_TX.
                    foreach (var matchingPlatforms in _Cros_MatchingHardwarePlatforms)
                    {
                        if (matchingPlatforms.Contains(productHardwarePlatformIdentifier1.HWPlatform) && matchingPlatforms.Contains(productHardwarePlatformIdentifier2.HWPlatform))
                        {
                            hasCrosHwPlatformMismatch = false; // Products have same Hardware platform
                            // One shared group is enough, so the search stops at the first one
                            // found.
                            break;
                        }
                    }
                }
            }

            // Set only in the different-platform branch, so equal platforms always return false
            // here.
            return hasCrosHwPlatformMismatch;
        }
         

        /// <summary>
        /// True when exactly one side supports mix-in streaming; used only inside the family group
        /// test.
        /// </summary>
        private static Boolean DevicesHaveMixInStreamingSupportMismatch(Product product1, Product product2)
        {
            return SupportsMixInStreaming(product1) != SupportsMixInStreaming(product2);
        }

        /// <summary>
        /// True when CrosBiCros support differs and at least one side is a CROS transmitter.
        /// </summary>
        private static Boolean NonCrosAndTxDeviceMismatch(Product product1, Product product2)
        {
            return DevicesHaveCROSSupportMismatch(product1, product2) && (SupportsCrosTransmitter(product1) || SupportsCrosTransmitter(product2));
        }
        
        /// <summary>
        /// True when exactly one of the two devices supports CrosBiCros.
        /// </summary>
        private static Boolean DevicesHaveCROSSupportMismatch(Product product1, Product product2)
        {
            return SupportsCrosBiCros(product1) != SupportsCrosBiCros(product2);
        }

        /// <summary>
        /// A CROS fitting needs both sides to support CrosBiCros and exactly one of them to be a
        /// transmitter. For example, transmitter plus non-transmitter gives true, and two
        /// transmitters give false.
        /// </summary>
        private static Boolean HasCROSFitting(Product product1, Product product2)
        {
            return SupportsCrosBiCros(product1) && 
                   SupportsCrosBiCros(product2) && 
                   SupportsCrosTransmitter(product1) != SupportsCrosTransmitter(product2);
        }

        /// <summary>
        /// The null-conditional access makes two products with no Family compare equal. A missing
        /// Family on one side against a set FamilyGroup on the other counts as different.
        /// </summary>
        private static Boolean HasDevicesFromDifferentFamilyGroups(Product product1, Product product2)
        {
            return product1.Family?.FamilyGroup != product2.Family?.FamilyGroup;
        }

        /// <summary>
        /// The range check depends on the declared order of the GainHandleOptions members: every value
        /// from Hp_xyzCIC_Tx through Hp_xyzCIC_Tx_19 counts as CIC wireless.
        /// </summary>
        public static Boolean IsCICWireless(this Product product)
        {
            // If the mid gain handle is in the CIC TX range, it is a CIC device
            return product.MidGainHandle >= GainHandleOptions.Hp_xyzCIC_Tx && product.MidGainHandle <= GainHandleOptions.Hp_xyzCIC_Tx_19;
        }
        
        /// <summary>
        /// Returns true if both left and right products have all the same wireless accessories
        /// </summary>
        /// <returns>True if there are same wireless accessories, otherwise false.</returns>
        /// <param name="productLeft">Left product</param>
        /// <param name="productRight">Right product</param>
        private static Boolean HasSameAccessories(Product productLeft, Product productRight)
        {
            // Starts true, so any pair where either side is not wireless passes this test.
            var hasSameAccessories = true;
            if (IsWireless(productLeft) && IsWireless(productRight))
            {
                var countAccessoriesLeft = productLeft.Accessories.Count;
                // Counts are compared first, so lists of different lengths fail without comparing
                // types.
                hasSameAccessories = countAccessoriesLeft == productRight.Accessories.Count;
                if(hasSameAccessories && countAccessoriesLeft > 0)
                {
                    // Every non-null left entry must have a right entry of the same AccessoryType,
                    // and null left entries are skipped. This is containment by type, not an
                    // item-by-item match: left [A, A] against right [A, B] passes.
                    hasSameAccessories = !productLeft.Accessories.Any(left => left != null && 
                                                                              !productRight.Accessories.Any(
                                                                                  right => right != null && 
                                                                                           right.AccessoryType == left.AccessoryType));
                }
            }
            // Also true when both sides are wireless with no accessories, because the type check
            // is skipped at count zero.
            return hasSameAccessories;
        }

        /// <summary>
        /// Plain equality on the product's FrequencySet against the requested value.
        /// </summary>
        public static Boolean HasFrequencySet(this Product product, FrequencySet frequencySet)
        {
            return product.FrequencySet == frequencySet;
        }
    }
}
