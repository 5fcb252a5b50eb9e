/*
 * Keeps the Directionality feature of paired right and left programs consistent across both ears.
 * It checks selected values on both sides and toggles ear-to-ear features either per instrument or
 * on every program. It marks the SoftSwitching value with a sync name and decides which binaural
 * and monaural values are visible. It then picks recommended or default directionality values.
 * UpdateBinauralBassFeatures runs ProcessBinauralValuesVisibility once per side and then
 * SetRecommendedOrDefaultValue. That order matters because the IsVisible flags are changed in
 * place on shared FeatureValue objects and read again afterwards. Session products,
 * FeaturesHandler and SessionPropertiesHandler supply the shared state.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse2.Domain.Interfaces;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal partial class FittingAPIEarToEarHandler : FittingAPIBase, IFittingAPIEarToEarHandler
    {
        #region Private Methods
        /// <summary>
        /// Checks whether both programs have the specified feature set to the specified value.
        /// </summary>
        /// <param name="featureId"></param>
        /// <param name="featureValueId"></param>
        /// <returns></returns>
        private bool IsFeatureWithValueSetOnBothPrograms(string featureId, string featureValueId)
        {
            // The `as` casts give null when a session product is not an ActiveProduct, and the
            // method then reports false.
            ActiveProduct apRight = Session.RightActiveProduct as ActiveProduct;
            ActiveProduct apLeft = Session.LeftActiveProduct as ActiveProduct;

            if (apRight == null || apLeft == null)
                return false;

            // The count is the smaller of the two program lists, so indexing the right list with i
            // below stays in range whichever side is shorter.
            int programCounts = GetBinauralProgramsCount();

            for (int i = 0; i < programCounts; i++)
            {
                // Null entries and right programs without the value are skipped rather than ending
                // the search.
                Program rightProgram = apRight.AllPrograms[i] as Program;

                if (rightProgram == null || rightProgram.HasFeatureWithValueSet(featureId, featureValueId) == false)
                    continue;

                // The left partner is matched by ProgramIndex rather than list position, so
                // programs stored in a different order on the left still pair correctly.
                Program lefttProgram = apLeft.AllPrograms.FirstOrDefault(a => a.ProgramIndex == rightProgram.ProgramIndex) as Program;

                if (lefttProgram == null || lefttProgram.HasFeatureWithValueSet(featureId, featureValueId) == false)
                    continue;

                // One program pair with the value set on both sides is enough to return true.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Turns the given feature on or off.
        /// </summary>
        /// <param name="featureId">CyveZo.Fuse3.DomainSupport.Feature Id</param>
        /// <param name="syncOn">True if the feature should be synced, otherwise false.</param>
        private async Task SetFeature(string featureId, bool syncOn)
        {
            // Features that are not available are skipped silently.
            if (IsFeatureAvailable(featureId) == false)
                return;

            // Only the right side's instrument-level value is checked. A non-null value treats the
            // feature as instrument-wide and sets it on both instruments. Null falls back to
            // setting it on every program of both sides.
            object val = FeaturesHandler.GetHiFeatureValue(EarSide.Right, featureId);
            if (val != null)
            {
                FeaturesHandler.SetInstrumentFeature(EarSide.Right, featureId, syncOn);
                FeaturesHandler.SetInstrumentFeature(EarSide.Left, featureId, syncOn);
            }
            else await SetE2EFeatureOnAllPrograms(EarSide.Both, featureId, syncOn);
        }
        /// <summary>
        /// Sets the Soft Switching names on Programs and Features
        /// </summary>
        private void SetSyncSoftswitchingName(bool setOnOff)
        {
            ActiveProduct apRight = Session.RightActiveProduct as ActiveProduct;
            ActiveProduct apLeft = Session.LeftActiveProduct as ActiveProduct;

            // Only a missing right product stops the walk; a missing left program for an index is
            // handled by SetSyncSoftswitchingNameOnPrograms, which then returns without change.
            if (apRight == null)
                return;

            foreach (Program prog in apRight.AllPrograms)
            {
                if (prog == null)
                    continue;

                // The left counterpart is looked up by the right program's ProgramIndex.
                Program programLeft = GetRegularOrAutoPhoneProgram(apLeft, prog.ProgramIndex);
                SetSyncSoftswitchingNameOnPrograms(prog, programLeft, setOnOff);
            }
        }

        public void SetSyncSoftswitchingNameOnPrograms(IProgram rightProgram, IProgram leftProgram, bool setOn)
        {
            if (rightProgram == null || leftProgram == null) return;
            string featureID = "Directionality";
            string featureValueId = "SoftSwitching"; 
            // SoftSwitching selected on either side is enough to enter this branch.
            if (rightProgram.HasFeatureWithValueSet(featureID, featureValueId) || leftProgram.HasFeatureWithValueSet(featureID, featureValueId))
            {
                Feature sourceRightFeature = rightProgram.Features.FirstOrDefault(f => f.FeatureID == featureID && f.IsSetToFeatureValueId(featureValueId));
                Feature sourceLeftFeature = leftProgram.Features.FirstOrDefault(f => f.FeatureID == featureID && f.IsSetToFeatureValueId(featureValueId));

                // setOn is applied only when both sides currently select SoftSwitching. If only
                // one does, both sides get the sync name cleared with false.
                if (sourceRightFeature != null && sourceLeftFeature != null)
                {
                    SetSyncSoftswitchingNameOnFeature(sourceRightFeature, setOn, EarSide.Right);
                    SetSyncSoftswitchingNameOnFeature(sourceLeftFeature, setOn, EarSide.Left);
                }
                else
                {
                    SetSyncSoftswitchingNameInList(leftProgram, false);
                    SetSyncSoftswitchingNameInList(rightProgram, false);
                }
            }
            else
            {
                // Neither side selects SoftSwitching, so any earlier sync name is cleared on both.
                SetSyncSoftswitchingNameInList(leftProgram, false);
                SetSyncSoftswitchingNameInList(rightProgram, false);
            }
        }

        private void SetSyncSoftswitchingNameInList(IProgram program, bool value)
        {
            if (program == null || program.Features == null) return;

            string featureID = "Directionality";
            string featureValueId = "SoftSwitching";           

            // Unlike the OnFeature path, this matches a feature that merely offers SoftSwitching,
            // so the name can be cleared even while another value is selected.
            Feature sourceFeature = program.Features.FirstOrDefault(f => f.FeatureID == featureID && f.HasAvailableFeatureValueId(featureValueId));
            if (sourceFeature != null && sourceFeature.FeatureValues != null)
            {
                FeatureValue sourceFeatureValue = sourceFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == featureValueId);
                
                // sourceFeatureValue can be null when the list lacks SoftSwitching; it is passed
                // on unchecked.
                SetSoftswitchingSyncName(sourceFeatureValue, value, program.Side);
            }
        }

        private void SetSyncSoftswitchingNameOnFeature(Feature feature, bool setOn, EarSide side)
        {
            // Repeats the Directionality/SoftSwitching checks, so calls with any other feature or
            // a non-selected value do nothing.
            if (feature == null || feature.FeatureID != "Directionality" || feature.IsSetToFeatureValueId("SoftSwitching") == false)
                return;                        

            // The value object inside FeatureValues is updated, not the selected FeatureValue
            // reference.
            FeatureValue sourceFeatureValue = feature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "SoftSwitching");           

            SetSoftswitchingSyncName(sourceFeatureValue, setOn, side);   
        }

        /// <summary>
        /// Gets count of programs belonging to both sides. If sides have different number of programs - it gets the smaller number of programs.
        /// </summary>
        /// <returns></returns>
        internal int GetBinauralProgramsCount()
        {
            int count = 0;
            // Returns 0 unless both active products exist.
            if (Session.RightActiveProduct != null && Session.LeftActiveProduct != null)
            {
                // Ties pick the left list, which has the same count anyway. Example: left 4
                // programs, right 5 gives 4.
                List<IProgram> programList = Session.LeftActiveProduct.AllPrograms.Count <= Session.RightActiveProduct.AllPrograms.Count
                    ? Session.LeftActiveProduct.AllPrograms : Session.RightActiveProduct.AllPrograms;

                count = programList.Count;
            }

            return count;
        }

        /// <summary>
        /// Same smaller-count rule as the parameterless overload, but on explicitly passed
        /// products; either null gives 0.
        /// </summary>
        private int GetBinauralProgramsCount(ActiveProduct apRight, ActiveProduct apLeft)
        {
            int count = 0;
            if (apRight == null || apLeft == null) return count;

            List<IProgram> programList = apLeft.AllPrograms.Count <= apRight.AllPrograms.Count ? apLeft.AllPrograms : apRight.AllPrograms;
            count = programList.Count;
            return count;
        }

        /// <summary>
        /// Sets E2E feature on all programs of all instruments of the specified side.
        /// </summary>
        /// <param name="side"></param>
        /// <param name="featureId"></param>
        /// <param name="e2eOn"></param>
        private async Task SetE2EFeatureOnAllPrograms(EarSide side, string featureId, bool e2eOn, bool fireEvent = false)
        {
            // EarSide.None is ignored.
            if (side == EarSide.None)
                return;

            // Both is split into two awaited calls, right first and then left, each forwarding
            // fireEvent.
            if (side == EarSide.Both)
            {
                await SetE2EFeatureOnAllPrograms(EarSide.Right, featureId, e2eOn, fireEvent);
                await SetE2EFeatureOnAllPrograms(EarSide.Left, featureId, e2eOn, fireEvent);
                return;
            }

            await FeaturesHandler.SetFeatureOnAllPrograms(side, featureId, e2eOn, fireEvent);
        }

        private async Task UpdateBinauralBassFeatures(IProgram rightProgram, IProgram leftProgram)
        {
            if (rightProgram == null || leftProgram == null) return;

            var session = Session as Session;
            // Binaural handling only runs for binaural sessions.
            if (session.IsBinaural)
            {
                // Both programs must offer Directionality, and both Directionality features must
                // be found, before anything is changed.
                if (rightProgram.HasFeature("Directionality") && leftProgram.HasFeature("Directionality"))
                {
                    bool e2eOn = IsE2EOn();
                    Feature leftSideFeature = GetDirectionalityFeature(leftProgram as Program);
                    Feature rightSideFeature = GetDirectionalityFeature(rightProgram as Program);

                    if (leftSideFeature != null && rightSideFeature != null)
                    {
                        // Visibility is processed twice with the roles swapped so each side is
                        // compared against the other. Only then is the recommended or default
                        // value chosen, because that choice reads the IsVisible flags just set.
                        await ProcessBinauralValuesVisibility(rightProgram, leftProgram, rightSideFeature, leftSideFeature, EarSide.Right);
                        await ProcessBinauralValuesVisibility(leftProgram, rightProgram, leftSideFeature, rightSideFeature, EarSide.Left);
                        await SetRecommendedOrDefaultValue(rightProgram, leftProgram, rightSideFeature, leftSideFeature);
                    }
                }
            }
        }

        private async Task SetRecommendedOrDefaultValue(IProgram rightProgram, IProgram leftProgram, Feature rightSideFeature, Feature leftSideFeature)
        {
            // Both programs and both features must be present and be Directionality features;
            // otherwise nothing is set.
            if (rightProgram == null || leftProgram == null || rightSideFeature == null || leftSideFeature == null ||
                    rightSideFeature.FeatureID != "Directionality" || leftSideFeature.FeatureID != "Directionality")
                return;

            FeatureValue leftRecommendedValue = leftSideFeature.RecommendedFeatureValue as FeatureValue;
            FeatureValue rightRecommendedValue = rightSideFeature.RecommendedFeatureValue as FeatureValue;

            // Recommended values are applied only outside SelfFit fittings and only when both
            // sides' recommended values are visible; otherwise each side falls back to its
            // default.
            if (SessionPropertiesHandler.FittingType != FittingTypes.SelfFit && leftRecommendedValue?.IsVisible == true && rightRecommendedValue?.IsVisible == true)
            {
                await SetFeatureOnProgram(rightProgram.Side, rightProgram.ProgramIndex, "Directionality", rightRecommendedValue);
                await SetFeatureOnProgram(leftProgram.Side, leftProgram.ProgramIndex, "Directionality", leftRecommendedValue);

                (rightSideFeature.FeatureValue as FeatureValue).IsVisible = true;
                (leftSideFeature.FeatureValue as FeatureValue).IsVisible = true;
            }
            else
            {
                // Each side's default is applied on its own, only if its id is non-empty and
                // present in that side's FeatureValues. One side can therefore change while the
                // other keeps its value.
                string rightDefaultFeatureValueId = (rightSideFeature.DefaultFeatureValue as FeatureValue)?.FeatureValueId;
                string leftDefaultFeatureValueId = (leftSideFeature.DefaultFeatureValue as FeatureValue)?.FeatureValueId;
                if (string.IsNullOrEmpty(rightDefaultFeatureValueId) == false &&
                    rightSideFeature.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == rightDefaultFeatureValueId) != null)
                {
                    await SetFeatureOnProgram(rightProgram.Side, rightProgram.ProgramIndex, "Directionality", rightSideFeature.DefaultFeatureValue);
                }

                if (string.IsNullOrEmpty(leftDefaultFeatureValueId) == false &&
                    leftSideFeature.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == leftDefaultFeatureValueId) != null)
                {
                    await SetFeatureOnProgram(leftProgram.Side, leftProgram.ProgramIndex, "Directionality", leftSideFeature.DefaultFeatureValue);
                }
            }
        }

        private async Task ProcessBinauralValuesVisibility(IProgram program, IProgram otherSideProgram, Feature feature, Feature otherSideFeature, EarSide side)
        {
            // Returns unless side.IsMonaural() holds; the callers in this code pass Right or Left.
            if (side.IsMonaural() == false)
                return;

            if (program == null || otherSideProgram == null || feature == null || feature.FeatureValues == null || otherSideFeature == null || otherSideFeature.FeatureValues == null)
                return;

            bool e2eOn = IsE2EOn();
            // Any side other than Left maps to Right as this side's opposite.
            EarSide otherSide = side == EarSide.Left ? EarSide.Right : EarSide.Left;
            // Only values that carry a binaural or monaural requirement are examined; null entries
            // are filtered out.
            foreach (var featureValue in feature.FeatureValues.Where(fv => fv != null && (fv.NeedsBinaural || fv.NeedsMonaural)))
            {
                // The counterpart on the other ear is matched by FeatureValueId and may be null.
                var otherSideFeatureValue = otherSideFeature.FeatureValues.FirstOrDefault(ofv => ofv.FeatureValueId == featureValue.FeatureValueId);
                if (featureValue.NeedsBinaural)
                {
                    // MonitorEar and FocusEar get their own handling and then continue, so the
                    // general binaural branch below is not applied to them.
                    if (featureValue.FeatureValueId == "MonitorEar" || featureValue.FeatureValueId == "FocusEar")
                    {
                        if (otherSideFeatureValue != null)
                        {
                            featureValue.IsVisible = true;
                            otherSideFeatureValue.IsVisible = true;

                            // When this side currently selects the value, the other side must hold
                            // the passive value mapped from the counterpart's id. The other side
                            // is switched to it if it is not already selected and exists in that
                            // side's list.
                            bool needConditionFeatureValueStateCheck = featureValue.FeatureValueId == (feature.FeatureValue as FeatureValue)?.FeatureValueId;
                            if (needConditionFeatureValueStateCheck && otherSideFeature.FeatureValue != null)
                            {
                                if ((otherSideFeature.FeatureValue as FeatureValue)?.FeatureValueId != GetMappedPassiveFeatureValueID(otherSideFeatureValue.FeatureValueId))
                                {
                                    var otherSideFeatureValueToUse = otherSideFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == GetMappedPassiveFeatureValueID(otherSideFeatureValue.FeatureValueId));
                                    // The other side is set using this program's ProgramIndex,
                                    // relying on paired programs sharing the same index.
                                    if (otherSideFeatureValueToUse != null)
                                        await SetFeatureOnProgram(otherSide, program.ProgramIndex, feature.FeatureID, otherSideFeatureValueToUse);
                                }
                            }
                        }
                        else
                        {
                            // Without a counterpart on the other ear the value is hidden. If this
                            // side had it selected, it is reset to its default.
                            featureValue.IsVisible = false;
                            if (feature.FeatureValue != null && featureValue.FeatureValueId == (feature.FeatureValue as FeatureValue).FeatureValueId)
                            {
                                await SetFeatureOnProgram(side, program.ProgramIndex, feature.FeatureID, feature.DefaultFeatureValue);
                            }
                        }
                        continue;
                    }
                }

                if (featureValue.NeedsBinaural)
                {
                    if (otherSideFeatureValue != null)
                    {
                        // With E2E on, visibility on each side follows IsVisibleBasedOnFocusValue
                        // for that side; with E2E off, both are hidden.
                        if (e2eOn)
                        {
                            featureValue.IsVisible = IsVisibleBasedOnFocusValue(side, featureValue.FeatureValueId);
                            otherSideFeatureValue.IsVisible = IsVisibleBasedOnFocusValue(otherSide, otherSideFeatureValue.FeatureValueId);
                        }
                        else
                        {
                            featureValue.IsVisible = false;
                            otherSideFeatureValue.IsVisible = false;
                        }
                        // If either side currently selects this value and it ended up hidden on
                        // both sides, a replacement is chosen. This call's program fills the
                        // right-hand parameters, which SetRecommendedOrDefaultValue treats the
                        // same as the left.
                        if ((feature.FeatureValue != null && featureValue.FeatureValueId == (feature.FeatureValue as FeatureValue).FeatureValueId) ||
                          (otherSideFeature.FeatureValue != null && otherSideFeatureValue.FeatureValueId == (otherSideFeature.FeatureValue as FeatureValue).FeatureValueId))
                        {
                            if (featureValue.IsVisible == false && otherSideFeatureValue.IsVisible == false)
                            {
                                await SetRecommendedOrDefaultValue(program, otherSideProgram, feature, otherSideFeature);
                            }
                        }
                    }
                    else
                    {
                        // No counterpart on the other ear means the binaural value is hidden, and
                        // a selection of it on this program is reset to the default.
                        featureValue.IsVisible = false;
                        if (feature.FeatureValue != null && featureValue.FeatureValueId == (feature.FeatureValue as FeatureValue).FeatureValueId)
                        {
                            await SetFeatureOnProgram(program.Side, program.ProgramIndex, feature.FeatureID, feature.DefaultFeatureValue);
                        }
                    }
                }
                else if (SessionPropertiesHandler.IsBinaural)
                {
                    // In a binaural session, a monaural-only value on either side triggers
                    // processing of both sides; a null counterpart is tolerated by the callee's
                    // null-conditional check.
                    if (featureValue.NeedsMonaural || otherSideFeatureValue?.NeedsMonaural == true)
                    {
                        await ProcessNeedsMonauralValuesVisibility(program, feature, featureValue);
                        await ProcessNeedsMonauralValuesVisibility(otherSideProgram, otherSideFeature, otherSideFeatureValue);
                    }
                }
            }
        }

        private async Task ProcessNeedsMonauralValuesVisibility(IProgram program, Feature feature, FeatureValue featureValue)
        {
            // Monaural-only values are hidden only in binaural sessions and only for a non-null
            // program.
            if (SessionPropertiesHandler.IsBinaural && program != null)
            {
                if (featureValue?.NeedsMonaural == true)
                {
                    featureValue.IsVisible = false;
                    // The default is written back only if the hidden value was the current
                    // selection and a default exists.
                    if (feature.FeatureValue != null && featureValue.FeatureValueId == (feature.FeatureValue as FeatureValue).FeatureValueId && feature.DefaultFeatureValue != null)
                    {
                        await SetFeatureOnProgram(program.Side, program.ProgramIndex, feature.FeatureID, feature.DefaultFeatureValue);
                    }
                }
            }
        }

        private async Task InitializeRecommendedDirectionalityValues(IProgram program, IProgram otherSideProgram, bool resetDnr = true)
        {
            // Sorts the pair into right and left by Side. If program is Right it becomes
            // programRight; otherwise otherSideProgram does.
            var programRight = program.Side == XPlatform.Common.EarSide.Right ? (program as Program) : (otherSideProgram as Program);
            var programLeft = otherSideProgram.Side == XPlatform.Common.EarSide.Left ? (otherSideProgram as Program) : (program as Program);
            // On the right feature keyRight marks the focus value and keyLeft the monitor value;
            // the left feature uses the same keys mirrored, as the lookups below show.
            string keyRight = GetFocusOrMonitor(EarSide.Right);
            string keyLeft = GetFocusOrMonitor(EarSide.Left);
            var directionalityRight = GetDirectionalityFeature(programRight);
            var directionalityLeft = GetDirectionalityFeature(programLeft);

            // Nothing is initialized unless both Directionality features and their value lists are
            // present.
            if (directionalityRight?.FeatureValues != null && directionalityLeft?.FeatureValues != null)
            {
                // Speech-in-noise environments are delegated to SpeechInNoiseHandler unless the
                // session is a reading device.
                if (IsSpeechInNoiseEnvironment(program, otherSideProgram) && !SessionPropertiesHandler.IsReadingDevice)
                {
                    if (!resetDnr)
                    {
                        // A caller asking not to reset still gets a reset when the two sides
                        // currently select different directionality values.
                        resetDnr = HaveMismatchedDirectionality(program, otherSideProgram);
                    }
                    await SpeechInNoiseHandler.SetDefaultDirectionalityForSpeechInNoise(program as Program, otherSideProgram as Program, resetDnr);
                }
                else
                {
                    // Runs before the lookups below, which match FeatureValueId strings against
                    // the keys on both sides.
                    SyncBass45StringIdsIfNeeded(directionalityRight, directionalityLeft);
                    var rightFocus = directionalityRight.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == keyRight);
                    var rightMonitor = directionalityRight.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == keyLeft);
                    var leftFocus = directionalityLeft.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == keyLeft);
                    var leftMonitor = directionalityLeft.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == keyRight);
                    // Focus values must exist on both sides; monitor values may be null and are
                    // then skipped by the helpers.
                    if (rightFocus != null && leftFocus != null)
                    {
                        // Visibility is set before each SetRecommendedFeatureValue call because
                        // the recommendation reads IsVisible.
                        SetFeatureValueVisibility(EarSide.Right, rightFocus, rightMonitor, leftFocus);
                        SetRecommendedFeatureValue(directionalityRight, rightFocus, rightMonitor);

                        SetFeatureValueVisibility(EarSide.Left, leftFocus, leftMonitor, rightFocus);
                        SetRecommendedFeatureValue(directionalityLeft, leftFocus, leftMonitor);
                    }
                    else if (ProgramsHandler.ProgramNeedsMaRIEDefaults(program) && ProgramsHandler.ProgramNeedsMaRIEDefaults(otherSideProgram) && SessionPropertiesHandler.UseMaRIEFeaturesAndRestrictions())
                    {
                        // MaRIE defaults are used only when focus values are missing, both
                        // programs need them and the session allows MaRIE features and
                        // restrictions.
                        SetDefaultDirectionalityForMaRIE(directionalityRight, directionalityLeft);
                    }
                }
            }
        }

        private bool HaveMismatchedDirectionality(IProgram program, IProgram otherSideProgram)
        {
            // Missing feature lists count as no mismatch, so the caller's resetDnr stays false.
            if (program?.Features == null || otherSideProgram?.Features == null)
            {
                return false;
            }
            var programADirection = program.Features.FirstOrDefault(f => f.FeatureID == "Directionality");
            var otherSideProgramDirection = otherSideProgram.Features.FirstOrDefault(f => f.FeatureID == "Directionality");

            var programAFeatureValue = programADirection?.FeatureValue as FeatureValue;
            var otherSideProgramFeatureValue = otherSideProgramDirection?.FeatureValue as FeatureValue;

            // Compares the selected ids: both missing counts as equal, while exactly one missing
            // counts as a mismatch.
            return programAFeatureValue?.FeatureValueId != otherSideProgramFeatureValue?.FeatureValueId;
        }

        private void SetRecommendedFeatureValue(Feature feature, FeatureValue featureValue, FeatureValue featureValueOther)
        {
            if (feature == null || featureValue == null)
                return;

            // Prefers the focus value when it is visible, then the other value when it is visible.
            // If neither is visible, the existing recommendation is left unchanged. The result is
            // re-fetched from feature.FeatureValues by id and can be null.
            if (featureValue.IsVisible)
                feature.RecommendedFeatureValue = feature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == featureValue.FeatureValueId);
            else if (featureValueOther != null && featureValueOther.IsVisible)
                feature.RecommendedFeatureValue = feature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == featureValueOther.FeatureValueId);
        }

        private void SetFeatureValueVisibility(EarSide side, FeatureValue featureValue, FeatureValue featureValueOther, FeatureValue featureValueOriginalOther)
        {
            if (featureValue == null || featureValueOriginalOther == null)
                return;

            // Both flags are computed for the same side. The second uses the opposite ear's focus
            // id, which at the call sites here equals featureValueOther's own id because both come
            // from the same key.
            featureValue.IsVisible = IsVisibleBasedOnFocusValue(side, featureValue.FeatureValueId);
            if (featureValueOther != null)
                featureValueOther.IsVisible = IsVisibleBasedOnFocusValue(side, featureValueOriginalOther.FeatureValueId);
        }
        #endregion Private Methods
    }
}
