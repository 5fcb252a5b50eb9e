/*
 * Keeps the two ear sides of a binaural fitting consistent when they are linked ear to ear. Values
 * flow from one side's programs or product to the matching program index or feature on the other
 * side, mostly through SetFeatureOnProgram and FeaturesHandler. Bass string ids, button
 * assignments and device properties are written directly. Several steps read shared session state:
 * the fitting type, the ear-to-ear flag, the MaRIE flag and the focused ear held by the session's
 * BassCalculator. InitializeRecommendedValues recalculates that focused ear and band split before
 * it runs directionality and band split initialization on each right/left program pair.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal partial class FittingAPIEarToEarHandler : FittingAPIBase, IFittingAPIEarToEarHandler
    {
        #region Private Methods

        /// <summary>
        /// Aligns FeatureValueStringId on the FocusEar45 and MonitorEar45 values of a pair of
        /// Directionality features. Both features must carry at least one such value, both products
        /// must have a product store, and the sides' price points must allow it. Values are changed
        /// in place on the Feature objects and nothing is sent to a device here.
        /// </summary>
        private void SyncBass45StringIdsIfNeeded(Feature featureRight, Feature featureLeft)
        {
            if (Session.FittingType == FittingTypes.Auto)
            {
                // No auto bass for e2e yet
                return;
            }

            // The null-conditional access means a null feature on either side also leads to this
            // early return.
            if (featureRight?.FeatureID != "Directionality" || featureLeft?.FeatureID != "Directionality")
            {
                // Only on required features
                return;
            }

            // Check there is some J4 or J5 directional in any side
            bool leftHasValidFocusOrMonitor45 = featureLeft.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "FocusEar45" || fv.FeatureValueId == "MonitorEar45") != null;
            bool rightHasValidFocusOrMonitor45 = featureRight.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "FocusEar45" || fv.FeatureValueId == "MonitorEar45") != null;
            // Returns when either side lacks a FocusEar45 or MonitorEar45 value, so the code below
            // can assume each side has at least one.
            if (!leftHasValidFocusOrMonitor45 || !rightHasValidFocusOrMonitor45)
            {
                // Both has no J4 or J5
                return;
            }

            ActiveProduct leftActiveProduct = Session.GetActiveProduct(EarSide.Left) as ActiveProduct;
            ActiveProduct rightActiveProduct = Session.GetActiveProduct(EarSide.Right) as ActiveProduct;
            // A failed cast to ActiveProduct gives null here, so it also ends the method.
            if (leftActiveProduct?.ProductStore == null || rightActiveProduct?.ProductStore == null)
            {
                // Sides are not wireless
                return;
            }

            // PricePoint from BSD
            PricePoint leftPricePoint = ((Product)leftActiveProduct.ProductStore).PricePoint;
            // The hard cast to Product throws InvalidCastException if a product store is of
            // another type.
            PricePoint rightPricePoint = ((Product)rightActiveProduct.ProductStore).PricePoint;

            // Traced cases: left Top and right Top continues as both premium; left Top and right
            // lower continues; both the same non-Top value returns; any two differing price points
            // continue.
            if (leftPricePoint != PricePoint.Top && (leftPricePoint == rightPricePoint))
            {
                // Neither side is classified Premium and both sides have the same price point
                return;
            }

            // True only when both sides are Top, because reaching this line with left Top does not
            // imply right Top.
            bool bothSidesArePremium = (leftPricePoint == PricePoint.Top) && (leftPricePoint == rightPricePoint);

            // pick highest priced feature
            Feature src = (leftPricePoint <= rightPricePoint) ? featureLeft : featureRight;
            // The left feature is the source when its PricePoint value is less than or equal to
            // the right's. So when both sides are Top, the left is the source.
            Feature dest = src == featureLeft ? featureRight : featureLeft;

            foreach (var srcFv in src.FeatureValues.Where(fv => fv.FeatureValueId == "FocusEar45" || fv.FeatureValueId == "MonitorEar45"))
            {
                // dest was checked above to contain at least one 45 value, though not the same id
                // as srcFv, so a value missing on dest is skipped.
                var destFv = dest.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == srcFv.FeatureValueId);
                if (destFv == null)
                {
                    continue;
                }

                if (bothSidesArePremium)
                {
                    // With both sides premium, both matching values are forced to the same fixed
                    // string id. Each write is done only when the id differs.
                    if (destFv.FeatureValueStringId != "8661")
                    {
                        destFv.FeatureValueStringId = "8661";
                    }

                    // Set also in source
                    if (srcFv.FeatureValueStringId != "8661")
                    {
                        srcFv.FeatureValueStringId = "8661";
                    }
                }
                else
                {
                    // otherwise, set the string set for e2e
                    if (destFv.FeatureValueStringId != srcFv.FeatureValueStringId)
                    {
                        // Outside the both-premium case, the source value takes the destination's
                        // string id. After the loop, every 45 value present on both sides carries
                        // the destination side's id.
                        srcFv.FeatureValueStringId = destFv.FeatureValueStringId;
                    }
                }
            }
        }
        /// <summary>
        /// True when the value belongs to the family that the current MaRIE setting excludes. With
        /// MaRIE in use, a plain Spatial Hearing Lite value is unsupported and its Mie variant is
        /// allowed. Without MaRIE it is the reverse. An id in neither family returns false.
        /// </summary>
        private bool IsNotSupportedSpatialHearingLiteValue(string featureValueID)
        {
            bool useMaRIE = SessionPropertiesHandler.UseMaRIEFeaturesAndRestrictions();
            return (IsSpatialHearingLiteMieValue(featureValueID) && !useMaRIE) ||
                (IsSpatialHearingLiteValue(featureValueID) && useMaRIE);
        }

        /// <summary>
        /// Same rule as the Spatial Hearing Lite check, applied to the Bass5 value and its Mie
        /// variant.
        /// </summary>
        private bool IsNotSupportedBass5Value(string featureValueID)
        {
            bool useMaRIE = SessionPropertiesHandler.UseMaRIEFeaturesAndRestrictions();
            return (IsBass5MieValue(featureValueID) && !useMaRIE) ||
                (IsBass5Value(featureValueID) && useMaRIE);
        }

        /// <summary>
        /// Same rule again for Bass6: the MaRIE flag selects which of the two value families counts
        /// as supported.
        /// </summary>
        private bool IsNotSupportedBass6Value(string featureValueID)
        {
            bool useMaRIE = SessionPropertiesHandler.UseMaRIEFeaturesAndRestrictions();
            return (IsBass6MieValue(featureValueID) && !useMaRIE) ||
                (IsBass6Value(featureValueID) && useMaRIE);
        }

        /// <summary>
        /// Builds the bass feature value id for the given side. The id is Focus when that side
        /// equals the BassCalculator's FocusedEar and Monitor otherwise. With ear to ear on, it
        /// takes the suffix of the highest supported bass generation. That FocusedEar is
        /// recalculated in InitializeRecommendedValues.
        /// </summary>
        private string GetFocusOrMonitor(EarSide side)
        {
            var focusedEarside = ((Session)Session).BassCalculator.FocusedEar;

            var focusOrMonitor = focusedEarside == side ? "FocusEar" : "MonitorEar";

            if (Session.IsEarToEarEnabled)
            {
                // Candidates are tried in fixed order: 6Mie, 6, 5Mie, 5, 45, 4, 3. Mie variants
                // also need a MaRIE receiver. Only the FocusEar id is tested for support. Example:
                // right is focused, FocusEar6 and FocusEar6Mie are unsupported and FocusEar5 is
                // supported, so the left side gets MonitorEar5.
                if (HasBassSupported("FocusEar6Mie") && HasMaRIEReceiver())
                {
                    focusOrMonitor = focusedEarside == side ? "FocusEar6Mie" : "MonitorEar6Mie";
                }
                else if (HasBassSupported("FocusEar6"))
                {
                    focusOrMonitor = focusedEarside == side ? "FocusEar6" : "MonitorEar6";
                }
                else if (HasBassSupported("FocusEar5Mie") && HasMaRIEReceiver())
                {
                    focusOrMonitor = focusedEarside == side ? "FocusEar5Mie" : "MonitorEar5Mie";
                }
                else if (HasBassSupported("FocusEar5"))
                {
                    focusOrMonitor = focusedEarside == side ? "FocusEar5" : "MonitorEar5";
                }
                else if (HasBassSupported("FocusEar45"))
                {
                    focusOrMonitor = focusedEarside == side ? "FocusEar45" : "MonitorEar45";
                }
                else if (HasBassSupported("FocusEar4"))
                {
                    focusOrMonitor = focusedEarside == side ? "FocusEar4" : "MonitorEar4";
                }
                else if (HasBassSupported("FocusEar3"))
                {
                    focusOrMonitor = focusedEarside == side ? "FocusEar3" : "MonitorEar3";
                }
            }

            // With ear to ear off, or with no candidate supported, the plain FocusEar or
            // MonitorEar id is returned.
            return focusOrMonitor;
        }

        /// <summary>
        /// Copies linkable TSG feature values from each right program to the left program with the
        /// same index. The copy runs when forceSync is set or when ShouldSyncTSGFeatures allows it.
        /// The direction is always right to left.
        /// </summary>
        public async Task SynchronizeBinauralTSGFeatures(IActiveProduct right, IActiveProduct left, bool forceSync)
        {
            // A missing side means there is no pair to synchronize.
            if (right == null || left == null)
            {
                return;
            }

            // Both products must be wireless and both must support ear to ear. Otherwise the
            // method does nothing.
            if (right.ProductStore.IsWireless && left.ProductStore.IsWireless && right.ProductStore.IsE2ESupported && left.ProductStore.IsE2ESupported)
            {
                // The try covers the whole loop, so one exception is logged and ends
                // synchronization for all remaining programs.
                try
                {
                    if (right.HasTsg && left.HasTsg)
                    {
                        foreach (Program currentSideProgram in right.AllPrograms)
                        {
                            if (currentSideProgram != null)
                            {
                                // Programs are paired by ProgramIndex. Find returns the first
                                // match, and the as-cast yields null for a non-Program match,
                                // which skips this index.
                                Program otherSideProgram = left.AllPrograms.Find(psDest => psDest.ProgramIndex == currentSideProgram.ProgramIndex) as Program;

                                if (otherSideProgram != null)
                                {
                                    if (forceSync || ShouldSyncTSGFeatures(currentSideProgram, otherSideProgram))
                                    {
                                        // Forcing first switches on EnvironmentalSynchronized on
                                        // both sides where it exists and is false. The copy loop
                                        // below then runs with that state.
                                        if (forceSync)
                                        {
                                            var currentSideEnvEnabled = currentSideProgram.Features.FirstOrDefault(f => f != null && f.FeatureID == "E2E.TSG.EnvironmentalSynchronized");
                                            // The cast requires FeatureValue to hold a bool. Any
                                            // other value throws and is caught by the outer
                                            // handler.
                                            if (currentSideEnvEnabled is not null && !(bool)currentSideEnvEnabled.FeatureValue!)
                                            {
                                                currentSideEnvEnabled.FeatureValue = true;
                                            }
                                            var otherSideEnvEnabled = otherSideProgram.Features.FirstOrDefault(f => f != null && f.FeatureID == "E2E.TSG.EnvironmentalSynchronized");
                                            if (otherSideEnvEnabled is not null && !(bool)otherSideEnvEnabled.FeatureValue!)
                                            {
                                                otherSideEnvEnabled.FeatureValue = true;
                                            }
                                        }

                                        foreach (Feature feature in currentSideProgram.Features)
                                        {
                                            // Only ids listed in _LinkableTSGFeatures are copied.
                                            // A feature missing on the left is skipped.
                                            if (_LinkableTSGFeatures.Contains(feature.FeatureID))
                                            {
                                                var otherSideFeature = otherSideProgram.Features.FirstOrDefault(f => f != null && f.FeatureID == feature.FeatureID);
                                                if (otherSideFeature != null)
                                                {
                                                    // Each value is awaited in turn, so left-side writes
                                                    // happen in the order of the right program's
                                                    // Features.
                                                    await SetFeatureOnProgram(otherSideProgram.Side, otherSideProgram.ProgramIndex, otherSideFeature.FeatureID, feature.FeatureValue);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    CyveZoLogger.Instance.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Decides whether a program pair is eligible for TSG linking. Both programs must contain
        /// E2E.TSG.EnvironmentalSynchronized, and both must have TSG.Enabled present and true.
        /// </summary>
        internal bool ShouldSyncTSGFeatures(Program currentSideProgram, Program otherSideProgram)
        {
            bool shouldSync = false;
            if (currentSideProgram != null && otherSideProgram != null)
            {
                var currentSideEnvEnabled = currentSideProgram.Features.FirstOrDefault(f => f != null && f.FeatureID == "E2E.TSG.EnvironmentalSynchronized");
                var otherSideEnvEnabled = otherSideProgram.Features.FirstOrDefault(f => f != null && f.FeatureID == "E2E.TSG.EnvironmentalSynchronized");
                // Only the presence of the environmental feature is tested here, not its value.
                if (currentSideEnvEnabled != null && otherSideEnvEnabled != null)
                {
                    // Only if environmental exists on both sides, as some behavior is only on e2e, if not skip
                    var currentSideTsgEnabled = currentSideProgram.Features.FirstOrDefault(f => f != null && f.FeatureID == "TSG.Enabled");
                    var otherSideTsgEnabled = otherSideProgram.Features.FirstOrDefault(f => f != null && f.FeatureID == "TSG.Enabled");
                    // A non-bool TSG.Enabled value makes the cast throw. Inside
                    // SynchronizeBinauralTSGFeatures that exception is caught and logged.
                    if (currentSideTsgEnabled != null && otherSideTsgEnabled != null &&
                        (bool)currentSideTsgEnabled.FeatureValue! && (bool)otherSideTsgEnabled.FeatureValue!)
                    {
                        // Only if tsg is on
                        shouldSync = true;
                    }
                }
            }
            // False is returned for null programs or any failed condition.
            return shouldSync;
        }

        /// <summary>
        /// Runs when a product is added next to one already in session. Visible TSG features are
        /// copied from each in-session program to the new product's program with the same index.
        /// The two synchronized switches are set from the session ear-to-ear flag instead.
        /// </summary>
        private async Task SyncAndCopyTSGFeatures(ActiveProduct productInSession, ActiveProduct productAddedNew)
        {
            if (productInSession == null || productAddedNew == null)
            {
                return;
            }

            // Unlike SynchronizeBinauralTSGFeatures, ear-to-ear support is not checked here; only
            // wireless on both sides is required.
            if (productInSession.ProductStore.IsWireless && productAddedNew.ProductStore.IsWireless)
            {
                // One exception anywhere in the loop is logged and stops copying for all remaining
                // programs.
                try
                {
                    if (productInSession.HasTsg && productAddedNew.HasTsg)
                    {
                        foreach (Program currentSideProgram in productInSession.AllPrograms)
                        {
                            if (currentSideProgram != null)
                            {
                                Program otherSideProgram = productAddedNew.AllPrograms.Find(psDest => psDest.ProgramIndex == currentSideProgram.ProgramIndex) as Program;

                                // The in-session program must have TSG.Enabled. The new program's
                                // copy is looked up separately below.
                                if (otherSideProgram != null && currentSideProgram.HasFeature("TSG.Enabled"))
                                {
                                    var currentSideTsgEnabled = currentSideProgram.Features.FirstOrDefault(f => f != null && f.FeatureID == "TSG.Enabled");
                                    var otherSideTsgEnabled = otherSideProgram.Features.FirstOrDefault(f => f != null && f.FeatureID == "TSG.Enabled");

                                    // Some conditions to avoid exceptions, convert bool is same as checking if it is true, but for power of the future
                                    if (Convert.ToBoolean(currentSideTsgEnabled?.FeatureValue ?? false))
                                    {
                                        // Both sides must have TSG enabled. A missing feature or a
                                        // null value reads as false through the null-coalescing
                                        // default.
                                        if (Convert.ToBoolean(otherSideTsgEnabled?.FeatureValue ?? false))
                                        {
                                            // The match is a case-sensitive substring test on
                                            // "TSG" over visible features. It includes TSG.Enabled
                                            // itself and the E2E.TSG switches.
                                            foreach (Feature feature in currentSideProgram.Features.Where(fe => fe.FeatureID != null && fe.FeatureID.Contains("TSG") && fe.IsVisible))
                                            {
                                                var otherSideFeature = otherSideProgram.Features.FirstOrDefault(f => f != null && f.FeatureID == feature.FeatureID);
                                                if (feature != null && otherSideFeature != null)
                                                {
                                                    // There are TSG Features that must be sync through the Environmental feature, TSGwhiteNoise and TSGNaturalSound.
                                                    // We don't want to sync their values, cause they are different between sides. Eg: Environmental on left never turn on right.
                                                    // When environmental turn on, Natural Sound and Ambient Noise also turn on on both sides.
                                                    if (feature.FeatureID == "E2E.TSG.EnvironmentalSynchronized" || feature.FeatureID == "E2E.TSG.NaturalSoundSynchronized")
                                                    {
                                                        // Set each side per the ear to ear state.
                                                        await SetFeatureOnProgram(currentSideProgram.Side, currentSideProgram.ProgramIndex, feature.FeatureID, Session.IsEarToEarEnabled);
                                                        // Both sides get the same ear-to-ear flag. For
                                                        // example, with ear to ear off, both switches become
                                                        // false whatever their prior values.
                                                        await SetFeatureOnProgram(otherSideProgram.Side, otherSideProgram.ProgramIndex, otherSideFeature.FeatureID, Session.IsEarToEarEnabled);
                                                    }
                                                    else
                                                    {
                                                        // Every other matching TSG feature takes the
                                                        // in-session value on the new product's program.
                                                        await SetFeatureOnProgram(otherSideProgram.Side, otherSideProgram.ProgramIndex, otherSideFeature.FeatureID, feature.FeatureValue);
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    CyveZoLogger.Instance.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Updates volume features of eachside
        /// </summary>
        /// <param name="productInSession">Product which in session already has volume features</param>
        /// <param name="productAddedNew">Product which just have been added</param>
        private async Task UpdateVolumeFeatures(ActiveProduct productInSession, ActiveProduct productAddedNew)
        {
            // Copies linkable instrument feature values from the in-session product to the newly
            // added one. It then applies the volume shift when it is available.
            if (productInSession == null || productAddedNew == null)
            {
                return;
            }

            // When SkipForCrosTransfer returns true, nothing is synchronized.
            if (SkipForCrosTransfer(productInSession, productAddedNew))
            {
                return;
            }

            // Runs only with ear to ear enabled and both products wireless.
            if (Session.IsEarToEarEnabled && productInSession.ProductStore.IsWireless && productAddedNew.ProductStore.IsWireless)
            {
                // Volume features must be synced when two sides were previously connected
                foreach (var featureId in _LinkableInstrumentFeatures)
                {
                    if (productInSession.HasFeature(featureId) && productAddedNew.HasFeature(featureId))
                    {
                        Feature destinationFeature = productAddedNew.Features.FirstOrDefault(f => f.FeatureID == featureId);
                        Feature sourceFeature = productInSession.Features.FirstOrDefault(f => f.FeatureID == featureId);
                        // A null source value is skipped, so the new product keeps its own value
                        // for that feature.
                        if (sourceFeature != null && sourceFeature.FeatureValue != null)
                        {
                            // The write targets the new product's ear side with the in-session
                            // value.
                            FeaturesHandler.SetInstrumentFeature(productAddedNew.EarSide, destinationFeature.FeatureID, sourceFeature.FeatureValue, true);
                        }
                    }
                }

                // Volume shift level feature must be synced
                if (IsFeatureAvailable("E2E.IsMSVCEnabled") && Session.IsEarToEarEnabled)
                {
                    // Runs after the instrument features are copied and only when the MSVC feature
                    // is available.
                    await SetVolume(true);
                }
            }
        }

        /// <summary>
        /// For a non-auto binaural fitting, assigns fixed button functions. The left side gets
        /// SasMode on long press and VolumeDown on short press. The right side gets ProgramShift
        /// and VolumeUp. Both the feature objects and the device's main program properties are
        /// updated.
        /// </summary>
        private void UpdateButtonEventFeatures()
        {
            if (Session.IsBinaural && Session.FittingType != FittingTypes.Auto)
            {
                // Neither product is null-checked before its Features are read.
                ActiveProduct rightActiveProduct = Session.GetActiveProduct(EarSide.Right) as ActiveProduct;

                ActiveProduct leftActiveProduct = Session.GetActiveProduct(EarSide.Left) as ActiveProduct;

                List<Feature> rightInstrumentFeatures = rightActiveProduct.Features.Where(f => f.UICategory == UICategories.Instruments).ToList();
                List<Feature> leftInstrumentFeatures = leftActiveProduct.Features.Where(f => f.UICategory == UICategories.Instruments).ToList();

                // Despite the names, the right-named variables hold the left product's features
                // and the left-named ones hold the right product's.
                Feature rightButtonShortEvent = leftInstrumentFeatures.FirstOrDefault(f => f.FeatureID == "Os.ButtonShortEvent");
                Feature leftButtonShortEvent = rightInstrumentFeatures.FirstOrDefault(f => f.FeatureID == "Os.ButtonShortEvent");

                Feature rightButtonLongEvent = leftInstrumentFeatures.FirstOrDefault(f => f.FeatureID == "Os.ButtonLongEvent");
                Feature leftButtonLongEvent = rightInstrumentFeatures.FirstOrDefault(f => f.FeatureID == "Os.ButtonLongEvent");

                // Only check one of the features, so we are sure we are not modify devices with another sound profile generations
                if (rightButtonLongEvent != null && rightButtonShortEvent != null &&
                    leftButtonLongEvent != null && leftButtonShortEvent != null &&
                    rightButtonLongEvent.HasAvailableFeatureValueId("SasMode") && rightButtonShortEvent.HasAvailableFeatureValueId("VolumeUp") &&
                    leftButtonLongEvent.HasAvailableFeatureValueId("ProgramShift") && leftButtonShortEvent.HasAvailableFeatureValueId("VolumeDown"))
                {
                    // Apply values
                    rightButtonLongEvent.FeatureValue = rightButtonLongEvent.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "SasMode");
                    // Left product: long event is SasMode and short event is VolumeDown.
                    // FirstOrDefault gives null if that value id is absent from FeatureValues.
                    rightButtonShortEvent.FeatureValue = rightButtonShortEvent.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "VolumeDown");

                    // Right product: long event is ProgramShift and short event is VolumeUp.
                    leftButtonLongEvent.FeatureValue = leftButtonLongEvent.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "ProgramShift");
                    leftButtonShortEvent.FeatureValue = leftButtonShortEvent.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "VolumeUp");

                    // We need to set the value manually, because the properties will still have the original device values
                    IDevicePrograms rightDevicePrograms = DeviceManager.Get<IDevicePrograms>();

                    // Despite its name, rightDevicePrograms1 is the left ear's main program.
                    // leftDevicePrograms1 below is the right ear's main program.
                    IProgramWrapper rightDevicePrograms1 = rightDevicePrograms.GetMainProgram(EarSide.Left);

                    IProgramWrapper leftDevicePrograms1 = rightDevicePrograms.GetMainProgram(EarSide.Right);

                    // Both main programs must exist. Each property is then written only if it
                    // exists on that program, matching the per-side feature values set above.
                    if (rightDevicePrograms1 != null && leftDevicePrograms1 != null)
                    {
                        if (rightDevicePrograms1.PropertyExist("Os.ButtonShortEvent"))
                        {
                            rightDevicePrograms1.GetProperty("Os.ButtonShortEvent").Set("VolumeDown");
                        }
                        if (leftDevicePrograms1.PropertyExist("Os.ButtonShortEvent"))
                        {
                            leftDevicePrograms1.GetProperty("Os.ButtonShortEvent").Set("VolumeUp");
                        }
                        if (rightDevicePrograms1.PropertyExist("Os.ButtonLongEvent"))
                        {
                            rightDevicePrograms1.GetProperty("Os.ButtonLongEvent").Set("SasMode");
                        }
                        if (leftDevicePrograms1.PropertyExist("Os.ButtonLongEvent"))
                        {
                            leftDevicePrograms1.GetProperty("Os.ButtonLongEvent").Set("ProgramShift");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets values where bass and treble are compliant with the own side bass and treble initialization rule
        /// </summary>
        /// <param name="rightActiveProduct">The Right Side</param>
        /// <param name="leftActiveProduct">The Left Side</param>
        /// <param name="resetDnr">Whether the recommended directionality values are reset</param>
        private async Task InitializeRecommendedValues(ActiveProduct rightActiveProduct, ActiveProduct leftActiveProduct, bool resetDnr = true)
        {
            // Both sides are required. A missing one makes this a no-op.
            if (rightActiveProduct == null || leftActiveProduct == null)
            {
                return;
            }

            Session session = Session as Session;
            // Recalculated first so that values read afterwards from the BassCalculator reflect
            // the current pair. FocusedEar, used by GetFocusOrMonitor, is one such value.
            session.BassCalculator?.CalculateBandSplitAndFocusEar();

            // Per configuration, call the following to initialize the side that is sending
            //for the right
            foreach (Program programRight in rightActiveProduct.AllPrograms)
            {
                if (programRight != null)
                {
                    // Index 0 is skipped. Only programs with an index above 0 are initialized.
                    if (programRight.ProgramIndex > 0)
                    {
                        // The left program is fetched by ear side and index rather than from
                        // leftActiveProduct.AllPrograms.
                        Program programLeft = GetRegularOrAutoPhonePerSide(leftActiveProduct.EarSide, programRight.ProgramIndex);
                        if (programLeft != null)
                        {
                            // Initialize recommended DNR values first, so BAss can update per new recommended DNR value
                            await InitializeRecommendedDirectionalityValues(programRight, programLeft, resetDnr);
                            // Runs after the directionality initialization, so it works on the
                            // values just recommended.
                            await SetRecommendedIfHiddenForDirectionality(programRight, programLeft);
                        }
                    }
                }
            }

            // No reading case
            if (!SessionPropertiesHandler.IsReadingDevice)
            {
                // Now sync bandsplitts
                await InitializeDefaultBandsplitOnSides(rightActiveProduct, leftActiveProduct);
            }
        }

        /// <summary>
        /// Initialize Default Bandsplit on both sides.
        /// </summary>
        /// <param name="rightActiveProduct">The Right Side</param>
        /// <param name="leftActiveProduct">The Left Side</param>
        /// <returns>Awaitable System.Threading.Tasks.Task</returns>
        private async Task InitializeDefaultBandsplitOnSides(ActiveProduct rightActiveProduct, ActiveProduct leftActiveProduct)
        {
            // Both sides are required. A missing one makes this a no-op.
            if (rightActiveProduct == null || leftActiveProduct == null)
            {
                return;
            }
            // Per configuration, call the following to initialize the side that is sending
            //for the right
            foreach (Program programRight in rightActiveProduct.AllPrograms)
            {
                // Uses the same filter as InitializeRecommendedValues: non-null programs with an
                // index above 0.
                if (programRight != null && programRight.ProgramIndex > 0)
                {
                    // The left program is always looked up on EarSide.Left rather than on
                    // leftActiveProduct.EarSide, unlike in InitializeRecommendedValues.
                    Program programLeft = GetRegularOrAutoPhonePerSide(EarSide.Left, programRight.ProgramIndex);
                    if (programLeft != null)
                    {
                        // Each right program is paired with the left program of the same index and
                        // awaited before the next pair.
                        await InitializeDefaultBandsplitValues(programRight, programLeft);
                    }
                }
            }
        }
        #endregion
    }
}
