/*
 * Keeps the right and left hearing-aid programs consistent for Directionality, binaural features
 * and the TSG settings, and answers whether features are synchronized across ears. Programs are
 * paired by ProgramIndex, with each right (or "side") program matched through
 * GetRegularOrAutoPhoneProgram. For each pair, the code either shows or hides individual feature
 * values or writes a new value through SetFeatureOnProgram. The read path
 * (RefreshDirectionalityValuesVisibilityOnRead) and the general path
 * (RefreshDirectionalityValuesVisibility) both read Session.IsEarToEarEnabled and the two active
 * products. Their writes go to shared Feature and FeatureValue objects, so later steps see the
 * visibility and value changes made by earlier ones.
 */
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal partial class FittingAPIEarToEarHandler : FittingAPIBase, IFittingAPIEarToEarHandler
    {
        /// <summary>
        /// Reports whether the TSG settings of two paired programs agree. The NaturalSound state
        /// chooses which group of features is compared. When NaturalSound is Off on both sides, or
        /// absent on both, the modulation, steering and volume features are compared. When it is on
        /// for both sides, NaturalSound itself and its three gains are compared. Any other mix,
        /// such as Off on one side only, or a value on one side only, returns false.
        /// </summary>
        internal bool AreTSGValuesInSync(Program programRight, Program programLeft)
        {
            // One of the programs does not exist, keep the TSG unchanged
            if(programRight == null || programLeft == null)
                return true;

            // If the 'TSG.NaturalSound' are (Off, Off)
            if (BothSidesHaveTSGNaturalSoundWithValue(programRight, programLeft, false))
            {
                // This branch is taken when both sides agree on TSG.NaturalSound being Off, or
                // both lack it. Each listed TSG feature must then match across sides, and a
                // feature missing on either side is skipped.
                if (!AreSideFeatureValuesTheSame(programRight, programLeft, "TSG.ModulationLevel"))
                    return false;

                if (!AreSideFeatureValuesTheSame(programRight, programLeft, "TSG.ModulationSpeed"))
                    return false;

                if (!AreSideFeatureValuesTheSame(programRight, programLeft, "TSG.Steering"))
                    return false;

                if (!AreSideFeatureValuesTheSame(programRight, programLeft, "TSG.MaxVolDecrease"))
                    return false;

                if (!AreSideFeatureValuesTheSame(programRight, programLeft, "TSG.MaxVolIncrease"))
                    return false;

                return true;
            }
            else if (BothSidesHaveTSGNaturalSoundWithValue(programRight, programLeft, true))
            {
                // This branch is reached only when neither side is Off, because every both-Off or
                // both-missing case was already taken by the first call.
                if (!AreSideFeatureValuesTheSame(programRight, programLeft, "TSG.NaturalSound"))
                    return false;

                if (!AreSideFeatureValuesTheSame(programRight, programLeft, "TSG.NSLowGain"))
                    return false;

                if (!AreSideFeatureValuesTheSame(programRight, programLeft, "TSG.NSMiddleGain"))
                    return false;

                if (!AreSideFeatureValuesTheSame(programRight, programLeft, "TSG.NSHighGain"))
                    return false;

                return true;
            }

            // Reached when exactly one side has a NaturalSound value, or exactly one side is Off.
            return false;
        }

        /// <summary>
        /// Returns null when the program is null, when the feature is missing, or when its stored
        /// value is null. Callers treat null as "nothing to compare".
        /// </summary>
        private object GetProgramFeatureValue(Program prg, string featureId)
        {
            object toReturn = null;
            if (prg != null && prg.HasFeature(featureId))
            {
                // The first feature with a matching ID wins if the program holds duplicates.
                Feature feature = prg.Features.FirstOrDefault(f => f.FeatureID == featureId);
                if (feature != null)
                {
                    toReturn = feature.FeatureValue;
                }
            }
            return toReturn;
        }

        /// <summary>
        /// Compares one feature's value across the two programs by its runtime type. For example,
        /// right int 3 and left int 3 give true; right FeatureValue "Fast" and left "fast" also
        /// give true, because the ID comparison ignores case. A right value of any type not handled
        /// here falls through to false.
        /// </summary>
        private bool AreSideFeatureValuesTheSame(Program programRight, Program programLeft, string featureId)
        {
            object valueRight = GetProgramFeatureValue(programRight, featureId);
            object valueLeft = GetProgramFeatureValue(programLeft, featureId);

            // If one side does not contain a value for the feature, skip it
            if (valueRight == null || valueLeft == null)
                return true;

            // This is an exact type check, so a subclass of FeatureValue skips this branch and,
            // unless it is a string, int or short, ends in false.
            if (valueRight.GetType() == typeof(FeatureValue))
            {
                FeatureValue featureValueRight = valueRight as FeatureValue;
                FeatureValue featureValueLeft = valueLeft as FeatureValue;

                // A right FeatureValue paired with a left value of another type counts as the
                // same.
                if (featureValueRight == null || featureValueLeft == null)
                    return true;

                // Differing IDs do not return here; they fall through to the final false.
                if (featureValueRight.FeatureValueId.Equals(featureValueLeft.FeatureValueId, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            else if (valueRight is string)
                return ((string)valueRight).Equals(valueLeft.ToString());
            else if (valueRight is int)
                return ((int)valueRight).Equals(Convert.ToInt32(valueLeft));
            else if (valueRight is short)
                return ((short)valueRight).Equals((short)valueLeft);

            // Reached when FeatureValue IDs differ or the right value's type is not handled above.
            return false;
        }

        /// <summary>
        /// Returns true when both sides lack the feature, when both values are Off, or when neither
        /// is Off and valueOn is set. Returns false when only one side has a value or only one side
        /// is Off. A missing program is passed as index -1.
        /// </summary>
        private bool BothSidesHaveTSGNaturalSoundWithValue(Program programRight, Program programLeft, bool valueOn)
        {
            // The NaturalSound state is read through FeaturesHandler by ear side and program
            // index, not from the Program objects passed in.
            IFeature tsgNatSoundRight = FeaturesHandler.GetProgramFeatureById(EarSide.Right, "TSG.NaturalSound", programRight?.ProgramIndex ?? -1);
            IFeature tsgNatSoundLeft = FeaturesHandler.GetProgramFeatureById(EarSide.Left, "TSG.NaturalSound", programLeft?.ProgramIndex ?? -1);

            FeatureValue tsgNatSoundValueRight = tsgNatSoundRight?.FeatureValue as FeatureValue;
            FeatureValue tsgNatSoundValueLeft = tsgNatSoundLeft?.FeatureValue as FeatureValue;
            if (tsgNatSoundValueRight == null && tsgNatSoundValueLeft == null)
                return true;

            if (tsgNatSoundValueRight == null || tsgNatSoundValueLeft == null)
                return false;

            // TSG Natural Sound is not set to Off on right or on left side, thus retain it as it is
            if (valueOn && !tsgNatSoundValueRight.FeatureValueId.Equals("Off", StringComparison.OrdinalIgnoreCase) && !tsgNatSoundValueLeft.FeatureValueId.Equals("Off", StringComparison.OrdinalIgnoreCase))
                return true;

            // This check is case-sensitive, unlike the one below it. The check that follows
            // returns true for both-Off whatever valueOn is, so it also covers a mixed-case "off".
            if (!valueOn && tsgNatSoundValueRight.FeatureValueId.Equals("Off") && tsgNatSoundValueLeft.FeatureValueId.Equals("Off"))
                return true;

            if (tsgNatSoundValueRight.FeatureValueId.Equals("Off", StringComparison.OrdinalIgnoreCase) && tsgNatSoundValueLeft.FeatureValueId.Equals("Off", StringComparison.OrdinalIgnoreCase))
                return true;

            return false;
        }

        /// <summary>
        /// Read-time pass over each right program and its left partner. It decides Directionality
        /// visibility from the current values on both sides. Where the two sides can't be kept as
        /// they are, it writes a new value instead. SetDirectionalityDependedOnSides then runs for
        /// every pair that has a left program.
        /// </summary>
        internal async Task RefreshDirectionalityValuesVisibilityOnRead()
        {
            ActiveProduct apRight = Session.RightActiveProduct as ActiveProduct;
            ActiveProduct apLeft = Session.LeftActiveProduct as ActiveProduct;

            if (apLeft == null || apRight == null)
                return;

            bool isEarToEarOn = Session.IsEarToEarEnabled;

            foreach (Program programRight in apRight.AllPrograms)
            {
                if (programRight != null)
                {
                    // A right program without a left partner at the same index is skipped
                    // entirely, including the dependent-directionality step.
                    Program programLeft = GetRegularOrAutoPhoneProgram(apLeft, programRight.ProgramIndex);

                    if (programLeft != null)
                    {
                        // set the visibility of the Directionality values to True if an asymmetric value was set in Fuse HW
                        Feature directionalityFeature = programRight.Features.FirstOrDefault(f => f.FeatureID == "Directionality");
                        Feature directionalityFeatureLeft = programLeft.Features.FirstOrDefault(f => f.FeatureID == "Directionality");
                        FeatureValue directionalityValueRight = directionalityFeature?.FeatureValue as FeatureValue;
                        FeatureValue directionalityValueLeft = directionalityFeatureLeft?.FeatureValue as FeatureValue;

                        if (directionalityValueRight != null && directionalityValueLeft != null)
                        {
                            // Both sides hold an advanced-bass value that is neither a beamformer
                            // value nor SpatialHearingLite. Both current values are forced
                            // visible, and the mapped passive alternative of each is hidden.
                            if (IsAdvancedBassValue(directionalityValueRight.FeatureValueId) &&
                                IsAdvancedBassValue(directionalityValueLeft.FeatureValueId)
                                && !IsBeamFormerValue(directionalityValueRight.FeatureValueId) &&
                                !IsBeamFormerValue(directionalityValueLeft.FeatureValueId)
                                && directionalityValueRight.FeatureValueId != "SpatialHearingLite"
                                && directionalityValueLeft.FeatureValueId != "SpatialHearingLite"
                                )
                            {
                                // set the visibility of the Directionality values to True if an asymmetric value was set in Fuse HW
                                directionalityValueRight.IsVisible = true;
                                directionalityValueLeft.IsVisible = true;

                                if (directionalityValueRight.FeatureValueId != "SpatialHearingLite"
                                 && directionalityValueLeft.FeatureValueId != "SpatialHearingLite")
                                {
                                    // set Passive Focus

                                    string passiveRightFeatureValueID = GetMappedPassiveFeatureValueID(directionalityValueRight.FeatureValueId);
                                    // GetMappedPassiveFeatureValueID turns a current value ID into
                                    // the ID of its passive counterpart within the same feature's
                                    // value list.
                                    string passiveLeftFeatureValueID = GetMappedPassiveFeatureValueID(directionalityValueLeft.FeatureValueId);

                                    var softswitchRight = directionalityFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == passiveRightFeatureValueID);
                                    var softswitchLeft = directionalityFeatureLeft.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == passiveLeftFeatureValueID);

                                    // The passive values are hidden only when both sides have one;
                                    // if either is missing, neither is hidden.
                                    if (softswitchRight != null && softswitchLeft != null)
                                    {
                                        softswitchRight.IsVisible = false;
                                        softswitchLeft.IsVisible = false;
                                    }
                                }

                            }
                            // non asymmetric bass value with advanced bass value + e2e off -> align to the non advanced bass value
                            else if (!isEarToEarOn && (IsAdvancedBassValue(directionalityValueRight.FeatureValueId) || IsAdvancedBassValue(directionalityValueLeft.FeatureValueId)))
                            {
                                // Exactly one side may be advanced bass here, or both may be but
                                // with one a beamformer or SpatialHearingLite value.
                                // SetDirectionalityValuesOffOnRead writes only when one side is
                                // non-advanced.
                                await SetDirectionalityValuesOffOnRead(programLeft.ProgramIndex, directionalityFeature, directionalityFeatureLeft);
                            }
                            else
                            {
                                // Reached when E2E is on, or when neither side is advanced bass.
                                // The right feature is passed first, because the callee sets
                                // visibility using Right for its first argument.
                                SetBinauralValuesVisibilityOnRead(directionalityFeature, directionalityFeatureLeft, isEarToEarOn);
                            }

                        }
                        // if the Directionality value has Advanced Bass on one side, reset the current program on the other side
                        else if (directionalityValueRight == null && directionalityValueLeft != null)
                        {
                            // Only the left program has a current Directionality value. All of its
                            // binaural-only values are hidden, since they can't pair with the
                            // right side.
                            if (directionalityFeatureLeft != null)
                            {
                                directionalityFeatureLeft.FeatureValues?.Where(fv => fv.NeedsBinaural)
                                    ?.ToList()?.ForEach(fv => { fv.IsVisible = false; });
                            }

                            // The left program is reset to its default only when its current value
                            // does not need binaural. A binaural current value is left as set,
                            // though it is now hidden in the list.
                            if (directionalityFeatureLeft?.FeatureValue as FeatureValue is FeatureValue { NeedsBinaural: false })
                            {
                                await this.SetFeatureOnProgram(EarSide.Left, programLeft.ProgramIndex, directionalityFeatureLeft.FeatureID, directionalityFeatureLeft.DefaultFeatureValue, false);
                            }
                        }
                        else if (directionalityValueRight != null && directionalityValueLeft == null)
                        {
                            // This mirrors the left-only case above, applied to the right program.
                            if (directionalityFeature != null)
                            {
                                directionalityFeature.FeatureValues?.Where(fv => fv.NeedsBinaural)
                                    ?.ToList()?.ForEach(fv => { fv.IsVisible = false; });
                            }

                            if (directionalityFeature?.FeatureValue as FeatureValue is FeatureValue { NeedsBinaural: false })
                            {
                                await this.SetFeatureOnProgram(EarSide.Right, programRight.ProgramIndex, directionalityFeature.FeatureID, directionalityFeature.DefaultFeatureValue, false);
                            }
                        }

                        await this.SetDirectionalityDependedOnSides(programRight, programLeft);
                    }
                }
            }
        }

        /// <summary>
        /// The SpeechInNoise defaults are applied first, so the per-side step below runs on those
        /// defaults. Passing skipSpeechInNoise as true skips the defaults even when both programs
        /// are SpeechInNoise.
        /// </summary>
        private async Task SetDirectionalityDependedOnSides(Program programRight, Program programLeft, bool skipSpeechInNoise = false)
        {
            if (this.IsSpeechInNoiseEnvironment(programRight, programLeft) && !skipSpeechInNoise)
            {
                await SpeechInNoiseHandler.SetDefaultDirectionalityForSpeechInNoise(programRight, programLeft, false);
            }

            // Right is processed before left.
            await SetDirectionalityDependedOnSide(programRight);
            await SetDirectionalityDependedOnSide(programLeft);
        }

        /// <summary>
        /// Both programs must be SpeechInNoise. A null program yields a null int?, which never
        /// equals the enum value, so the result is false.
        /// </summary>
        private bool IsSpeechInNoiseEnvironment(IProgram programRight, IProgram programLeft)
        {
            return (int?)programRight?.EnvironmentId == (int)Environments.SpeechInNoise && (int?)programLeft?.EnvironmentId == (int)Environments.SpeechInNoise;
        }

        /// <summary>
        /// Sets visibility for each binaural advanced-bass value in sideFeature, together with its
        /// same-ID twin in otherSideFeature. With E2E off, both twins are hidden. With E2E on,
        /// IsVisibleBasedOnFocusValue decides, using Right for sideFeature and Left for
        /// otherSideFeature. A value with no twin is hidden on its own side.
        /// </summary>
        private void SetBinauralValuesVisibilityOnRead(Feature sideFeature, Feature otherSideFeature, bool e2eOn)
        {
            if (sideFeature == null || otherSideFeature == null)
                return;

            // The fv != null filter already excludes nulls, so the inner null test never fails.
            foreach (FeatureValue sideFeatureValue in sideFeature.FeatureValues.Where(fv => fv != null && fv.NeedsBinaural))
            {
                if (sideFeatureValue != null && IsAdvancedBassValue(sideFeatureValue.FeatureValueId))
                {
                    FeatureValue otherSideFeatureValue = otherSideFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == sideFeatureValue.FeatureValueId);
                    if (otherSideFeatureValue != null)
                    {
                        if (!e2eOn)
                        {
                            sideFeatureValue.IsVisible = false;
                            otherSideFeatureValue.IsVisible = false;
                        }
                        else
                        {
                            sideFeatureValue.IsVisible = IsVisibleBasedOnFocusValue(EarSide.Right, sideFeatureValue.FeatureValueId);
                            otherSideFeatureValue.IsVisible = IsVisibleBasedOnFocusValue(EarSide.Left, otherSideFeatureValue.FeatureValueId);
                        }
                    }
                    else
                    {
                        sideFeatureValue.IsVisible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Aligns the advanced-bass side to the other side's non-advanced value. The right side is
        /// checked first. If right is non-advanced, left is set to right's value, even if left is
        /// also non-advanced. Otherwise, if left is non-advanced, right is set to left's value. If
        /// both are advanced, nothing is written.
        /// </summary>
        private async Task SetDirectionalityValuesOffOnRead(int programIndex, Feature featureRight, Feature featureLeft)
        {
            FeatureValue directionalityValueRight = featureRight?.FeatureValue as FeatureValue;
            FeatureValue directionalityValueLeft = featureLeft?.FeatureValue as FeatureValue;
            if (directionalityValueRight == null || directionalityValueLeft == null)
                return;

            if (!IsAdvancedBassValue(directionalityValueRight.FeatureValueId))
            {
                // Both sides share one programIndex, since the caller pairs programs by equal
                // index.
                await SetToNonAdvanceBassValue(EarSide.Left, programIndex, featureLeft, directionalityValueRight);
            }
            else
            {
                if (!IsAdvancedBassValue(directionalityValueLeft.FeatureValueId))
                {
                    await SetToNonAdvanceBassValue(EarSide.Right, programIndex, featureRight, directionalityValueLeft);
                }
            }
        }

        /// <summary>
        /// Writes Directionality on the given side. If the feature offers the target ID, that ID is
        /// used; FocusEar and MonitorEar are swapped for their passive mapping. Otherwise the
        /// feature's default is written. For example, target FocusEar when present writes
        /// GetMappedPassiveFeatureValueID("FocusEar").
        /// </summary>
        private async Task SetToNonAdvanceBassValue(EarSide side, int programIndex, Feature featureToSet, FeatureValue toFeatureValue)
        {
            if (featureToSet == null || featureToSet.FeatureValues == null)
                return;

            // Availability is checked on the raw ID, so FocusEar or MonitorEar must exist in the
            // list before their passive mapping is used.
            if (featureToSet.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == toFeatureValue.FeatureValueId) != null)
            {
                if (toFeatureValue.FeatureValueId == "FocusEar" || toFeatureValue.FeatureValueId == "MonitorEar")
                {
                    await this.SetFeatureOnProgram(side, programIndex, "Directionality", GetMappedPassiveFeatureValueID(toFeatureValue.FeatureValueId));
                }
                else
                {
                    await this.SetFeatureOnProgram(side, programIndex, "Directionality", toFeatureValue);
                }
            }
            else
            {
                await this.SetFeatureOnProgram(side, programIndex, "Directionality", featureToSet.DefaultFeatureValue);
            }
        }

        /// <summary>
        /// Differs from the read-time version in two ways. It also covers beamformer values, and it
        /// changes nothing when a right value has no left twin. Both features must be non-null,
        /// since they are dereferenced without a check.
        /// </summary>
        private void SetBinauralValuesVisibility(Feature rightSideFeature, Feature leftSideFeature, bool e2eOn)
        {
            foreach (FeatureValue rightFeatureValue in rightSideFeature.FeatureValues.Where(fv => fv != null && fv.NeedsBinaural))
            {
                if (rightFeatureValue != null)
                {
                    if (IsAdvancedBassValue(rightFeatureValue.FeatureValueId) || IsBeamFormerValue(rightFeatureValue.FeatureValueId))
                    {
                        FeatureValue leftFeatureValue = leftSideFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == rightFeatureValue.FeatureValueId);
                        if (leftFeatureValue != null)
                        {
                            // The twin has the same ID, so this repeats the classification already
                            // made on the right value.
                            if (IsAdvancedBassValue(leftFeatureValue.FeatureValueId) || IsBeamFormerValue(leftFeatureValue.FeatureValueId))
                            {
                                if (!e2eOn)
                                {
                                    rightFeatureValue.IsVisible = false;
                                    leftFeatureValue.IsVisible = false;
                                }
                                else
                                {
                                    rightFeatureValue.IsVisible = IsVisibleBasedOnFocusValue(EarSide.Right, rightFeatureValue.FeatureValueId);
                                    leftFeatureValue.IsVisible = IsVisibleBasedOnFocusValue(EarSide.Left, leftFeatureValue.FeatureValueId);
                                }
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Each direction is run so that both sides act as "side" once.
        /// </summary>
        internal async Task RefreshDirectionalityValuesVisibility()
        {
            ActiveProduct apRight = Session.RightActiveProduct as ActiveProduct;
            ActiveProduct apLeft = Session.LeftActiveProduct as ActiveProduct;

            if (apLeft == null || apRight == null)
                return;

            // Right is processed first, so changes it writes to shared left objects are visible
            // when left takes its turn.
            await RefreshDirectionalityValuesVisibility(apRight, apLeft);
            await RefreshDirectionalityValuesVisibility(apLeft, apRight);

            // Only update Directionality duplicated features after sides are done with their current value changes, so the current values of focus ear will be known
            await UpdateDirectionalityFeaturesVisibility(apLeft, GetCurrentProgramIndex(EarSide.Left));
            await UpdateDirectionalityFeaturesVisibility(apRight, GetCurrentProgramIndex(EarSide.Right));
        }

        /// <summary>
        /// Processes one direction of every program pair in which neither program is SpeechInNoise.
        /// Boolean binaural features are aligned first. Then the remaining binaural features and
        /// Directionality have their value visibility processed for both sides. The public overload
        /// calls this twice with the sides swapped, so each pair is visited twice.
        /// </summary>
        internal async Task RefreshDirectionalityValuesVisibility(ActiveProduct apSide, ActiveProduct apOtherSide)
        {
            bool isEarToEarOn = Session.IsEarToEarEnabled;

            foreach (Program programSide in apSide.AllPrograms)
            {
                if (programSide != null && programSide.EnvironmentId != (int)Environments.SpeechInNoise)
                {
                    Program programOtherSide = GetRegularOrAutoPhoneProgram(apOtherSide, programSide.ProgramIndex);
                    if (programOtherSide != null && programOtherSide.EnvironmentId != (int)Environments.SpeechInNoise)
                    {
                        foreach (Feature featureSide in programSide.Features.Where(f => f.NeedsBinaural && f.DataType == FeatureDataType.Boolean))
                        {
                            if (programOtherSide.HasFeature(featureSide.FeatureID))
                            {
                                Feature featureOtherSide = programOtherSide.Features.FirstOrDefault(f => f.FeatureID == featureSide.FeatureID);
                                // With E2E off, each shared boolean binaural feature is written
                                // false on both sides. With E2E on, only E2E.EVFT.Synchronized is
                                // written, set true on both. The other side is written before this
                                // side.
                                if (!isEarToEarOn || featureOtherSide.FeatureID == "E2E.EVFT.Synchronized")
                                {
                                    await this.SetFeatureOnProgram(programOtherSide.Side, programOtherSide.ProgramIndex, featureOtherSide.FeatureID, isEarToEarOn);
                                    await this.SetFeatureOnProgram(programSide.Side, programSide.ProgramIndex, featureSide.FeatureID, isEarToEarOn);
                                }
                            }
                            else
                                await this.SetFeatureOnProgram(programSide.Side, programSide.ProgramIndex, featureSide.FeatureID, featureSide.DefaultFeatureValue);
                        }

                        // Directionality is included even when it is not marked as binaural.
                        foreach (Feature featuresSide in programSide.Features.Where(f => (f.NeedsBinaural && f.DataType != FeatureDataType.Boolean) || (f.FeatureID == "Directionality")))
                        {
                            if (programOtherSide.HasFeature(featuresSide.FeatureID))
                            {
                                Feature featureOtherSide = programOtherSide.Features.FirstOrDefault(f => f.FeatureID == featuresSide.FeatureID);
                                // ProcessBinauralValuesVisibility is called in both directions,
                                // each time with the EarSide of the product whose program comes
                                // first.
                                await ProcessBinauralValuesVisibility(programSide, programOtherSide, featuresSide, featureOtherSide, apSide.EarSide);
                                await ProcessBinauralValuesVisibility(programOtherSide, programSide, featureOtherSide, featuresSide, apOtherSide.EarSide);
                            }
                            else if (featuresSide.FeatureID != "DNRNoiseReductionMode")
                                await SetBinauralVisibilityOffOnProgram(programSide, false);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// E2E.TSG.EnvironmentalSynchronized is answered from IsTsgSet. All other IDs are checked
        /// against the two active products.
        /// </summary>
        public bool IsFeatureSynced(string featureId)
        {
            if (featureId == "E2E.TSG.EnvironmentalSynchronized")
                return IsTsgSet();

            ActiveProduct apRight = Session.RightActiveProduct as ActiveProduct;
            ActiveProduct apLeft = Session.LeftActiveProduct as ActiveProduct;

            return IsFeatureSyncedOnProducts(apRight, apLeft, featureId);
        }

        /// <summary>
        /// Returns false if either product is missing. The two product-level sync IDs need the
        /// feature on in both products. Any other ID needs at least one program pair in which the
        /// feature is available and on in both programs. For example, if program 0 is on only on
        /// the right and program 1 is on for both, the result is true.
        /// </summary>
        internal bool IsFeatureSyncedOnProducts(ActiveProduct apRight, ActiveProduct apLeft, string featureId)
        {
            if (apRight == null || apLeft == null) return false;

            if (featureId == "OS.WirelessProgramSync" || featureId == "Satisfy.SyncEnabled")
                return apLeft.IsFeatureAvailableAndOn(featureId) && apRight.IsFeatureAvailableAndOn(featureId);

            int programCount = GetBinauralProgramsCount();
            // Only the first GetBinauralProgramsCount entries of the right list are checked, by
            // position. The left partner is found by ProgramIndex, not by position.
            for (int i = 0; i < programCount; i++)
            {
                Program prgRight = apRight.AllPrograms[i] as Program;
                if (prgRight != null && prgRight.IsFeatureAvailableAndOn(featureId))
                {
                    Program prgLeft = apLeft.AllPrograms.FirstOrDefault(a => a.ProgramIndex == prgRight.ProgramIndex) as Program;
                    if (prgLeft != null)
                    {
                        if (prgLeft.IsFeatureAvailableAndOn(featureId))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Asks whether both programs have Directionality set to SoftSwitching, answered by the
        /// shared helper.
        /// </summary>
        public bool IsSoftSwitchingEnvironmentSet()
        {
            return IsFeatureWithValueSetOnBothPrograms("Directionality", "SoftSwitching");
        }

        /// <summary>
        /// Both SpatialHearingLite IDs are passed, so that the helper can accept either the plain
        /// ID or the Mie variant.
        /// </summary>
        public bool IsSpatialHearingLiteSet()
        {
            return IsFeatureWithValuesSetOnBothPrograms("Directionality", "SpatialHearingLite", "SpatialHearingLiteMie");
        }
    }
}
