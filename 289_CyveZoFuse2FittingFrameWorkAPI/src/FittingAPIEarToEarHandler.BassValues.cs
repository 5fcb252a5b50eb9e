/*
 * Aligns the Directionality and bandsplit features of matching left and right programs when two
 * products are paired or fitted together. Directionality values are sorted by their IDs into
 * basic, advanced, beam former and spatial hearing lite groups. IsVisibleBasedOnFocusValue then
 * decides, per ear, which of them are offered, using the focused ear from the session's
 * BassCalculator. Visibility is adjusted before SetToRecommendedValues runs, because
 * ValidateSetRecommended swaps a hidden recommendation for a visible default. Writes go through
 * SetFeatureOnProgram, current side first. Bandsplit defaults come from BassCalculator and are
 * mirrored into BandsplitBassLevel, with the methods reading and writing the shared Session and
 * its active products.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.DeviceAccessLayer;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Analytics;
using CyveZo.Ratatosk.Core;
using CyveZo.Ratatosk.Fitting;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.DomainSupport;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal partial class FittingAPIEarToEarHandler : FittingAPIBase, IFittingAPIEarToEarHandler
    {
        /// <summary>
        /// Resets both sides to their recommended Directionality values in any of three cases: the
        /// left current value is hidden, the right current value is hidden, or a bass value is set
        /// on either program while the left value differs from the passive value mapped from the
        /// right one. Because &amp;&amp; binds tighter than ||, a hidden value alone is enough to
        /// trigger the reset.
        /// </summary>
        private async Task SetRecommendedIfHiddenForDirectionality(Fuse2.Domain.Program rightProgram, Fuse2.Domain.Program leftProgram)
        {
            // Both sides are needed for the comparison, so a missing side ends the check.
            if (rightProgram == null || leftProgram == null)
            {
                return;
            }

            if (rightProgram.HasFeature("Directionality") && leftProgram.HasFeature("Directionality"))
            {
                var leftSideFeature = GetDirectionalityFeature(leftProgram);
                var rightSideFeature = GetDirectionalityFeature(rightProgram);
                // The current value is looked up again in the FeatureValues list by ID, so
                // IsVisible is read from the list entry. If the current value is null or its ID is
                // not in the list, this yields null and the reset is skipped.
                var leftsFeatureValue = leftSideFeature?.FeatureValue != null ? leftSideFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == (leftSideFeature.FeatureValue as FeatureValue).FeatureValueId) : null;
                var rightFeatureValue = rightSideFeature?.FeatureValue != null ? rightSideFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == (rightSideFeature.FeatureValue as FeatureValue).FeatureValueId) : null;

                if (leftsFeatureValue != null && rightFeatureValue != null)
                {
                    if (!leftsFeatureValue.IsVisible || !rightFeatureValue.IsVisible ||
                        (rightProgram.HasBassValueSet() || leftProgram.HasBassValueSet()) && leftsFeatureValue.FeatureValueId != GetMappedPassiveFeatureValueID(rightFeatureValue.FeatureValueId))
                    {
                        // Left is passed as the other side, so the right program is written first.
                        await SetToRecommendedValues(leftSideFeature, rightSideFeature, leftProgram, rightProgram);
                    }
                }
            }
        }

        /// <summary>
        /// Right is initialised before left; each call is independent and ignores a null program.
        /// </summary>
        private async Task InitializeDefaultBandsplitValues(Fuse2.Domain.Program rightProgram, Fuse2.Domain.Program leftProgram)
        {
            await InitializeDefaultBandsplitValue(rightProgram, EarSide.Right);
            await InitializeDefaultBandsplitValue(leftProgram, EarSide.Left);
        }

        /// <summary>
        /// Takes the bandsplit default level from BassCalculator, using the with-directionality
        /// level when the program has Directionality. If that ID is among the listed values, it
        /// becomes the program's recommended and default BandsplitLevel. Afterwards
        /// BandsplitBassLevel is set to whatever BandsplitLevel currently holds, so both stay on
        /// the same ID even when the default was not changed.
        /// </summary>
        private async Task InitializeDefaultBandsplitValue(Fuse2.Domain.Program program, EarSide side)
        {
            // A null program, or a side for which IsMonaural is false, returns without changes.
            if (program == null || !side.IsMonaural())
            {
                return;
            }

            // Both levels are requested; HasFeature below picks the one that applies.
            var bassIDDefaultWithDirectionality = ((Session)Session).BassCalculator.GetBandSplitDefaultLevel(program, true);
            var bassIDWithoutDirectionality = ((Session)Session).BassCalculator.GetBandSplitDefaultLevel(program, false);
            var bassIdDefault = program.HasFeature("Directionality") ? bassIDDefaultWithDirectionality : bassIDWithoutDirectionality;

            var featureBandsplitLevel = program.Features.FirstOrDefault(f => f.FeatureID == "BandsplitLevel");
            // The default is applied only if the calculated ID exists in the feature's value list;
            // otherwise BandsplitLevel is left untouched.
            if (program.HasFeature("BandsplitLevel") && featureBandsplitLevel.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == bassIdDefault) != null)
            {
                // Nothing is rewritten when the default already carries the calculated ID, so
                // repeated calls with an unchanged default do no write.
                if (featureBandsplitLevel.DefaultFeatureValue is not FeatureValue ||
                    (featureBandsplitLevel.DefaultFeatureValue as FeatureValue).FeatureValueId != bassIdDefault)
                {
                    featureBandsplitLevel.RecommendedFeatureValue = featureBandsplitLevel.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == bassIdDefault) as FeatureValue;
                    featureBandsplitLevel.DefaultFeatureValue = featureBandsplitLevel.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == bassIdDefault) as FeatureValue;
                    // The value reaches the program only outside host loading and device reading,
                    // and only when TransferSettings is absent or reports no temporary active
                    // product side. In every other case just the recommended and default fields
                    // change.
                    if (!HostHandler.IsHostLoading && !SessionPropertiesHandler.IsReadingDevice)
                    {
                        if (TransferSettings == null || TransferSettings.GetTempActiveProductSide() == EarSide.None)
                        {
                            await SetFeatureOnProgram(program.Side, program.ProgramIndex, featureBandsplitLevel.FeatureID,
                                featureBandsplitLevel.DefaultFeatureValue, null);
                        }
                    }
                }
            }

            // Runs even when the block above changed or wrote nothing. It copies the current
            // BandsplitLevel ID into BandsplitBassLevel, but only when that feature lists a value
            // with the same ID.
            if (program.HasFeature("BandsplitBassLevel") && featureBandsplitLevel.FeatureValue is FeatureValue)
            {
                var featureBsBassLevel = program.Features.FirstOrDefault(f => f.FeatureID == "BandsplitBassLevel");
                if (featureBsBassLevel.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == (
                            featureBandsplitLevel.FeatureValue as FeatureValue).FeatureValueId) != null)
                {
                    var featureValueToSet = featureBsBassLevel.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == (featureBandsplitLevel.FeatureValue as FeatureValue).FeatureValueId) as IFeatureValue;
                    await SetFeatureOnProgram(program.Side, program.ProgramIndex, featureBsBassLevel.FeatureID, featureValueToSet, null);
                }
            }
        }

        /// <summary>
        /// True when Directionality with the given value IDs is available on both programs, as
        /// decided by IsFeatureWithValueAvailableOnBothPrograms.
        /// </summary>
        private bool HasBassSupported(string bassValueIDs)
        {
            return IsFeatureWithValueAvailableOnBothPrograms("Directionality", bassValueIDs);
        }

        private bool HasMaRIEReceiver()
        {
            return SessionPropertiesHandler.UseMaRIEFeaturesAndRestrictions();
        }

        /// <summary>
        /// Keeps program index 5 paired across two wireless products. If only one side has a
        /// program at index 5, that side's program is removed through ProgramsHandler. Nothing
        /// happens while the device is being read, or when either product is missing, has no
        /// program list, or is not wireless.
        /// </summary>
        private void ValidateAutoPhoneEnvironment()
        {
            if (SessionPropertiesHandler.IsReadingDevice)
            {
                return;
            }
            var leftActiveProduct = Session.LeftActiveProduct as Fuse2.Domain.ActiveProduct;
            var rightActiveProduct = Session.RightActiveProduct as Fuse2.Domain.ActiveProduct;
            if (leftActiveProduct == null || rightActiveProduct == null || leftActiveProduct.AllPrograms == null || rightActiveProduct.AllPrograms == null)
            {
                return;
            }
            if (!(rightActiveProduct.IsWireless && leftActiveProduct.IsWireless))
            {
                return;
            }
            // Index 5 is looked up on each side independently; if neither side has it, there is
            // nothing to pair.
            var programRight = rightActiveProduct.AllPrograms.FirstOrDefault(p => p.ProgramIndex == 5);
            var programLeft = leftActiveProduct.AllPrograms.FirstOrDefault(p => p.ProgramIndex == 5);
            if (programRight == null && programLeft == null)
            {
                return;
            }
            if (programLeft == null)
            {
                ProgramsHandler.RemoveProgram(EarSide.Right, programRight.ProgramIndex);
                return;
            }
            if (programRight == null)
            {
                ProgramsHandler.RemoveProgram(EarSide.Left, programLeft.ProgramIndex);
                return;
            }
            // Environment names are resolved only for programs with a positive EnvironmentId; an
            // ID of zero or less leaves the name empty.
            var rightEnvName = string.Empty;
            var leftEnvName = string.Empty;
            if (programRight.EnvironmentId > 0)
            {
                rightEnvName = rightActiveProduct.SupportedEnvironments.FirstOrDefault((ev) => ev.EnvironmentID == programRight.EnvironmentId).EnvironmentName.ToString();
            }
            if (programLeft.EnvironmentId > 0)
            {
                leftEnvName = leftActiveProduct.SupportedEnvironments.FirstOrDefault((ev) => ev.EnvironmentID == programLeft.EnvironmentId).EnvironmentName.ToString();
            }
            if (string.IsNullOrEmpty(rightEnvName) && string.IsNullOrEmpty(leftEnvName))
            {
                return;
            }
        }

        /// <summary>
        /// On a first binaural fit, walks every program of the product already in session. Each is
        /// paired with the new product's program of the same index, regular or auto phone as
        /// GetRegularOrAutoPhoneProgram chooses. Directionality visibility is aligned on both
        /// sides, then recommended values, sync names and side-dependent directionality are applied
        /// before the device is synchronised.
        /// </summary>
        private async Task UpdateBinauralBassFeaturesOnInitialFit(IActiveProduct productInSession, IActiveProduct productAddedNew)
        {
            // Only binaural sessions with both products present are handled.
            if (productInSession == null || productAddedNew == null || !((Session)Session).IsBinaural)
            {
                return;
            }
            try
            {
                // Device synchronisation happens at the end of each iteration, so the device is
                // synced once per program rather than once overall.
                foreach (Fuse2.Domain.Program program in (productInSession as Fuse2.Domain.ActiveProduct).AllPrograms)
                {
                    if (program != null)
                    {
                        var otherSideProgram = GetRegularOrAutoPhoneProgram(productAddedNew as Fuse2.Domain.ActiveProduct,
                            program.ProgramIndex);
                        if (otherSideProgram != null && program.HasFeature("Directionality") &&
                            otherSideProgram.HasFeature("Directionality"))
                        {
                            var otherSideFeature = GetDirectionalityFeature(otherSideProgram);
                            var currentSideFeature = GetDirectionalityFeature(program);

                            if (otherSideFeature != null && currentSideFeature != null &&
                                otherSideFeature.FeatureValues != null && currentSideFeature.FeatureValues != null)
                            {
                                // Visibility is set before SetToRecommendedValues so that
                                // ValidateSetRecommended sees the new flags when deciding whether
                                // to fall back to the default.
                                foreach (var fv in currentSideFeature.FeatureValues)
                                {
                                    // The basic FocusEar and MonitorEar values are made visible on
                                    // both sides whenever both sides list them.
                                    if (fv.FeatureValueId == "MonitorEar" || fv.FeatureValueId == "FocusEar")
                                    {
                                        var otherSideFeaturVal = otherSideFeature.FeatureValues.FirstOrDefault(ofv =>
                                            ofv.FeatureValueId == fv.FeatureValueId);
                                        if (otherSideFeaturVal != null)
                                        {
                                            fv.IsVisible = true;
                                            otherSideFeaturVal.IsVisible = true;
                                        }
                                    }
                                    else if (IsAdvancedBassValue(fv.FeatureValueId) && Session.IsEarToEarEnabled)
                                    {
                                        // Advanced values are only touched with ear-to-ear enabled
                                        // and when the other side has the same ID. Each side then
                                        // gets its own visibility from IsVisibleBasedOnFocusValue,
                                        // so a focus value shows on the focused ear and its
                                        // monitor value on the other ear.
                                        var otherSideFeaturVal = otherSideFeature.FeatureValues.FirstOrDefault(fvv =>
                                            fvv.FeatureValueId == fv.FeatureValueId);
                                        if (otherSideFeaturVal != null && IsAdvancedBassValue(otherSideFeaturVal.FeatureValueId))
                                        {
                                            fv.IsVisible = IsVisibleBasedOnFocusValue(productInSession.EarSide, fv.FeatureValueId);
                                            otherSideFeaturVal.IsVisible = IsVisibleBasedOnFocusValue(productAddedNew.EarSide, otherSideFeaturVal.FeatureValueId);
                                        }
                                    }
                                }
                            }

                            // The new product's feature is passed as the other side, so the
                            // in-session program is written first.
                            await SetToRecommendedValues(otherSideFeature, currentSideFeature, otherSideProgram, program);
                            SetSyncSoftswitchingNameOnPrograms(program, otherSideProgram, Session.IsEarToEarEnabled);
                        }

                        // Runs for every non-null program, including when there is no counterpart
                        // or no Directionality, so otherSideProgram may be null here.
                        await SetDirectionalityDependedOnSides(program, otherSideProgram, false);
                        await SessionPropertiesHandler.SynchronizeWithDevice();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed; programs after the failing one are not
                // processed.
                CyveZoLogger.Instance.LogException(ex);
            }
        }

        /// <summary>
        /// Re-derives the bandsplit default for one program using its own side; a null program is
        /// ignored.
        /// </summary>
        private async Task SetBandsplitDefaultBasedOnDirectionality(Fuse2.Domain.Program program)
        {
            if (program == null)
            {
                return;
            }
            await InitializeDefaultBandsplitValue(program, program.Side);
        }

        /// <summary>
        /// Writes each side's recommended value, but only when both features have one;
        /// ValidateSetRecommended may first swap a hidden recommendation for a visible default. The
        /// last argument passed to SetFeatureOnProgram is true when that side had no current value
        /// of type FeatureValue.
        /// </summary>
        private async Task SetToRecommendedValues(Feature otherSideFeature, Feature currentSideFeature, Fuse2.Domain.Program otherSideProgram, Fuse2.Domain.Program currentSideProgram)
        {
            if (otherSideFeature != null && currentSideFeature != null)
            {
                ValidateSetRecommended(otherSideFeature, currentSideFeature);

                if (otherSideFeature.RecommendedFeatureValue != null && currentSideFeature.RecommendedFeatureValue != null)
                {
                    var otherSideFeatureValue = otherSideFeature.FeatureValue as FeatureValue;
                    var currentSideFeatureValue = currentSideFeature.FeatureValue as FeatureValue;
                    if (otherSideFeatureValue != null)
                    {
                        otherSideFeatureValue.IsVisible = true;
                    }

                    if (currentSideFeatureValue != null)
                    {
                        currentSideFeatureValue.IsVisible = true;
                    }

                    // set current feature first than other side
                    await SetFeatureOnProgram(currentSideProgram.Side, currentSideProgram.ProgramIndex, currentSideFeature.FeatureID, currentSideFeature.RecommendedFeatureValue, currentSideFeatureValue == null);
                    await SetFeatureOnProgram(otherSideProgram.Side, otherSideProgram.ProgramIndex, otherSideFeature.FeatureID, otherSideFeature.RecommendedFeatureValue, otherSideFeatureValue == null);
                }
            }
        }

        /// <summary>
        /// Handles each side independently. When the recommended value's entry in FeatureValues is
        /// hidden or missing, the recommendation is replaced by the default, but only if the
        /// default's entry is visible; otherwise the hidden recommendation stays. Example:
        /// recommended FocusEar4 is hidden and default FocusEar is visible, so the recommendation
        /// becomes FocusEar.
        /// </summary>
        private void ValidateSetRecommended(Feature otherSideFeature, Feature currentSideFeature)
        {
            if (currentSideFeature.RecommendedFeatureValue != null)
            {
                var recAsFeatureValue = currentSideFeature.FeatureValues.FirstOrDefault((fv) => fv.FeatureValueId == (currentSideFeature.RecommendedFeatureValue as FeatureValue).FeatureValueId);
                if (!(recAsFeatureValue?.IsVisible ?? false))
                {
                    var defAsFeatureValue = currentSideFeature.FeatureValues.FirstOrDefault((fv) => fv.FeatureValueId == (currentSideFeature.DefaultFeatureValue as FeatureValue).FeatureValueId);
                    if (defAsFeatureValue?.IsVisible ?? false)
                    {
                        currentSideFeature.RecommendedFeatureValue = currentSideFeature.DefaultFeatureValue;
                    }
                }
            }

            if (otherSideFeature.RecommendedFeatureValue != null)
            {
                var recAsFeatureValue = otherSideFeature.FeatureValues.FirstOrDefault((fv) => fv.FeatureValueId == (otherSideFeature.RecommendedFeatureValue as FeatureValue).FeatureValueId);
                if (!(recAsFeatureValue?.IsVisible ?? false))
                {
                    var defAsFeatureValue = otherSideFeature.FeatureValues.FirstOrDefault((fv) => fv.FeatureValueId == (otherSideFeature.DefaultFeatureValue as FeatureValue).FeatureValueId);
                    if (defAsFeatureValue?.IsVisible ?? false)
                    {
                        otherSideFeature.RecommendedFeatureValue = otherSideFeature.DefaultFeatureValue;
                    }
                }
            }
        }

        /// <summary>
        /// Aligns binaural features of programs with the same ProgramIndex on both products. When
        /// both products support OS.WirelessProgramSync, that instrument feature is set on both
        /// sides. Unless preserveE2EState is set, the session's ear-to-ear flag is then read back
        /// from IsFeatureSynced.
        /// </summary>
        private async Task UpdateProgramsFeatures(Fuse2.Domain.ActiveProduct productInSession, Fuse2.Domain.ActiveProduct productAddedNew, bool preserveE2EState)
        {
            if (productInSession == null || productAddedNew == null)
            {
                return;
            }

            // Example: with preserveE2EState false this stays true. With it true, the session's
            // current ear-to-ear state is reused instead.
            var isEarToEarOn = true;
            if (preserveE2EState)
            {
                isEarToEarOn = Session.IsEarToEarEnabled;
            }

            if (productInSession.HasFeature("OS.WirelessProgramSync") && productAddedNew.HasFeature("OS.WirelessProgramSync"))
            {
                FeaturesHandler.SetInstrumentFeature(EarSide.Right, "OS.WirelessProgramSync", isEarToEarOn, true);
                FeaturesHandler.SetInstrumentFeature(EarSide.Left, "OS.WirelessProgramSync", isEarToEarOn, true);
                if (!preserveE2EState)
                {
                    Session.IsEarToEarEnabled = IsFeatureSynced("OS.WirelessProgramSync");
                }
            }

            foreach (var somePrograms in productInSession.AllPrograms)
            {
                var program = (Fuse2.Domain.Program)somePrograms;
                if (program != null)
                {
                    // Programs are paired only by ProgramIndex; a program with no same-index
                    // counterpart on the new product is skipped.
                    var otherSideProgram = productAddedNew.AllPrograms.FirstOrDefault(p => p.ProgramIndex == program.ProgramIndex) as Fuse2.Domain.Program;
                    if (otherSideProgram != null)
                    {
                        // Boolean binaural features: with ear-to-ear on, only
                        // E2E.EVFT.Synchronized is written (true on both sides) and the others are
                        // left as they are. With ear-to-ear off, every shared one is written false
                        // on both sides. A feature the other side lacks is set false on the
                        // in-session side only.
                        foreach (var feature in program.Features.Where((f) => f.NeedsBinaural && (FeatureDataType)f.DataType == FeatureDataType.Boolean))
                        {
                            if (otherSideProgram.HasFeature(feature.FeatureID))
                            {
                                var otherSideFeature = otherSideProgram.Features.FirstOrDefault((f) => f.FeatureID == feature.FeatureID);
                                if (!isEarToEarOn || otherSideFeature.FeatureID == "E2E.EVFT.Synchronized")
                                {
                                    await SetFeatureOnProgram(productInSession.EarSide, program.ProgramIndex, feature.FeatureID, isEarToEarOn, null);
                                    await SetFeatureOnProgram(productAddedNew.EarSide, otherSideProgram.ProgramIndex, otherSideFeature.FeatureID, isEarToEarOn, null);
                                }
                            }
                            else
                            {
                                await SetFeatureOnProgram(productInSession.EarSide, program.ProgramIndex, feature.FeatureID, false, null);
                            }
                        }

                        // Non-boolean binaural features are aligned only when both programs have
                        // EnvironmentId 1 and both products support OS.WirelessProgramSync.
                        // SetRecommendedOrDefaultValue then chooses the value for each shared
                        // feature.
                        if (program.EnvironmentId == 1 && productInSession.HasFeature("OS.WirelessProgramSync")
                            && otherSideProgram.EnvironmentId == 1 && productAddedNew.HasFeature("OS.WirelessProgramSync"))
                        {
                            foreach (var feature in program.Features.Where((f) => f.NeedsBinaural && (FeatureDataType)f.DataType != FeatureDataType.Boolean && f.FeatureValues != null))
                            {
                                if (otherSideProgram.HasFeature(feature.FeatureID))
                                {
                                    var otherSideFeature = otherSideProgram.Features.FirstOrDefault((f) => f.FeatureID == feature.FeatureID);
                                    await SetRecommendedOrDefaultValue(program, otherSideProgram, feature, otherSideFeature);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Covers every Focus/Monitor variant except the basic FocusEar and MonitorEar, plus the
        /// beam former values and both spatial hearing lite IDs.
        /// </summary>
        internal bool IsAdvancedBassValue(string featureValueID)
        {
            return IsBass3Value(featureValueID) || IsBass4Value(featureValueID) || IsBass45Value(featureValueID) ||
                   IsBass5Value(featureValueID) || IsBass5MieValue(featureValueID) || IsBass6Value(featureValueID) || IsBass6MieValue(featureValueID) ||
                   IsBeamFormerValue(featureValueID) || featureValueID == "SpatialHearingLite" || featureValueID == "SpatialHearingLiteMie";
        }

        /// <summary>
        /// The basic pair, which IsAdvancedBassValue does not include.
        /// </summary>
        private bool IsBass2Value(String featureValueID)
        {
            return featureValueID == "FocusEar" || featureValueID == "MonitorEar";
        }

        private bool IsBass3Value(string featureValueID)
        {
            return featureValueID == "FocusEar3" || featureValueID == "MonitorEar3";
        }

        private bool IsBass4Value(string featureValueID)
        {
            return featureValueID == "FocusEar4" || featureValueID == "MonitorEar4";
        }

        private bool IsBass45Value(string featureValueID)
        {
            return featureValueID == "FocusEar45" || featureValueID == "MonitorEar45";
        }

        private bool IsBass5Value(string featureValueID)
        {
            return featureValueID == "FocusEar5" || featureValueID == "MonitorEar5";
        }

        private bool IsBass5MieValue(string featureValueID)
        {
            return featureValueID == "FocusEar5Mie" || featureValueID == "MonitorEar5Mie";
        }

        private bool IsBass6Value(string featureValueID)
        {
            return featureValueID == "FocusEar6" || featureValueID == "MonitorEar6";
        }

        private bool IsBass6MieValue(string featureValueID)
        {
            return featureValueID == "FocusEar6Mie" || featureValueID == "MonitorEar6Mie";
        }

        internal bool IsSpatialHearingLiteMieValue(string featureValueID)
        {
            return featureValueID == "SpatialHearingLiteMie";
        }

        private bool IsSpatialHearingLiteValue(string featureValueID)
        {
            return featureValueID == "SpatialHearingLite";
        }

        /// <summary>
        /// Decides whether a Directionality value is offered on one ear, with checks in a fixed
        /// order. Unsupported spatial hearing lite is hidden; other spatial hearing lite and beam
        /// former values are always shown. Superseded 4.5 and 5 values and unsupported 5 values are
        /// hidden, and the basic pair is always shown. Focus variants show only on the focused ear;
        /// all other values show only on the opposite ear.
        /// </summary>
        public bool IsVisibleBasedOnFocusValue(EarSide side, string featureValueID)
        {
            if (IsNotSupportedSpatialHearingLiteValue(featureValueID))
            {
                return false;
            }

            if (featureValueID == "SpatialHearingLite" || featureValueID == "SpatialHearingLiteMie" ||
                IsBeamFormerValue(featureValueID))
            {
                return true;
            }

            if (IsNotVisibleBassValue(featureValueID))
            {
                return false;
            }

            if (IsNotSupportedBass5Value(featureValueID))
            {
                return false;
            }

            var focusSide = ((Session)Session).BassCalculator.FocusedEar;
            // Example: with the focused ear Left, FocusEar4 is shown on Left and hidden on Right,
            // while MonitorEar4 is hidden on Left and shown on Right.
            var isShown = (featureValueID == "FocusEar" || featureValueID == "MonitorEar") ||
                (side == focusSide && IsFocusValue(featureValueID)) ||
                (side != focusSide && !IsFocusValue(featureValueID));
            return isShown;
        }

        private bool IsNotVisibleBassValue(string featureValueID)
        {
            return IsNotVisibleBass45Value(featureValueID) || IsNotVisibleBass5Value(featureValueID);
        }

        /// <summary>
        /// The 5 values, Mie ones included, are hidden once IsBass6Supported is true.
        /// </summary>
        private bool IsNotVisibleBass5Value(string featureValueID)
        {
            return (featureValueID == "FocusEar5" || featureValueID == "MonitorEar5" || featureValueID == "FocusEar5Mie" || featureValueID == "MonitorEar5Mie") && IsBass6Supported();
        }

        /// <summary>
        /// The 4.5 values are hidden once IsBass5Supported is true.
        /// </summary>
        private bool IsNotVisibleBass45Value(string featureValueID)
        {
            return (featureValueID == "FocusEar45" || featureValueID == "MonitorEar45") && IsBass5Supported();
        }

        /// <summary>
        /// Lists only the numbered and Mie focus IDs. The basic FocusEar is absent because
        /// IsVisibleBasedOnFocusValue has already accepted it before this check.
        /// </summary>
        private bool IsFocusValue(string featureValueID)
        {
            return featureValueID == "FocusEar3" || featureValueID == "FocusEar4" || featureValueID == "FocusEar45" || featureValueID == "FocusEar5" ||
                   featureValueID == "FocusEar5Mie" || featureValueID == "FocusEar6" || featureValueID == "FocusEar6Mie";
        }
    }
}
