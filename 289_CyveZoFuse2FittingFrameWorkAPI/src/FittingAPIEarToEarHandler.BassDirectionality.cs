/*
 * Coordinates the Directionality feature across both ears when ear-to-ear linking changes, when
 * one ear is edited, and when settings are read from the devices. Most entry points pair a right
 * and a left program by program index through GetRegularOrAutoPhoneProgram and compare the current
 * value ids on each side. Changes are written through SetFeatureOnProgram or by assigning
 * Feature.FeatureValue directly. The read and side-sync paths set the _Synchronizing flag while
 * they run, so SetOtherSideDirectionality returns early if it is called during them. Small lookup
 * helpers match feature values by exact string id and pick fallback values from a fixed priority
 * order.
 */
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Ratatosk.Core;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// Class covers Ear-To-Ear logic and helper methods
    /// </summary>
    internal partial class FittingAPIEarToEarHandler : FittingAPIBase, IFittingAPIEarToEarHandler
    {
        #region Bass

        ///<summary>
        /// Different functionality depending on mono or bi.
        /// For bi, it checks the current directionality on the left or right side (the one that was edited)
        /// If both right and left right have bass it will set the other ear to be focus/monitor, else
        /// it checks if both are SpatialHearingLite then set both to Omni.
        ///</summary>
        /// <param name="e2eOn"></param>
        private async Task ProcessBinauralBassFeaturesOnE2EChange(bool e2eOn)
        {
            // Walks every right-side program that has a left program at the same index, where both
            // programs carry Directionality. When linking is switched off, it rewrites the pair's
            // values. It then refreshes the visibility of binaural values and the soft switching
            // names. The right product acts as the driving side and the left as the passive one.
            ActiveProduct apRight = Session.RightActiveProduct as ActiveProduct;
            ActiveProduct apLeft = Session.LeftActiveProduct as ActiveProduct;

            //Only process if binaural, and both sides have active products
            //Synchronize should be used on init fit in phone init steps to handle one sided with asym fitting.
            if (apRight == null || apLeft == null || !(Session as Session).IsBinaural)
            {
                return;
            }

            // loop on all programs, and set bass values when ear2ear is turned off
            foreach (Program sharedProgram in apRight.AllPrograms)
            {
                // AllPrograms may hold null slots, which are skipped.
                if (sharedProgram != null)
                {
                    // Get the matching passive side program
                    Program passiveProgram = GetRegularOrAutoPhoneProgram(apLeft, sharedProgram.ProgramIndex);
                    // A right program with no left counterpart at the same program index is left
                    // untouched.
                    if (passiveProgram == null)
                    {
                        continue;
                    }

                    // Check if program has directionality and use BassCalculator to set current directionality if on Bass
                    if (sharedProgram.HasFeature("Directionality") && passiveProgram.HasFeature("Directionality"))
                    {
                        Feature directionalityLeft = GetDirectionalityFeature(passiveProgram);
                        Feature directionalityRight = GetDirectionalityFeature(sharedProgram);
                        if (directionalityLeft != null && directionalityRight != null)
                        {
                            // Read once per program; it decides which ear gets the focus value in
                            // the advanced bass branch below.
                            EarSide focusedEar = (Session as Session).BassCalculator.FocusedEar;
                            // Values are rewritten only when linking is turned off. With linking
                            // on, the pair keeps its values and only visibility and names are
                            // refreshed.
                            if (!e2eOn)
                            {
                                // set all to Omni when Sync turned off if they are "SpatialHearingLite"
                                FeatureValue directionalityLeftFeatureValue = directionalityLeft.FeatureValue as FeatureValue;
                                // The ids of these current values choose the branch. Spatial
                                // hearing lite on both sides goes to Omni, a beamformer on both
                                // sides goes to the defaults, and advanced bass on both sides
                                // splits into focus and monitor.
                                FeatureValue directionalityRightFeatureValue = directionalityRight.FeatureValue as FeatureValue;

                                // used to check if the device is SpatialHearingLiteMie too
                                if ((IsSpatialHearingLiteValue(directionalityRightFeatureValue?.FeatureValueId) || IsSpatialHearingLiteMieValue(directionalityRightFeatureValue?.FeatureValueId))
                                    && (IsSpatialHearingLiteValue(directionalityLeftFeatureValue?.FeatureValueId) || IsSpatialHearingLiteMieValue(directionalityLeftFeatureValue?.FeatureValueId)))
                                {
                                    // change bass directionalities to Omni if Bilateral
                                    await SetFeatureOnProgram(EarSide.Right, sharedProgram.ProgramIndex, "Directionality", directionalityRight.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "Omni"), null);
                                    // Each side is written with its own value whose id is Omni. If
                                    // a side does not offer Omni, FirstOrDefault passes null for
                                    // that side.
                                    await SetFeatureOnProgram(EarSide.Left, passiveProgram.ProgramIndex, "Directionality", directionalityLeft.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "Omni"), null);
                                }
                                else if ((IsBeamFormerValue(directionalityRightFeatureValue?.FeatureValueId)) &&
                                         (IsBeamFormerValue(directionalityLeftFeatureValue?.FeatureValueId)))
                                    {
                                        // Both sides fall back to each feature's default value.
                                        // Then, if both programs have EnvironmentId 15 and both
                                        // previous ids were Bass7BilateralBeamformer with
                                        // intelligent focus supported, the speech-in-noise handler
                                        // reruns its initial-fit processing for the right
                                        // program's index.
                                        await SetFeatureOnProgram(EarSide.Right, sharedProgram.ProgramIndex, "Directionality", directionalityRight.DefaultFeatureValue, null);
                                        await SetFeatureOnProgram(EarSide.Left, passiveProgram.ProgramIndex, "Directionality", directionalityLeft.DefaultFeatureValue, null);
  
                                        // verify that both fitting types are as expected and set the appropriate feature values
                                        if (sharedProgram.EnvironmentId == 15 && passiveProgram.EnvironmentId == 15 &&
                                            this.AreDNRDevicesWithBass7(directionalityRightFeatureValue?.FeatureValueId, directionalityLeftFeatureValue?.FeatureValueId))
                                        {
                                            //use same logic as changing from split to beamformer to ensure the same logic is used to set the correct bass/beamformer inputs
                                            await SpeechInNoiseHandler.ProcessDNRAndRelatedFeaturesForInitialFit(sharedProgram.ProgramIndex);
                                        }
                                    }
                                else if ((IsAdvancedBassValue(directionalityRightFeatureValue?.FeatureValueId) && IsAdvancedBassValue(directionalityLeftFeatureValue?.FeatureValueId)) ||
                                    (IsBeamFormerValue(directionalityRightFeatureValue?.FeatureValueId) && IsBeamFormerValue(directionalityLeftFeatureValue?.FeatureValueId)))
                                {
                                    // (ah bass) Focus determined by focused ear functionality
                                    // Set directionality according to current bass calculator value
                                    if (directionalityRight.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "FocusEar" && fv.IsVisible) != null && directionalityLeft.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "FocusEar" && fv.IsVisible) != null)
                                    {
                                        // Only reached when both sides offer a visible FocusEar
                                        // value. The focused ear gets FocusEar and the other ear
                                        // gets MonitorEar. Any focusedEar other than Right, for
                                        // example Left, puts the focus on the left program.
                                        if (focusedEar == EarSide.Right)
                                        {
                                            await SetFeatureOnProgram(EarSide.Right, sharedProgram.ProgramIndex, "Directionality", directionalityRight.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "FocusEar"), null);
                                            await SetFeatureOnProgram(EarSide.Left, passiveProgram.ProgramIndex, "Directionality", directionalityLeft.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "MonitorEar"), null);
                                        }
                                        else
                                        {
                                            await SetFeatureOnProgram(EarSide.Right, sharedProgram.ProgramIndex, "Directionality", directionalityRight.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "MonitorEar"), null);
                                            await SetFeatureOnProgram(EarSide.Left, passiveProgram.ProgramIndex, "Directionality", directionalityLeft.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "FocusEar"), null);
                                        }
                                    }
                                    else
                                    {
                                        // Without a visible FocusEar on both sides, the pair is
                                        // reset to the feature defaults.
                                        await SetFeatureOnProgram(EarSide.Right, sharedProgram.ProgramIndex, "Directionality", directionalityRight.DefaultFeatureValue, null);
                                        await SetFeatureOnProgram(EarSide.Left, passiveProgram.ProgramIndex, "Directionality", directionalityLeft.DefaultFeatureValue, null);
                                    }
                                }
                            }
                            // Handle visibility of binaural Bass values
                            SetBinauralValuesVisibility(directionalityRight, directionalityLeft, e2eOn);
                        }
                        // Update soft switching on second side
                        SetSyncSoftswitchingNameOnPrograms(sharedProgram, passiveProgram, e2eOn);
                    }
                }
            }
        }

        /// <summary>
        /// True only when intelligent focus is supported and both ids are exactly
        /// Bass7BilateralBeamformer. It decides whether DNR processing follows a beamformer reset.
        /// </summary>
        private bool AreDNRDevicesWithBass7(string featureValueIdRight, string featureValueIdLeft)
        {
            return IntelligentFocusSupported()
                && featureValueIdRight == "Bass7BilateralBeamformer" && featureValueIdLeft == "Bass7BilateralBeamformer";
        }

        /// <summary>
        /// Helper function returns true if the parameter is any of the beamformer fitting types
        /// </summary>
        /// <param name="featureValueId"></param>
        /// <returns></returns>
        private bool IsBeamFormerValue(string featureValueId)
        {
            // Exact, case-sensitive comparison against four beamformer ids; a null id matches none
            // of them and gives false.
            return featureValueId == "BilateralBeamformer"
                || featureValueId == "Bass6BilateralBeamformer"
                || featureValueId == "WLBeamformer"
                || featureValueId == "Bass7BilateralBeamformer";
        }

        /// <summary>
        /// Hides every value flagged NeedsBinaural, in every feature of every available program, on
        /// one chosen ear. When a hidden value is a feature's current selection, that feature is
        /// moved to its default.
        /// </summary>
        internal async Task HideBinauralValuesIfRestricted(EarSide currentSide)
        {
            // Returns unless IsMonaural holds for the given side.
            if (!currentSide.IsMonaural())
            {
                return;
            }

            //If binaural and both sides are equal (i.e. either BOTH restricted or BOTH not restricted) default handling should be used
            //The print action happens when directionality values are changed.
            //Most handling regarding ear2ear hiding / showing bass values are handled in the method FittingAPISpeechInNoiseConverterHandler.ProcessDNRAndRelatedFeaturesForInitialFit()
            if (Session.IsBinaural && IsDirectionalityRestricted(EarSide.Right) == IsDirectionalityRestricted(EarSide.Left))
            {
                return;
            }

            //If binaural, only hide invisible values if one side is restricted and the other is not
            //This means neither side shows a bilateral fitting value
            EarSide side = EarSide.None;

            if (Session.IsBinaural)
            {
                // With exactly one side restricted, values are hidden on the unrestricted side: a
                // restricted right picks Left, otherwise Right is picked.
                side = IsDirectionalityRestricted(EarSide.Right) ? EarSide.Left : EarSide.Right;
            }
            else
            {
                // In a non-binaural session the caller's side is used directly.
                side = currentSide;
            }

            ActiveProduct product = side == EarSide.Right ? Session.RightActiveProduct as ActiveProduct : Session.LeftActiveProduct as ActiveProduct;
            // No product, or no program list, on the chosen side means there is nothing to hide.
            if (product == null || product.AvailablePrograms == null)
            {
                return;
            }

            foreach (Program program in product.AvailablePrograms)
            {
                if (program == null || program.Features == null)
                {
                    continue;
                }

                foreach (var feature in program.Features)
                {
                    if (feature == null || feature.FeatureValues == null)
                        continue;

                    // ToList takes a snapshot of the matching values before the loop changes their
                    // visibility and awaits SetFeatureOnProgram. A feature with no binaural-only
                    // values gives an empty list, and the loop does nothing.
                    List<FeatureValue> ls = feature.FeatureValues.Where(fv => fv.NeedsBinaural).ToList();
                    if (ls != null)
                    {
                        foreach (FeatureValue fv in ls)
                        {
                            // Visibility is cleared on the value object itself, whether or not it
                            // is the current selection.
                            fv.IsVisible = false;

                            // The comparison with the current selection is by FeatureValueId. On a
                            // match, the feature is written back to its default on the chosen
                            // side.
                            if (feature.FeatureValue != null && fv.FeatureValueId == (feature.FeatureValue as FeatureValue).FeatureValueId)
                                await SetFeatureOnProgram(side, program.ProgramIndex, feature.FeatureID, feature.DefaultFeatureValue, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Picks a replacement current value for featureDest from a source value id and assigns
        /// FeatureValue directly, without calling SetFeatureOnProgram. With restrictions off,
        /// spatial hearing lite maps to Omni and focus or monitor ids map to the best supported
        /// level. Example: Bass7BilateralBeamformer with restrictions off, where
        /// Bass6BilateralBeamformer is offered, gives Bass6BilateralBeamformer. With restrictions
        /// on, the same source goes straight to the environment check.
        /// </summary>
        internal void SetAlternativeBassValue(IProgram programDest, string featureValueId, Feature featureDest, bool directionalityRestrictions = false)
        {
            // An empty id means nothing has been chosen yet. If no rule below fills it,
            // featureDest keeps its current value.
            string defaultFeatureValueId = string.Empty;

            //only set for monauralSide 
            if (!directionalityRestrictions)
            {
                switch (featureValueId)
                {
                    // Bilateral beamformer ids choose nothing here, so the fallback chain below
                    // maps them.
                    case "Bass7BilateralBeamformer":
                    case "Bass6BilateralBeamformer":
                    case "BilateralBeamformer":
                        {
                            break;
                        }
                    case "SpatialHearingLite":
                    case "SpatialHearingLiteMie":
                        {
                            // Omni is chosen only when the destination offers it; otherwise the
                            // fallbacks below apply.
                            if (HaveFeatureValue(featureDest.FeatureValues, "Omni"))
                                defaultFeatureValueId = "Omni";

                            break;
                        }
                    case "MonitorEar":
                    case "MonitorEar3":
                    case "MonitorEar4":
                    case "MonitorEar5":
                    case "MonitorEar6":
                    case "MonitorEar45":
                    case "MonitorEar5Mie":
                    case "MonitorEar6Mie":
                        {
                            // With focus set to false, SetSupportedBassFeatureId returns the
                            // monitor counterpart of the best focus level the destination offers.
                            defaultFeatureValueId = SetSupportedBassFeatureId(featureDest, featureValueId, false);
                            break;
                        }
                    case "FocusEar45":
                    case "FocusEar5Mie":
                    case "FocusEar6Mie":
                    case "FocusEar":
                    case "FocusEar3":
                    case "FocusEar4":
                    case "FocusEar5":
                    case "FocusEar6":
                        {
                            defaultFeatureValueId = SetSupportedBassFeatureId(featureDest, featureValueId);
                            break;
                        }
                }
            }

            // if we did not find any matching focus or monitor ear, set based on fitting types (Bass10 / Bass7)
            // also handles the case when the current value is not of type beamformer (toggling DirRestriction if binaural does not have beamformer)
            if (string.IsNullOrEmpty(defaultFeatureValueId))
            {
                // The fallbacks are tried in order: Bass7 to Bass6 beamformer, Bass7 to
                // WLBeamformer, then Bass6 to WLBeamformer. Each applies only with restrictions
                // off and only when the destination offers the target. The first match wins, so a
                // Bass7 source whose destination offers both Bass6BilateralBeamformer and
                // WLBeamformer gets Bass6BilateralBeamformer.
                if (!directionalityRestrictions && featureValueId == "Bass7BilateralBeamformer" && HaveFeatureValue(featureDest.FeatureValues, "Bass6BilateralBeamformer"))
                {
                    defaultFeatureValueId = "Bass6BilateralBeamformer";
                }
                else if (!directionalityRestrictions && featureValueId == "Bass7BilateralBeamformer" && HaveFeatureValue(featureDest.FeatureValues, "WLBeamformer"))
                {
                    defaultFeatureValueId = "WLBeamformer";
                }
                else if (!directionalityRestrictions && featureValueId == "Bass6BilateralBeamformer" && HaveFeatureValue(featureDest.FeatureValues, "WLBeamformer"))
                {
                    defaultFeatureValueId = "WLBeamformer";
                }
                else if (programDest.EnvironmentId != 15) // Don't a set a default feature value for DNR because AH will be used
                {
                    // Reached by restricted sources too, whenever EnvironmentId is not 15.
                    // SoftSwitching is preferred over Omni. For EnvironmentId 15 no fallback is
                    // picked here.
                    if (HaveFeatureValue(featureDest.FeatureValues, "SoftSwitching"))
                    {
                        defaultFeatureValueId = "SoftSwitching";
                    }
                    else if (HaveFeatureValue(featureDest.FeatureValues, "Omni"))
                    {
                        defaultFeatureValueId = "Omni";
                    }
                }
            }

            // Update current value
            if (!string.IsNullOrEmpty(defaultFeatureValueId))
            {
                // GetFeatureValue returns null when the id is not in the list, and that result is
                // assigned as it is.
                featureDest.FeatureValue = GetFeatureValue(featureDest.FeatureValues, defaultFeatureValueId);
            }
        }

        /// <summary>
        /// Returns a focus or monitor id, ranked by which FocusEar variant the feature offers:
        /// FocusEar6, FocusEar6Mie, FocusEar5, FocusEar5Mie, FocusEar45, then FocusEar4 (only for a
        /// MonitorEar3 source), FocusEar3, FocusEar. Only the focus variant's presence is tested;
        /// with focus false the matching monitor id is returned. Example: a feature offering
        /// FocusEar3 and FocusEar4, with source MonitorEar3 and focus false, gives MonitorEar4.
        /// With source FocusEar3 and focus true, it gives FocusEar3.
        /// </summary>
        private string SetSupportedBassFeatureId(Feature feature, string featureValueId, bool focus = true)
        {
            if (feature?.FeatureValues == null)
            {
                // A null feature or value list gives an empty id, which callers treat as no match.
                return String.Empty;
            }

            string defaultFeatureValueId = string.Empty;
            // prioritize Focus Ear values first
            if (HaveFeatureValue(feature.FeatureValues, "FocusEar6"))
            {
                defaultFeatureValueId = focus ? "FocusEar6" : "MonitorEar6";
            }
            else if (HaveFeatureValue(feature.FeatureValues, "FocusEar6Mie"))
            {
                defaultFeatureValueId = focus ? "FocusEar6Mie" : "MonitorEar6Mie";
            }
            else if (HaveFeatureValue(feature.FeatureValues, "FocusEar5"))
            {
                defaultFeatureValueId = focus ? "FocusEar5" : "MonitorEar5";
            }
            else if (HaveFeatureValue(feature.FeatureValues, "FocusEar5Mie"))
            {
                defaultFeatureValueId = focus ? "FocusEar5Mie" : "MonitorEar5Mie";
            }
            else if (HaveFeatureValue(feature.FeatureValues, "FocusEar45"))
            {
                defaultFeatureValueId = focus ? "FocusEar45" : "MonitorEar45";
            }
            else if (featureValueId == "MonitorEar3" && HaveFeatureValue(feature.FeatureValues, "FocusEar4"))
            {
                defaultFeatureValueId = focus ? "FocusEar4" : "MonitorEar4";
            }
            else if (HaveFeatureValue(feature.FeatureValues, "FocusEar3"))
            {
                defaultFeatureValueId = focus ? "FocusEar3" : "MonitorEar3";
            }
            else if (HaveFeatureValue(feature.FeatureValues, "FocusEar"))
            {
                defaultFeatureValueId = focus ? "FocusEar" : "MonitorEar";
            }

            // Stays empty when none of the FocusEar variants is offered.
            return defaultFeatureValueId;
        }

        /// <summary>
        /// Returns the first non-null value with the exact id; null for a null list or no match.
        /// </summary>
        private FeatureValue GetFeatureValue(List<FeatureValue> featureValues, string featureValueId)
        {
            if (featureValues == null)
            {
                return null;
            }
            return featureValues.FirstOrDefault(fv => fv != null && fv.FeatureValueId == featureValueId);
        }

        /// <summary>
        /// Same lookup as GetFeatureValue, reduced to a yes or no; a null list counts as not having
        /// the value.
        /// </summary>
        private bool HaveFeatureValue(List<FeatureValue> featureValues, string featureValueId)
        {
            if (featureValues == null)
            {
                return false;
            }
            return featureValues.FirstOrDefault(fv => fv != null && fv.FeatureValueId == featureValueId) != null;
        }

        #endregion

        #region Directionality

        /// <summary>
        /// Carries the edited ear's directionality over to the other ear, for the program currently
        /// selected on the edited side. With a matching program on the other ear, the sync step and
        /// then the side-dependent rules run. Otherwise only the single-side rules run.
        /// </summary>
        internal async Task SetOtherSideDirectionality(EarSide side)
        {
            // When _Synchronizing, the directionalities are already in sync and it cannot be figured out what directionality to set.
            if (_Synchronizing || !side.IsMonaural())
            {
                // Also returns for sides for which IsMonaural does not hold.
                return;
            }

            ActiveProduct thisEarProduct = (side == EarSide.Right) ? Session.RightActiveProduct as ActiveProduct : Session.LeftActiveProduct as ActiveProduct;
            ActiveProduct otherEarProduct = (side == EarSide.Right) ? Session.LeftActiveProduct as ActiveProduct : Session.RightActiveProduct as ActiveProduct;

            // Continues when at least one of the two products is present.
            if (thisEarProduct == null && otherEarProduct == null)
            {
                return;
            }

            // Index of the edited side's current program; the other ear's program is looked up by
            // the same index.
            int programIndex = GetCurrentProgramIndex(side);

            Program thisProgram = null;
            Program programOtherSide = null;
            thisProgram = GetRegularOrAutoPhoneProgram(thisEarProduct, programIndex);
            if (thisProgram == null)
            {
                // Without a program on the edited side there is nothing to copy from.
                return;
            }
            programOtherSide = GetRegularOrAutoPhoneProgram(otherEarProduct, programIndex);
            if (programOtherSide != null)
            {
                // The sync step writes the mapped value to the other side first, so
                // SetDirectionalityDependedOnSides then works on the updated pair.
                await SynchronizeDirectionalityOnSides(thisProgram, programOtherSide);
                await SetDirectionalityDependedOnSides(thisProgram, programOtherSide);
            }
            else
            {
                await SetDirectionalityDependedOnSide(thisProgram);
            }
        }

        /// <summary>
        /// Runs UpdateDirectionalityOnRead and the soft switching name update with _Synchronizing
        /// set, so SetOtherSideDirectionality returns early if it is called while they run.
        /// </summary>
        private async Task SynchronizeDirectionalityOnRead(Program program, Program programOtherSide, bool isMonauralToBinauralFittedSideRead)
        {
            if (program == null)
            {
                return;
            }

            _Synchronizing = true;
            await UpdateDirectionalityOnRead(program, programOtherSide, isMonauralToBinauralFittedSideRead);
            SetSyncSoftswitchingNameOnPrograms(program, programOtherSide, Session.IsEarToEarEnabled);
            _Synchronizing = false;
        }

        /// <summary>
        /// Copies program's directionality to programOtherSide when linked, then updates the soft
        /// switching names, all with _Synchronizing set. With linked false, UpdateOtherSideProgram
        /// is skipped and only the names change.
        /// </summary>
        private async Task SynchronizeDirectionalityOnSides(Program program, Program programOtherSide, bool linked = true)
        {
            if (program == null || programOtherSide == null)
            {
                return;
            }
            Feature directionality = GetDirectionalityFeature(program);
            // A program with no directionality feature, or no current value, has nothing to
            // mirror.
            if (directionality == null || directionality.FeatureValue == null)
            {
                return;
            }

            _Synchronizing = true;
            if (linked)
            {
                await UpdateOtherSideProgram(directionality, programOtherSide, linked);
            }
            // Names are synced as linked only when ear-to-ear is enabled and the fitting type is
            // not Monaural.
            bool EarToEarEnabled = Session.IsEarToEarEnabled && Session.FittingType != FittingTypes.Monaural;
            SetSyncSoftswitchingNameOnPrograms(program, programOtherSide, EarToEarEnabled);
            _Synchronizing = false;
        }

        /// <summary>
        /// Writes the passive program's Directionality to match feature. Bass and spatial hearing
        /// values are translated through GetMappedPassiveFeatureValueID and written only when the
        /// RatatoskIDs differ. Other values are copied by the same id when linked, or when
        /// FeatureHasBassOrSpatialHearingValue holds for the passive feature.
        /// </summary>
        private async Task UpdateOtherSideProgram(Feature feature, Program passiveProgram, bool linked = true)
        {
            // Only the Directionality feature is handled; any other feature is ignored.
            if (feature == null || feature.FeatureID != "Directionality" || passiveProgram.Features == null)
            {
                return;
            }

            // we got the correct feature

            Feature passiveFeature = GetDirectionalityFeature(passiveProgram);
            if (passiveFeature == null)
            {
                return;
            }

            // The source's current value id and its mapped passive id; the mapped id is used only
            // on the bass branch.
            string originalFeatureValueID = (feature.FeatureValue as FeatureValue).FeatureValueId;
            string passiveFeatureValueID = GetMappedPassiveFeatureValueID(originalFeatureValueID);

            if (FeatureHasBassOrSpatialHearingValue(feature))
            {
                //need to check against null to prevent fitter from crashing. This can happen if the people connect a device with no internet connection and not being able to get the current drivers.
                FeatureValue featureValueActive = passiveFeature.FeatureValue as FeatureValue;
                FeatureValue featureValueTarget = passiveFeature.FeatureValues.Find(fv => fv.FeatureValueId == passiveFeatureValueID);
                bool isAvailable = featureValueTarget != null;

                // The values differ when the target exists and either the passive side has no
                // current value or the two RatatoskIDs are unequal. An unavailable target makes
                // this false.
                bool valuesDiffer = isAvailable && (featureValueActive == null || passiveFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == passiveFeatureValueID).RatatoskID != featureValueActive.RatatoskID);

                if (valuesDiffer)
                {
                    FeatureValue passiveFeatureValue = passiveFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == passiveFeatureValueID);
                    if (passiveFeatureValue == null)
                    {
                        return;
                    }

                    await SetFeatureOnProgram(passiveProgram.Side, passiveProgram.ProgramIndex,
                        passiveFeature.FeatureID,
                        passiveFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == passiveFeatureValueID), null);
                }
                else if (passiveFeatureValueID == "Bass7BilateralBeamformer")
                {
                    // Reached when valuesDiffer is false and the mapped id is
                    // Bass7BilateralBeamformer.
                    FeatureValue featureValueData = feature.FeatureValue as FeatureValue;

                    // The two sides can match by RatatoskID yet carry different string ids. In
                    // that case both value names go through SetBass7ValueNameIfNeeded and are
                    // written back: the passive value to the passive side, and the source value to
                    // the opposite side at the same program index.
                    if (featureValueActive.FeatureValueStringId != featureValueData.FeatureValueStringId)
                    {
                        SpeechInNoiseHandler.SetBass7ValueNameIfNeeded(featureValueActive, "11240"); // Feature Value in Passive Product
                        SpeechInNoiseHandler.SetBass7ValueNameIfNeeded(featureValueData, "11240"); // Feature Value in other ear

                        await SetFeatureOnProgram(passiveProgram.Side, passiveProgram.ProgramIndex,
                            passiveFeature.FeatureID, featureValueActive,
                            null); // No need to update with presets, as the passive have them..

                        await SetFeatureOnProgram(
                            passiveProgram.Side.ReturnOppositeSide(), passiveProgram.ProgramIndex, //switched
                            passiveFeature.FeatureID,
                            featureValueData,
                            null); // No need to update with presets, as the passive have them..
                    }
                }
            }
            else if (linked || FeatureHasBassOrSpatialHearingValue(passiveFeature))
            {
                // No mapping applies on this branch. The passive side gets the value with the
                // source's id, and nothing is written if it lacks that id.
                FeatureValue passiveFeatureValue = passiveFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == originalFeatureValueID);

                if (passiveFeatureValue == null)
                {
                    return;
                }

                await SetFeatureOnProgram(passiveProgram.Side, passiveProgram.ProgramIndex,
                    passiveFeature.FeatureID,
                                        passiveFeatureValue,
                                        null);
            }
        }

        /// <summary>
        /// Reconciles both ears' directionality after a read. For a monaural-to-binaural read, a
        /// source value flagged NeedsMonaural and the passive value are first reset to defaults by
        /// direct assignment. Bass or spatial hearing values are then mirrored in mapped form, or
        /// both sides are reset to defaults when the mapped value is missing or already matches.
        /// Other values go to SynchronizeDirectionalityOnSides unlinked, except on a
        /// monaural-to-binaural read.
        /// </summary>
        private async Task UpdateDirectionalityOnRead(Program program, Program passiveProgram, bool isMonauralToBinauralFittedSideRead)
        {
            if (program == null)
            {
                return;
            }

            Feature directionality = GetDirectionalityFeature(program);
            if (directionality == null || directionality.FeatureValue == null)
            {
                return;
            }

            //set directionality to default when read in from eeprom when it is monaural to bi
            if (isMonauralToBinauralFittedSideRead && (directionality.FeatureValue as FeatureValue).NeedsMonaural)
            {
                // Direct assignment, not SetFeatureOnProgram; only source values flagged
                // NeedsMonaural are reset.
                directionality.FeatureValue = directionality.DefaultFeatureValue;
            }

            Feature directionalityPassiveSide = GetDirectionalityFeature(passiveProgram);
            if (directionalityPassiveSide == null)
            {
                // Without a passive directionality feature, binaural visibility is switched off on
                // this program instead.
                await SetBinauralVisibilityOffOnProgram(program);
                return;
            }

            //set directionality to default when read in from eeprom when it is monaural to bi
            if (isMonauralToBinauralFittedSideRead)
            {
                directionalityPassiveSide.FeatureValue = directionalityPassiveSide.DefaultFeatureValue;
            }

            string originalFeatureValueID = (directionality.FeatureValue as FeatureValue).FeatureValueId;
            string passiveFeatureValueID = GetMappedPassiveFeatureValueID(originalFeatureValueID);

            if (FeatureHasBassOrSpatialHearingValue(directionality))
            {
                FeatureValue featureValueBassPassive = directionalityPassiveSide.FeatureValue as FeatureValue;
                bool isAvailable = directionalityPassiveSide.FeatureValues.Find(fv => fv.FeatureValueId == passiveFeatureValueID) != null;
                // True only when the mapped value exists, the passive side has a current value,
                // and their RatatoskIDs are equal.
                bool isValueOnPassiveSideSame = isAvailable && featureValueBassPassive != null && directionalityPassiveSide.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == passiveFeatureValueID).RatatoskID == featureValueBassPassive.RatatoskID;

                if (isAvailable && !isValueOnPassiveSideSame)
                {
                    // With linking off and an advanced bass target, both sides are written with
                    // the plain FocusEar and MonitorEar pair. Example: a source id for which
                    // IsFocusValue holds becomes FocusEar, and the passive side gets whatever
                    // GetMappedPassiveFeatureValueID returns for FocusEar.
                    if (Session.IsEarToEarEnabled == false && IsAdvancedBassValue(passiveFeatureValueID))
                    {
                        originalFeatureValueID = IsFocusValue(originalFeatureValueID) ? "FocusEar" : "MonitorEar";
                        // The passive side takes the opposite role of the new value.
                        passiveFeatureValueID = GetMappedPassiveFeatureValueID(originalFeatureValueID);

                        //set directionality to standard values since we've hidden the originally read in value
                        await SetFeatureOnProgram(program.Side, program.ProgramIndex,
                            "Directionality", originalFeatureValueID, null);

                        await SetFeatureOnProgram(passiveProgram.Side, passiveProgram.ProgramIndex,
                            "Directionality", passiveFeatureValueID, null);
                    }
                    else
                    {
                        // Otherwise the mapped value is written to the passive side; if the
                        // passive feature does not offer it, the method ends.
                        FeatureValue featureValue = directionalityPassiveSide.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == passiveFeatureValueID);
                        if (featureValue == null)
                        {
                            return;
                        }
                        await SetFeatureOnProgram(passiveProgram.Side, passiveProgram.ProgramIndex,
                            directionalityPassiveSide.FeatureID,
                            featureValue, null);
                    }
                }
                else
                {
                    // set default bass values when restricting
                    await SetDirectionalityDefault(program);
                    // The read program and then its counterpart are reset through
                    // SetDirectionalityDefault.
                    await SetDirectionalityDefault(passiveProgram);
                }
            }
            else if (!isMonauralToBinauralFittedSideRead)
            {
                // Copy directionality to other side in case of single fit when not converting from mono to bino fit
                await SynchronizeDirectionalityOnSides(program, passiveProgram, false);
            }
        }

        /// <summary>
        /// True only when four conditions hold: exactly one ear has a product in the host session
        /// information, the session is flagged IsMonauralToBinaural, IsMonaural holds for side, and
        /// side is the ear that has the product. Example: right product present, left absent and
        /// the flag set gives true for Right and false for Left.
        /// </summary>
        private bool IsMonauralToBinauralFittedSideRead(EarSide side)
        {
            return (side.IsMonaural() && ((HostHandler.RightSessionInformation.Product == null && HostHandler.LeftSessionInformation.Product != null) ||
                                          (HostHandler.RightSessionInformation.Product != null && HostHandler.LeftSessionInformation.Product == null)) &&
                    (Session.IsMonauralToBinaural && ((HostHandler.RightSessionInformation.Product != null && side == EarSide.Right) ||
                                                      (HostHandler.LeftSessionInformation.Product != null && side == EarSide.Left))));
        }

        #endregion

        /// <summary>
        /// A method to determine if a feature and feature value, eg Soft Switching, is available on both sides
        /// </summary>
        /// <param name="featureId"></param>
        /// <param name="featureValueId"></param>
        /// <returns></returns>
        internal bool IsFeatureWithValueAvailableOnBothPrograms(string featureId, string featureValueId)
        {
            // Returns true at the first pair where a right program offers the feature value and
            // the left program with the same ProgramIndex offers it too. Returns false if either
            // product is missing or no pair qualifies.
            ActiveProduct apRight = Session.RightActiveProduct as ActiveProduct;
            ActiveProduct apLeft = Session.LeftActiveProduct as ActiveProduct;
            if (apRight == null || apLeft == null)
            {
                return false;
            }

            // Only the first GetBinauralProgramsCount right programs are scanned, by list
            // position. The left program is matched by ProgramIndex, not by position.
            int numberOfProgramsToFit = GetBinauralProgramsCount();
            for (int i = 0; i < numberOfProgramsToFit; i++)
            {
                Program progRight = apRight.AllPrograms[i] as Program;
                if (progRight.HasFeatureWithValueAvailable(featureId, featureValueId))
                {
                    Program progLeft = apLeft.AllPrograms.FirstOrDefault(a => a.ProgramIndex == progRight.ProgramIndex) as Program;
                    if (progLeft != null && progLeft.HasFeatureWithValueAvailable(featureId, featureValueId))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

}
