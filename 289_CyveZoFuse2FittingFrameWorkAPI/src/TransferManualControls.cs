/*
 * Transfers manual-control settings (volume control, push button, LED pattern, accelerometer
 * options and button event assignments) from a source product to a destination product.
 * CopyManualControlFeatures checks whether the two products are compatible, copies the enable
 * flags, and stores the source's button and rocker event values per ear in static fields.
 * SetManualControlEvents later compares that stored layout with the destination's own layout and
 * writes event values into the destination program. Because the cache is static and shared by all
 * callers, CopyManualControlFeatures must run for a side before SetManualControlEvents reads it,
 * and Clear should reset it between transfers. MultiFunctionButtonsMatch and IsMultiButtonFeature
 * answer compatibility questions without touching the cache.
 */
using System.Linq;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Logging.Interfaces;
using System.Reflection;
namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal static class TransferManualControls
    {
        /// <summary>
        /// Source event values cached per side. A field is written only when the source value is
        /// non-empty, so an earlier value survives later copies until Clear sets it back to null.
        /// The GetCachedManualControlType methods read which of these fields are empty.
        /// </summary>
        private static string _ButtonShortPressEventLeft;
        private static string _ButtonLongPressEventLeft;
        private static string _VolRockerUpShortPressEventLeft;
        private static string _VolRockerDownShortPressEventLeft;
        private static string _VolRockerUpLongPressEventLeft;
        private static string _VolRockerDownLongPressEventLeft;

        private static string _ButtonShortPressEventRight;
        private static string _ButtonLongPressEventRight;
        private static string _VolRockerUpShortPressEventRight;
        private static string _VolRockerDownShortPressEventRight;
        private static string _VolRockerUpLongPressEventRight;
        private static string _VolRockerDownLongPressEventRight;
        /// <summary>
        /// RatatoskID taken from the source's Os.VolumeDownLongEvent value, stored together with
        /// the matching down-long field. It can be null even when that event value is set. It is
        /// written back into the destination program only for a LongVolumeDown to LongVolumeDown
        /// transfer.
        /// </summary>
        private static string _CachedRatatoskIdRight;
        private static string _CachedRatatoskIdLeft;

        /// <summary>
        /// Handles each side on its own. Each call reads the cache for that product's EarSide, so
        /// the source for that side must already have been copied. A null program makes that side's
        /// call return without doing anything.
        /// </summary>
        internal static void SetManualControlEvents(ActiveProduct apLeft, ActiveProduct apRight, IProgramWrapper leftProgram, IProgramWrapper rightProgram, FittingAPIFeaturesHandler featuresHandler)
        {
            SetManualControlEvents(apLeft, leftProgram,featuresHandler);
            SetManualControlEvents(apRight, rightProgram,featuresHandler);
        }

        /// <summary>
        /// Does nothing unless both products are non-null. The caller's isLegacyTransfer flag
        /// selects which compatibility rule gates the VC and PB copy.
        /// </summary>
        internal static void CopyManualControlFeatures(ActiveProduct apSrc, ActiveProduct apDest, bool isLegacyTransfer)
        {
            if (apSrc != null && apDest != null)
            {
                // Legacy rule: long-push support must be equal and the legacy button layout must
                // agree with the destination's IsMultiButtonDevice. Non-legacy rule: all three
                // ProductStore capability flags must be equal.
                bool currentTransferIsCompatible = isLegacyTransfer ?
                    CanTransferVCPBButtonsFromLegacy(apSrc, apDest) : SupportOfMultiButtonsMatch(apSrc, apDest);

                // The source flag is copied only when the transfer is compatible and both products
                // have VC. Otherwise the destination's VC is enabled exactly when it has the VC
                // option. For example, an incompatible transfer to a VC device turns VC on
                // whatever the source had.
                if (currentTransferIsCompatible && apSrc.HasDeviceOption(DeviceOptions.VC) && apDest.HasDeviceOption(DeviceOptions.VC))
                {
                    apDest.VCEnabled = apSrc.VCEnabled;
                }
                else
                {
                    apDest.VCEnabled = apDest.HasDeviceOption(DeviceOptions.VC);
                }

                // Same rule as VC, applied to the push-button option and PBEnabled.
                if (currentTransferIsCompatible && apSrc.HasDeviceOption(DeviceOptions.PushButton) && apDest.HasDeviceOption(DeviceOptions.PushButton))
                {
                    apDest.PBEnabled = apSrc.PBEnabled;
                }
                else
                {
                    apDest.PBEnabled = apDest.HasDeviceOption(DeviceOptions.PushButton);
                }

                // The "== true" test treats a null ProductStore on either side as unsupported, so
                // the destination's value is left unchanged.
                if (apSrc.ProductStore?.IsLEDLightPatternSupported == true && apDest.ProductStore?.IsLEDLightPatternSupported == true)
                {
                    apDest.LEDLightPattern = apSrc.LEDLightPattern;
                }

                if (apSrc.ProductStore?.IsAccelerometerSupported == true && apDest.ProductStore?.IsAccelerometerSupported == true)
                {
                    apDest.AccelerometerOptions = apSrc.AccelerometerOptions;
                }

                // Caching runs after the flags and whether or not the transfer was compatible. The
                // source's EarSide decides which side's fields are filled.
                CacheManualControlEvents(apSrc);
            }
        }

        /// <summary>
        /// Both the long-push support check and the legacy layout check must pass.
        /// </summary>
        private static bool CanTransferVCPBButtonsFromLegacy(ActiveProduct apSrc, ActiveProduct apDest)
        {
            return SupportOfLegacyMultiButtonsMatch(apSrc, apDest) && !LegacyMultiButtonMismatch(apSrc, apDest);
        }

        /// <summary>
        /// Returns false, meaning no mismatch, when either product or the destination's store is
        /// missing, so missing data alone does not block a legacy transfer. The XOR is true when
        /// exactly one side counts as multi-button. For example, a legacy product with both button
        /// events and a destination whose IsMultiButtonDevice is false gives a mismatch.
        /// </summary>
        private static bool LegacyMultiButtonMismatch(ActiveProduct legacy, ActiveProduct ap)
        {
            if (legacy is null || ap?.ProductStore is null)
            {
                return false;
            }

            return LegacyMultiButton(legacy) ^ ap.ProductStore.IsMultiButtonDevice;
        }

        /// <summary>
        /// A legacy product counts as multi-button when it has both button events or all four
        /// volume events. With only three of the four volume events and no button pair, it does
        /// not.
        /// </summary>
        private static bool LegacyMultiButton(ActiveProduct ap)
        {

            bool buttonsOn =
                (ap.HasFeature("Os.ButtonShortEvent") && ap.HasFeature("Os.ButtonLongEvent")) ||
                (ap.HasFeature("Os.VolumeDownLongEvent") && ap.HasFeature("Os.VolumeDownShortEvent") &&
                ap.HasFeature("Os.VolumeUpLongEvent") && ap.HasFeature("Os.VolumeUpShortEvent"));

            return buttonsOn;
        }

        /// <summary>
        /// Each side is reset only if EarSideExtentions.IsMonaural accepts it; see the per-side
        /// overload.
        /// </summary>
        internal static void Clear()
        {
            Clear(EarSide.Left);
            Clear(EarSide.Right);
        }

        /// <summary>
        /// A side that is neither Left nor Right keeps the enum's default value.
        /// </summary>
        private static ManualControlType GetCachedManualControlType(EarSide side)
        {
            CyveZo.Fuse3.Shared.Common.ManualControlType result = new CyveZo.Fuse3.Shared.Common.ManualControlType();

            if (side is EarSide.Right)
            {
                result = GetCachedManualControlTypeRight();
            }
            else if (side is EarSide.Left)
            {
                result = GetCachedManualControlTypeLeft();
            }

            return result;
        }

        /// <summary>
        /// Precedence: all four rocker values cached gives RockerButton; otherwise a cached
        /// down-long value alone gives LongVolumeDown; otherwise both button values give
        /// ShortLongButton; otherwise the enum default. For example, cached down-long plus both
        /// button values gives LongVolumeDown, because the down-long check comes before the button
        /// check.
        /// </summary>
        private static ManualControlType GetCachedManualControlTypeLeft()
        {
            CyveZo.Fuse3.Shared.Common.ManualControlType result = new CyveZo.Fuse3.Shared.Common.ManualControlType();


            if (!(string.IsNullOrEmpty(_VolRockerDownLongPressEventLeft)
                || string.IsNullOrEmpty(_VolRockerDownShortPressEventLeft)
                || string.IsNullOrEmpty(_VolRockerUpLongPressEventLeft)
                || string.IsNullOrEmpty(_VolRockerUpShortPressEventLeft)))
            {
                result = ManualControlType.RockerButton;
            }
            else if (!string.IsNullOrEmpty(_VolRockerDownLongPressEventLeft))
            {
                result = ManualControlType.LongVolumeDown;
            }
            else if (!(string.IsNullOrEmpty(_ButtonShortPressEventLeft)
                || string.IsNullOrEmpty(_ButtonLongPressEventLeft)))
            {
                result = ManualControlType.ShortLongButton;
            }

            return result;
        }

        /// <summary>
        /// Same precedence as the left-side method, applied to the right-side fields.
        /// </summary>
        private static ManualControlType GetCachedManualControlTypeRight()
        {
            CyveZo.Fuse3.Shared.Common.ManualControlType result = new CyveZo.Fuse3.Shared.Common.ManualControlType();

            if (!(string.IsNullOrEmpty(_VolRockerDownLongPressEventRight)
                || string.IsNullOrEmpty(_VolRockerDownShortPressEventRight)
                || string.IsNullOrEmpty(_VolRockerUpLongPressEventRight)
                || string.IsNullOrEmpty(_VolRockerUpShortPressEventRight)))
            {
                result = ManualControlType.RockerButton;
            }
            else if (!string.IsNullOrEmpty(_VolRockerDownLongPressEventRight))
            {
                result = ManualControlType.LongVolumeDown;
            }
            else if (!(string.IsNullOrEmpty(_ButtonShortPressEventRight)
                || string.IsNullOrEmpty(_ButtonLongPressEventRight)))
            {
                result = ManualControlType.ShortLongButton;
            }

            return result;
        }

        /// <summary>
        /// Only destination products with a VC or push-button option are handled. The previous type
        /// comes from the cached source and the new type from the destination's features. Only a
        /// few of the switch pairs below write anything; every other pair leaves the program
        /// unchanged.
        /// </summary>
        private static void SetManualControlEvents(ActiveProduct ap, IProgramWrapper program, FittingAPIFeaturesHandler featuresHandler)
        {
            if (program is null)
            {
                return ;
            }

            if (ap != null && (ap.HasDeviceOption(DeviceOptions.VC) || ap.HasDeviceOption(DeviceOptions.PushButton)))
            {
                // If the cache for this side was cleared, or the source lacked these events, this
                // is the enum default rather than a layout.
                CyveZo.Fuse3.Shared.Common.ManualControlType previousType = GetCachedManualControlType(ap.EarSide);
                CyveZo.Fuse3.Shared.Common.ManualControlType newType = GetManualControlType(ap);

                switch (previousType)
                {
                    case ManualControlType.NoEvents:
                        switch (newType)
                        {
                            case ManualControlType.NoEvents:
                                // Neither side has multi-button events, so the plain
                                // enable/disable mapping from the VC and PB flags is written.
                                TransferEnableDisableEvents(ap, program);
                                break;
                            case ManualControlType.LongVolumeDown:
                                // The destination has only the long volume-down event. When VC is
                                // disabled, the short volume events are set to "None", but only
                                // where the program has those properties. When VC is enabled the
                                // program is left as it is.
                                if (!ap.VCEnabled)
                                {
                                    if (program.PropertyExist("Os.VolumeUpShortEvent"))
                                    {
                                        program.GetProperty("Os.VolumeUpShortEvent").Set("None");
                                    }
                                    if (program.PropertyExist("Os.VolumeDownShortEvent"))
                                    {
                                        program.GetProperty("Os.VolumeDownShortEvent").Set("None");
                                    }
                                }
                                break;
                        }
                        break;
                    case ManualControlType.LongVolumeDown:
                        switch (newType)
                        {
                            case ManualControlType.NoEvents:
                                TransferEnableDisableEvents(ap, program);
                                break;
                            case ManualControlType.LongVolumeDown:
                                // The enable/disable mapping is written first, then the source's
                                // cached RatatoskID is written onto the long-down event. The cache
                                // always holds a down-long value here, because the previous type
                                // could only be LongVolumeDown if one was cached.
                                TransferEnableDisableEvents(ap, program);
                                // set RatatoskId
                                string ratatoskId = ap.EarSide == EarSide.Right ? _CachedRatatoskIdRight : _CachedRatatoskIdLeft;
                                program.GetProperty("Os.VolumeDownLongEvent").Set(ratatoskId);
                                break;
                            case ManualControlType.ShortLongButton:
                                break;
                            case ManualControlType.RockerButton:
                                break;
                        }
                        break;
                    case ManualControlType.ShortLongButton:
                        switch (newType)
                        {
                            case ManualControlType.NoEvents:
                                break;
                            case ManualControlType.LongVolumeDown:
                                break;
                            case ManualControlType.ShortLongButton:
                                break;
                            case ManualControlType.RockerButton:
                                break;
                        }
                        break;
                    case ManualControlType.RockerButton:
                        switch (newType)
                        {
                            case ManualControlType.NoEvents:
                                // The source had a full rocker and the destination has no events.
                                // The push button is re-enabled through the features handler if
                                // the destination has the option; a null handler skips this.
                                if (ap.HasDeviceOption(DeviceOptions.PushButton))
                                {
                                    featuresHandler?.EnableDisablePushButton(ap.EarSide, true);
                                }
                                break;
                            case ManualControlType.LongVolumeDown:
                                break;
                            case ManualControlType.ShortLongButton:
                                break;
                            case ManualControlType.RockerButton:
                                break;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Volume rocker events are cached before button events. Each group is skipped when the
        /// source lacks the matching device option.
        /// </summary>
        private static void CacheManualControlEvents(ActiveProduct apSrc)
        {
            CacheVolumeRockerEvents(apSrc);
            CacheMultiPushButtonEvents(apSrc);
        }

        /// <summary>
        /// Runs only for products with the push-button option.
        /// </summary>
        private static void CacheMultiPushButtonEvents(ActiveProduct ap)
        {
            if (ap == null || !ap.HasDeviceOption(DeviceOptions.PushButton))
            {
                return;
            }

            CacheButtonShortPressEvent(ap);
            CacheButtonLongPressEvent(ap);
        }

        private static void CacheButtonLongPressEvent(ActiveProduct ap)
        {
            // Uses the first feature with this ID. A null product, null Features, a missing
            // feature or an empty value leaves the cache unchanged.
            var currentValue = ap?.Features?.FirstOrDefault(f => f.FeatureID == "Os.ButtonLongEvent")?.CurrentFeatureValue;
            if (!string.IsNullOrEmpty(currentValue))
            {
                if (ap.EarSide == EarSide.Right)
                {
                    _ButtonLongPressEventRight = currentValue;
                }
                else
                {
                    _ButtonLongPressEventLeft = currentValue;
                }
            }
        }

        private static void CacheButtonShortPressEvent(ActiveProduct ap)
        {
            var currentValue = ap?.Features?.FirstOrDefault(f => f.FeatureID == "Os.ButtonShortEvent")?.CurrentFeatureValue;
            if (!string.IsNullOrEmpty(currentValue))
            {
                if (ap.EarSide == EarSide.Right)
                {
                    _ButtonShortPressEventRight = currentValue;
                }
                else
                {
                    _ButtonShortPressEventLeft = currentValue;
                }
            }
        }

        /// <summary>
        /// Runs only for products with the VC option; caches all four rocker events in turn.
        /// </summary>
        private static void CacheVolumeRockerEvents(ActiveProduct ap)
        {
            if (ap == null || !ap.HasDeviceOption(DeviceOptions.VC))
            {
                return;
            }

            CacheVolRockerUpShortPressEvent(ap);
            CacheVolRockerDownShortPressEvent(ap);
            CacheVolRockerUpLongPressEvent(ap);
            CacheVolRockerDownLongPressEvent(ap);
        }

        private static void CacheVolRockerDownLongPressEvent(ActiveProduct ap)
        {
            var feature = ap?.Features?.FirstOrDefault(f => f.FeatureID == "Os.VolumeDownLongEvent");
            var currentValue = feature?.CurrentFeatureValue;
            // RatatoskID is null when the feature's value is not a FeatureValue instance.
            var ratatoskId = (feature?.FeatureValue as FeatureValue)?.RatatoskID;
            if (!string.IsNullOrEmpty(currentValue))
            {
                if (ap.EarSide == EarSide.Right)
                {
                    _VolRockerDownLongPressEventRight = currentValue;
                    _CachedRatatoskIdRight = ratatoskId;
                }
                else
                {
                    _VolRockerDownLongPressEventLeft = currentValue;
                    _CachedRatatoskIdLeft = ratatoskId;
                }
            }
        }

        private static void CacheVolRockerUpLongPressEvent(ActiveProduct ap)
        {
            var currentValue = ap?.Features?.FirstOrDefault(f => f.FeatureID == "Os.VolumeUpLongEvent")?.CurrentFeatureValue;
            if (!string.IsNullOrEmpty(currentValue))
            {
                if (ap.EarSide == EarSide.Right)
                {
                    _VolRockerUpLongPressEventRight = currentValue;
                }
                else
                {
                    _VolRockerUpLongPressEventLeft = currentValue;
                }
            }
        }

        private static void CacheVolRockerDownShortPressEvent(ActiveProduct ap)
        {
            var currentValue = ap?.Features?.FirstOrDefault(f => f.FeatureID == "Os.VolumeDownShortEvent")?.CurrentFeatureValue;
            if (!string.IsNullOrEmpty(currentValue))
            {
                if (ap.EarSide == EarSide.Right)
                {
                    _VolRockerDownShortPressEventRight = currentValue;
                }
                else
                {
                    _VolRockerDownShortPressEventLeft = currentValue;
                }
            }
        }
        private static void CacheVolRockerUpShortPressEvent(ActiveProduct ap)
        {
            var currentValue = ap?.Features?.FirstOrDefault(f => f.FeatureID == "Os.VolumeUpShortEvent")?.CurrentFeatureValue;
            if (!string.IsNullOrEmpty(currentValue))
            {
                if (ap.EarSide == EarSide.Right)
                {
                    _VolRockerUpShortPressEventRight = currentValue;
                }
                else
                {
                    _VolRockerUpShortPressEventLeft = currentValue;
                }
            }
        }

        /// <summary>
        /// Same precedence as the cached-type methods, but based on which features the product has
        /// rather than on cached values. A null product gives NoEvents.
        /// </summary>
        private static ManualControlType GetManualControlType(ActiveProduct ap)
        {
            CyveZo.Fuse3.Shared.Common.ManualControlType result = CyveZo.Fuse3.Shared.Common.ManualControlType.NoEvents;

            if (ap != null)
            {
                if (ap.HasFeature("Os.VolumeUpShortEvent") && ap.HasFeature("Os.VolumeDownShortEvent") &&
                    ap.HasFeature("Os.VolumeUpLongEvent") && ap.HasFeature("Os.VolumeDownLongEvent"))
                {
                    result = ManualControlType.RockerButton;
                }
                else if (ap.HasFeature("Os.VolumeDownLongEvent"))
                {
                    result = ManualControlType.LongVolumeDown;
                }
                else if (ap.HasFeature("Os.ButtonShortEvent") && (ap.HasFeature("Os.ButtonLongEvent")))
                {
                    result = ManualControlType.ShortLongButton;
                }
            }

            return result;
        }

        /// <summary>
        /// When VC is enabled, short up gets "VolumeUp" and short down gets "VolumeDown"; otherwise
        /// both get "None". When PB is enabled, short press gets "ProgramShift" and long press gets
        /// "SasMode"; otherwise both get "None". Missing properties are skipped through the
        /// null-conditional calls.
        /// </summary>
        private static void TransferEnableDisableEvents(ActiveProduct ap, IProgramWrapper program)
        {
            if (ap != null && program != null)
            {
                var nextValue = "None";
                var previousValue = "None";

                nextValue = ap.VCEnabled ? "VolumeUp" : "None";
                previousValue = ap.VCEnabled ? "VolumeDown" : "None";
                program.GetProperty("Os.VolumeUpShortEvent")?.Set(nextValue);
                program.GetProperty("Os.VolumeDownShortEvent")?.Set(previousValue);

                // Turn buttons on/off.
                nextValue = ap.PBEnabled ? "ProgramShift" : "None";
                program.GetProperty("Os.ButtonShortEvent")?.Set(nextValue);
                nextValue = ap.PBEnabled ? "SasMode" : "None";
                program.GetProperty("Os.ButtonLongEvent")?.Set(nextValue);
            }
        }


        /// <summary>
        /// Applies the same check to each of the four volume events of the product's features, not
        /// the program.
        /// </summary>
        private static void TurnOffEventForRocker(ActiveProduct ap, string valueToCheck)
        {
            if (ap != null)
            {
                TurnOffVolumeEvent(ap, "Os.VolumeUpShortEvent", valueToCheck);
                TurnOffVolumeEvent(ap, "Os.VolumeDownShortEvent", valueToCheck);
                TurnOffVolumeEvent(ap, "Os.VolumeUpLongEvent", valueToCheck);
                TurnOffVolumeEvent(ap, "Os.VolumeDownLongEvent", valueToCheck);
            }
        }

        /// <summary>
        /// The replacement is looked up in the feature's own FeatureValues. If that list has no
        /// "None" entry, FeatureValue becomes null. A value that is not a FeatureValue instance
        /// never matches, so nothing changes.
        /// </summary>
        private static void TurnOffVolumeEvent(ActiveProduct ap, string featureID, string featureValueToCheck)
        {
            var feature = ap?.Features?.FirstOrDefault(f => f.FeatureID == featureID);
            if (feature != null)
            {
                var featureValue = feature.FeatureValue as FeatureValue;
                if (featureValue?.FeatureValueId == featureValueToCheck)
                {
                    feature.FeatureValue = feature.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == "None");
                }
            }
        }

        /// <summary>
        /// Like TurnOffVolumeEvent, but it resets when the current value is either "VolumeDown" or
        /// "VolumeUp".
        /// </summary>
        private static void TurnOffVolumeEventForEvent(ActiveProduct ap, string featureID)
        {
            var feature = ap?.Features?.FirstOrDefault(f => f.FeatureID == featureID);
            if (feature != null)
            {
                var featureValue = feature.FeatureValue as FeatureValue;
                if (featureValue?.FeatureValueId == "VolumeDown" || featureValue?.FeatureValueId == "VolumeUp")
                {
                    feature.FeatureValue = feature.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == "None");
                }
            }
        }


        /// <summary>
        /// Works on the product's features. Volume assignments are removed from both button events
        /// when VC is disabled, and program-shift assignments when PB is disabled.
        /// </summary>
        private static void TransferEnabledManualControlsToShortLongButtonEvents(ActiveProduct ap)
        {
            if (ap != null)
            {
                if (!ap.VCEnabled)
                {
                    TurnOffVolumeEventForShortLongButton(ap);
                }

                if (!ap.PBEnabled)
                {
                    TurnOffProgramChangeEventForShortLongButton(ap);
                }
            }
        }

        /// <summary>
        /// With VC disabled, each of the three volume-related value IDs is cleared from all four
        /// rocker events. With PB disabled, only "ProgramShift" is cleared.
        /// </summary>
        private static void TransferEnabledManualControlsToRockerEvents(ActiveProduct ap)
        {
            if (ap != null)
            {
                if (!ap.VCEnabled)
                {
                    TurnOffEventForRocker(ap, "VolumeChange");
                    TurnOffEventForRocker(ap, "VolumeUp");
                    TurnOffEventForRocker(ap, "VolumeDown");
                }

                if (!ap.PBEnabled)
                {
                    TurnOffEventForRocker(ap, "ProgramShift");
                }
            }
        }


        private static void TurnOffVolumeEventForShortLongButton(ActiveProduct ap)
        {
            TurnOffVolumeEventForEvent(ap, "Os.ButtonShortEvent");
            TurnOffVolumeEventForEvent(ap, "Os.ButtonLongEvent");
        }

        private static void TurnOffProgramChangeEventForShortLongButton(ActiveProduct ap)
        {
            TurnOffProgramChangeEventForEvent(ap, "Os.ButtonShortEvent");
            TurnOffProgramChangeEventForEvent(ap, "Os.ButtonLongEvent");
        }

        /// <summary>
        /// A missing feature gives a null value, so the comparison fails and nothing is changed.
        /// </summary>
        private static void TurnOffProgramChangeEventForEvent(ActiveProduct ap, string featureID)
        {
            var feature = ap?.Features?.FirstOrDefault(f => f.FeatureID == featureID);
            var featureValue = feature?.FeatureValue as FeatureValue;
            if (featureValue?.FeatureValueId == "ProgramShift")
            {
                feature.FeatureValue = feature.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == "None");
            }
        }

        private static void Clear(EarSide side)
        {
            // A side that IsMonaural rejects leaves both sides' caches untouched. Among accepted
            // sides, Right clears the right fields and any other side clears the left fields.
            if (EarSideExtentions.IsMonaural(side))
            {
                if (side == EarSide.Right)
                {
                    _ButtonShortPressEventRight = null;
                    _ButtonLongPressEventRight = null;
                    _VolRockerUpShortPressEventRight = null;
                    _VolRockerDownShortPressEventRight = null;
                    _VolRockerUpLongPressEventRight = null;
                    _VolRockerDownLongPressEventRight = null;
                    _CachedRatatoskIdRight = null;
                }
                else
                {
                    _ButtonShortPressEventLeft = null;
                    _ButtonLongPressEventLeft = null;
                    _VolRockerUpShortPressEventLeft = null;
                    _VolRockerDownShortPressEventLeft = null;
                    _VolRockerUpLongPressEventLeft = null;
                    _VolRockerDownLongPressEventLeft = null;
                    _CachedRatatoskIdLeft = null;
                }
            }
        }

        /// <summary>
        /// Legacy: long-push support must match and the legacy and destination layouts must line
        /// up. Non-legacy: all three capability flags must match and both products must share a
        /// rocker, short/long button or long volume-down layout.
        /// </summary>
        internal static bool MultiFunctionButtonsMatch(ActiveProduct apSrc, ActiveProduct apDest, bool isLegacyTransfer)
        {
            if (isLegacyTransfer)
            {
                return SupportOfLegacyMultiButtonsMatch(apSrc, apDest) && LegacyFunctionMultiButtonsMatch(apSrc, apDest);
            }

            return
                SupportOfMultiButtonsMatch(apSrc, apDest) &&
                (MultiButtonsMatch(apSrc, apDest) ||
                ShortLongButtonMatch(apSrc, apDest) ||
                LongVolumeDownButtonMatch(apSrc, apDest));
        }


        //new multi button and legacy Manual control Handling

        private static bool SupportOfLegacyMultiButtonsMatch(ActiveProduct apSrc, ActiveProduct apDest)
        {
            // With both stores null, or both flags null, null equals null, so this returns true.
            return apSrc?.ProductStore?.IsLongPushSupported == apDest?.ProductStore?.IsLongPushSupported;
        }

        private static bool SupportOfMultiButtonsMatch(ActiveProduct apSrc, ActiveProduct apDest)
        {
            // Each flag is compared through null-conditionals, so two missing stores count as
            // matching.
            return
                apSrc?.ProductStore?.IsMultiButtonDevice == apDest?.ProductStore?.IsMultiButtonDevice &&
                apSrc?.ProductStore?.IsVCPBAsMultiButtonDevice == apDest?.ProductStore?.IsVCPBAsMultiButtonDevice &&
                apSrc?.ProductStore?.IsLongPushSupported == apDest?.ProductStore?.IsLongPushSupported;
        }

        /// <summary>
        /// Both stores must exist and the source must be LongVolumeDown; the destination must then
        /// be LongVolumeDown too.
        /// </summary>
        private static bool LongVolumeDownButtonMatch(ActiveProduct apSrc, ActiveProduct apDest)
        {
            if (apSrc?.ProductStore != null && apDest?.ProductStore != null &&
                GetManualControlType(apSrc) == ManualControlType.LongVolumeDown)
            {
                return GetManualControlType(apDest) == ManualControlType.LongVolumeDown;
            }

            return false;
        }

        /// <summary>
        /// Compares feature presence directly, without ProductStore, and logs the result.
        /// </summary>
        private static bool LegacyFunctionMultiButtonsMatch(ActiveProduct apLegacy, ActiveProduct apDest)
        {
            bool srcButtonsOn =
                apLegacy?.HasFeature("Os.ButtonShortEvent") == true
                && apLegacy.HasFeature("Os.ButtonLongEvent");

            bool destButtonsOn =
                apDest?.HasFeature("Os.ButtonShortEvent") == true
                && apDest.HasFeature("Os.ButtonLongEvent");

            bool srcRockerButtonsOn =
                apLegacy?.HasFeature("Os.VolumeDownLongEvent") == true
                && apLegacy.HasFeature("Os.VolumeDownShortEvent")
                && apLegacy.HasFeature("Os.VolumeUpLongEvent")
                && apLegacy.HasFeature("Os.VolumeUpShortEvent");

            bool destRockerButtonsOn =
                apDest?.HasFeature("Os.VolumeDownLongEvent") == true
                && apDest.HasFeature("Os.VolumeDownShortEvent")
                && apDest.HasFeature("Os.VolumeUpLongEvent")
                && apDest.HasFeature("Os.VolumeUpShortEvent");

            // For example, if both products have the short and long button events, this is true
            // even if their rocker events differ.
            bool value = ButtonsOn(srcButtonsOn, destButtonsOn) ||
                ButtonsOn(srcRockerButtonsOn, destRockerButtonsOn) ||
                LongDownButtonsMatch(apLegacy, apDest);

            CyveZoLogger.Instance.Log($"In LegacyFunctionMultiButtonsMatch: value is {value}");

            return value;

        }

        private static bool ButtonsOn(bool button1On, bool button2On)
        {
            // Both arguments are already-computed bools, so the non-short-circuit & gives the same
            // result as &&.
            return button1On & button2On;
        }

        /// <summary>
        /// True when the destination derives to LongVolumeDown and the legacy product has the
        /// long-down feature, whatever other events the legacy product has.
        /// </summary>
        private static bool LongDownButtonsMatch(ActiveProduct apLegacy, ActiveProduct apDest)
        {
            if (GetManualControlType(apDest) == ManualControlType.LongVolumeDown)
            {
                return apLegacy?.HasFeature("Os.VolumeDownLongEvent") == true;
            }

            return false;
        }

        private static bool ShortLongButtonMatch(ActiveProduct apSrc, ActiveProduct apDest)
        {
            if (apSrc?.ProductStore != null && apDest?.ProductStore != null &&
                GetManualControlType(apSrc) == ManualControlType.ShortLongButton)
            {
                return GetManualControlType(apDest) == ManualControlType.ShortLongButton;
            }

            return false;
        }

        private static bool MultiButtonsMatch(ActiveProduct apSrc, ActiveProduct apDest)
        {
            // Besides the RockerButton layout on both sides, both products must report
            // IsMultiButtonDevice as true.
            if (apSrc?.ProductStore?.IsMultiButtonDevice == true &&
                apDest?.ProductStore?.IsMultiButtonDevice == true &&
                GetManualControlType(apSrc) == ManualControlType.RockerButton)
            {
                return GetManualControlType(apDest) == ManualControlType.RockerButton;
            }

            return false;
        }

        /// <summary>
        /// True for features with either restriction flag, or for any of the six button and volume
        /// event IDs. FeatureRestriction is read only after the null check.
        /// </summary>
        internal static bool IsMultiButtonFeature(Feature feature)
        {
            return feature is not null &&
                (feature.FeatureRestriction.HasFlag(FeatureRestrictionType.NeedsLongPushEvents) ||
                feature.FeatureRestriction.HasFlag(FeatureRestrictionType.RockerDeviceOption) ||
                feature.FeatureID == "Os.ButtonShortEvent" ||
                feature.FeatureID == "Os.ButtonLongEvent" ||
                feature.FeatureID == "Os.VolumeUpLongEvent" ||
                feature.FeatureID == "Os.VolumeUpShortEvent" ||
                feature.FeatureID == "Os.VolumeDownLongEvent" ||
                feature.FeatureID == "Os.VolumeDownShortEvent");
        }
    }
}
