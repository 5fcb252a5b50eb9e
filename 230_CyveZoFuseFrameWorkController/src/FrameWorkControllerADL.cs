/*
 * Copies one hearing-program slot onto another and writes identity fields to Bluetooth LE devices.
 * TransferProgram chooses a destination environment and makes it current. It then copies feature
 * values from the source environment, with special mappings for NaturalDirectionality,
 * AdaptiveDirectionality and NoiseTracker. After that it ensures a fitting rule exists and copies
 * compression mode, gain and MPO curves, the autorelated flag and optionally the display name. The
 * feature-mapping helpers read the shared _TransferingOppositeSide flag, and most other members go
 * through _Session. Separate members prune destination program slots, write patient, brand and
 * model names to BLE instruments, and record a seconds-since-epoch timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.Config;
using Environment = CyveZo.Fuse.Domain.Environment;

namespace CyveZo.Fuse.FrameWorkController
{
    /// <summary>
    /// FrameWork controller class. This controller class is capable of managing a session between the application
    /// and the device.
    /// </summary>
    public partial class FrameWorkController : CyveZo.Fuse.FrameWorkController.Interfaces.IFrameWorkController, IDisposable
    {
        /// <summary>
        /// Steps run in a fixed order. The environment is made current on the destination slot
        /// first, so the features that follow are written into the environment the slot actually
        /// uses. EnforceTsgFeatureRules runs only after every feature value has been copied. The
        /// transfer stops silently, leaving the destination untouched, when either slot, the source
        /// program or its environment is null, or when no destination environment can be found.
        /// </summary>
        private void TransferProgram(ProgramSlot slotSrc, ProgramSlot slotDest, Boolean satisfyEnabled, Boolean copyProgramDisplayName, bool toLegacy = false)
        {
            if (slotSrc != null && slotDest != null && slotSrc.Program != null && slotSrc.Program.Environment != null)
            {
                var environmentSrc = slotSrc.Program.Environment;
                if (environmentSrc == null)
                {
                    return;
                }
                
                Environment environmentDest = null;
                var transferId = slotSrc.Program.Environment.ID;
                // Only in legacy mode, and only for source environments with ID "Basic" or
                // "NaturalDirectionality", is the choice delegated to
                // GetAvailableEnvironmentForLegacy. Every other case uses the general fallback
                // chain.
                if (toLegacy && (transferId == "Basic" || transferId == "NaturalDirectionality"))
                {
                    environmentDest = GetAvailableEnvironmentForLegacy(slotSrc, slotDest);
                }
                else
                {
                    environmentDest = GetAvailableEnvironment(slotSrc, slotDest);
                }


                if (environmentDest == null)
                {
                    return;
                }

                SetCurrentEnvironment(slotDest, environmentDest);

                //Apply Feature changes in environment.
                CopyEnvironmentFeatures(
                    environmentSrc, //Environment Source
                    environmentDest,//Environment Dest
                    toLegacy
                    );


                // Runs after the feature copy, so the rules act on the values just transferred
                // rather than on the destination's previous ones.
                slotDest.EnforceTsgFeatureRules(false);


                // Nothing is copied from the source here. The destination only receives a new rule
                // when it has none.
                CopyFittingRule(slotDest);


                slotDest.Program.CurrentCompressionMode = slotSrc.Program.CurrentCompressionMode;

                CopyGainsMPO(slotSrc, slotDest, satisfyEnabled);

                CopyOther(slotSrc, slotDest, copyProgramDisplayName);
            }
        }

        /// <summary>
        /// The autorelated flag is always copied. The display name is copied only when the caller
        /// asks for it.
        /// </summary>
        private void CopyOther(ProgramSlot slotSrc, ProgramSlot slotDest, Boolean copyProgramDisplayName)
        {
            slotDest.Program.IsAutorelated = slotSrc.Program.IsAutorelated;
            if (copyProgramDisplayName)
            {
                slotDest.Program.DisplayName = slotSrc.Program.DisplayName;
            }
        }

        /// <summary>
        /// Temporarily permits invisible environments so the slot accepts an environment that may
        /// not be visible. The finally block turns the permission off again even if the setter
        /// throws. It always ends at false, whatever the value was before.
        /// </summary>
        private static void SetCurrentEnvironment(ProgramSlot slotDest, Environment envrionmentDest)
        {
            try
            {
                slotDest.IsInvisibleEnvironmentsAllowed = true;
                slotDest.CurrentEnvironment = envrionmentDest;
            }
            finally
            {
                slotDest.IsInvisibleEnvironmentsAllowed = false;
            }
        }
        /// <summary>
        /// Tries candidates in order and returns the first hit. First it looks for the same ID,
        /// available. Next, for "DAI"-prefixed sources, the first available "DAI" environment. Then
        /// the source's alternate ID, then that alternate's own alternate. Last comes the first
        /// available and visible environment. Only the final fallback requires visibility. The
        /// result is null when nothing matches.
        /// </summary>
        private Environment GetAvailableEnvironment(ProgramSlot slotSrc, ProgramSlot slotDest)
        {

            Environment environmentDest = null;
            if (slotSrc == null || slotDest == null ||
                slotSrc.Program == null ||
                slotSrc.Program.Environment == null)
            {
                return environmentDest;
            }
            var environmentSrc = slotSrc.Program.Environment;

            if (environmentSrc == null)
            {
                return environmentDest;
            }

            //Find Environment with Same ID (Source -> Dest)
            environmentDest = slotDest.Environments.Find(ev =>
                ev.ID == environmentSrc.ID
                && ev.IsAvailable);

            // Types doesn't match
            if (environmentDest == null)
            {
                if (environmentSrc.ID.StartsWith("DAI"))
                {
                    // Copy to the first available DAI
                    environmentDest = slotDest.Environments.Find(ev =>
                        ev.ID.StartsWith("DAI")
                        && ev.IsAvailable);
                    if (environmentDest != null)
                    {
                        return environmentDest;
                    }
                }

                // Find Environment that Specifies Source Environment as alternative ID.
                Environment alterNateEnvironment = null;
                if (!string.IsNullOrWhiteSpace(environmentSrc.AlternateEnviromentID))
                {
                    // The alternate is looked up in the source slot's list, not the destination's.
                    // This lookup supplies the second-level alternate ID below. If the alternate
                    // is not available on the source side, the deeper step is skipped.
                    alterNateEnvironment = slotSrc.Environments.Find(ev =>
                        ev.ID == environmentSrc.AlternateEnviromentID
                        && ev.IsAvailable);
                    environmentDest = slotDest.Environments.Find(ev =>
                        ev.ID == environmentSrc.AlternateEnviromentID
                        && ev.IsAvailable);
                }

                //If no match by feature go one level deeper.
                if (environmentDest == null && alterNateEnvironment != null && !string.IsNullOrWhiteSpace(alterNateEnvironment.AlternateEnviromentID))
                {
                    environmentDest = slotDest.Environments.Find(ev =>
                        ev.ID == alterNateEnvironment.AlternateEnviromentID
                        && ev.IsAvailable);
                }


                if (environmentDest == null)
                {
                    // Called without an ID, so this returns the first destination environment that
                    // is both available and visible, or null.
                    environmentDest = GetEnvironmentForEnvironmentId(slotDest);
                }

            }
            return environmentDest;
        }

        /// <summary>
        /// Returns the destination environment with the source's ID when it is available. Otherwise
        /// it returns the first available and visible one, or null when the list has neither.
        /// </summary>
        private Environment SetToSrcOrFirstAvailable(ObservableList<Environment> destEnvironments, Environment srcEnvironment)
        {

            Environment environmentDest = destEnvironments.Find(ev =>
                ev.ID == srcEnvironment.ID
                && ev.IsAvailable);


            if (environmentDest == null)
            {
                // Find Specified Alternative else Reset
                return destEnvironments.FirstOrDefault(ev =>
                                                       ev.IsAvailable && ev.IsVisible);
            }
            return environmentDest;
        }

        /// <summary>
        /// With a null or empty ID this returns the first available and visible environment. With
        /// an ID it returns only an exact match that is also available and visible, and null rather
        /// than any fallback.
        /// </summary>
        private Environment GetEnvironmentForEnvironmentId(ProgramSlot slotDest, string environmentID = null)
        {
            Environment environmentDest;
            if (slotDest == null || slotDest.Environments == null) { return null; }
            if (string.IsNullOrEmpty(environmentID))
            {
                return slotDest.Environments.FirstOrDefault(ev =>
                                                        ev.IsAvailable && ev.IsVisible);
            }
            environmentDest = slotDest.Environments.FirstOrDefault(ev => ev.ID == environmentID && ev.IsAvailable && ev.IsVisible);
            return environmentDest;
        }

        /// <summary>
        /// Walks every source feature and writes into the destination feature with the same ID.
        /// When that ID is absent, AdaptiveDirectionality and NaturalDirectionality can stand in
        /// for each other. Any exception is passed to ExceptionHandler and not rethrown, so
        /// features already set before the failure stay set.
        /// </summary>
        private void CopyEnvironmentFeatures(Environment environmentSrc, Environment envrionmentDest, bool toLegacy = false)
        {
            try
            {
                foreach (Feature featureSrc in environmentSrc.Features.Values)
                {
                    string bassValueId = string.Empty;
                    if (envrionmentDest.ContainsFeatureWithId(featureSrc.ID))
                    {
                        Feature featureDest = envrionmentDest.Features[featureSrc.ID];
                        var value = featureDest.Value;

                        FeatureValue valueSrc1 = featureSrc.Value as FeatureValue;

                        // Opposite-side transfer of NaturalDirectionality: a binaural value
                        // (NeedsBinaural) is mapped to its counterpart ID rather than copied as
                        // is. Non-binaural values are copied normally.
                        if (_TransferingOppositeSide && featureSrc.ID == "NaturalDirectionality")
                        {
                            if (IsBassFeatureValue(valueSrc1))
                            {
                                bassValueId = GetBassValueIdForOppositeSide(featureSrc, featureDest);
                                // An empty mapping result means the destination already holds the
                                // counterpart, or the value has no mapping. In either case the
                                // destination value is left as it is.
                                if (!string.IsNullOrEmpty(bassValueId))
                                {
                                    // This feature value available in the actual dest
                                    if (featureDest.Values.ContainsKey(bassValueId))
                                    {
                                        featureDest.Value = featureDest.Values[bassValueId];
                                    }
                                    else
                                    {
                                        // Not available so try and find an alternative in the dest env
                                        bassValueId = GetAlternativeBassValue(bassValueId);
                                        if (featureDest.Values.ContainsKey(bassValueId))
                                        {
                                            featureDest.Value = featureDest.Values[bassValueId];
                                        }
                                        else
                                        {
                                            Logger.LogData("-----------------Unavailable BASS Feature Value: " + bassValueId + " -------------------------------");
                                        }
                                    }
                                }
                            }
                            else
                            {
                                CopyFeatureValue(featureSrc, featureDest);
                            }
                        }
                        else if (featureSrc.ID == "NaturalDirectionality" && IsBassFeatureValue(valueSrc1) && !featureDest.Values.ContainsKey(valueSrc1.FeatureValueId))
                        {
                            SetAlternativeBassValue(valueSrc1.FeatureValueId, featureDest);
                        }
                        else if (featureSrc.ID == "NoiseTracker")
                        {
                            SetNoiseTrackerValue(envrionmentDest, featureSrc, featureDest);
                        }
                        else
                        {
                            CopyFeatureValue(featureSrc, featureDest);
                        }
                    }
                    else if (featureSrc.ID == "AdaptiveDirectionality" && envrionmentDest.ContainsFeatureWithId("NaturalDirectionality"))
                    {
                        Feature featureDest = envrionmentDest.Features["NaturalDirectionality"];
                        CopyFeatureValue(featureSrc, featureDest);
                    }
                    else if (toLegacy && featureSrc.ID == "NaturalDirectionality" && !envrionmentDest.ContainsFeatureWithId("NaturalDirectionality") && envrionmentDest.ContainsFeatureWithId("AdaptiveDirectionality"))
                    {
                        Feature featureDest = envrionmentDest.Features["AdaptiveDirectionality"];
                        CopyFeatureValue(featureSrc, featureDest);
                    }
                }

                // A Basic or NaturalDirectionality source with neither directionality feature
                // gives no value to copy. The destination's NaturalDirectionality is forced to
                // "Omni" when it offers that value, and otherwise left unchanged.
                if (environmentSrc.ID == "Basic" || environmentSrc.ID == "NaturalDirectionality")
                {
                    if (!environmentSrc.Features.ContainsKey("NaturalDirectionality") && !environmentSrc.Features.ContainsKey("AdaptiveDirectionality") &&
                        envrionmentDest.Features.ContainsKey("NaturalDirectionality"))
                    {
                        // copy from Basic without Windows to a TSG where ND is set to "Omni" without Windows -> new loudness model
                        var value = envrionmentDest.Features["NaturalDirectionality"];
                        if (value != null && value.Values.ContainsKey("Omni"))
                        {
                            value.Value = value.Values["Omni"];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleException(ex);
            }

        }

        /// <summary>
        /// Returns without change when either feature is missing, is not NoiseTracker, has no value
        /// list, or when the destination environment is null. Otherwise it copies the value, except
        /// in the case below where PerEnv is suppressed.
        /// </summary>
        private void SetNoiseTrackerValue(Environment envrionmentDest, Feature featureSrc, Feature featureDest)
        {
            if (featureSrc == null || featureSrc.ID != "NoiseTracker" || featureSrc.Values == null ||
                featureDest == null || featureDest.ID != "NoiseTracker" || featureDest.Values == null ||envrionmentDest == null)
            {
                return;
            }

            if (featureSrc.Values.ContainsKey("PerEnv") && featureDest.Values.ContainsKey("PerEnv"))
            {
                // The source selects PerEnv but the destination environment has no
                // "EVFT.Volume.GainDepths" feature. PerEnv is hidden on the destination and not
                // copied. If the destination already sits on PerEnv, it falls back to its default
                // value when one exists.
                if (HideNoiseTrackerPerEnvValue(envrionmentDest, featureSrc, featureDest))
                {
                    featureDest.Values["PerEnv"].IsVisible = false; // hide the value first...
                    // Copy default of destination if the source has a selected PerEnv-value
                    if (featureDest.Value != null && 
                        (featureDest.Value as CyveZo.Fuse.DomainFeatures.FeatureValue).FeatureValueId == "PerEnv" &&
                        featureDest.DefaultFeatureValue != null)
                    {
                        featureDest.Value = featureDest.DefaultFeatureValue;
                    }
                }
                else
                {
                    CopyFeatureValue(featureSrc, featureDest);
                }
            }
            else
            {
                CopyFeatureValue(featureSrc, featureDest);
            }

        }

        /// <summary>
        /// True only when the source's selected value is PerEnv, the destination offers PerEnv, and
        /// the destination environment lacks "EVFT.Volume.GainDepths". Any null argument yields
        /// false.
        /// </summary>
        private bool HideNoiseTrackerPerEnvValue(Environment envrionmentDest, Feature featureSrc, Feature featureDest)
        {
            return envrionmentDest != null && featureSrc != null && featureDest != null
                && featureSrc.ID == "NoiseTracker"
                && featureSrc.Value != null && (featureSrc.Value as CyveZo.Fuse.DomainFeatures.FeatureValue).FeatureValueId == "PerEnv"
                && !envrionmentDest.ContainsFeatureWithId("EVFT.Volume.GainDepths") && featureDest.Values.ContainsKey("PerEnv");
        }

        /// <summary>
        /// Maps a source value to its opposite-side counterpart: MonitorEar to FocusEar and back,
        /// in plain, 3 and 4 forms. It returns empty when the destination already holds that
        /// counterpart. SpatialHearingLite maps to itself, and unlisted IDs give empty. Only the
        /// MonitorEar3 case also checks that the destination offers the result. Callers check
        /// availability for the other cases.
        /// </summary>
        private string GetBassValueIdForOppositeSide(Feature featureSrc, Feature featureDest)
        {
            if (featureSrc == null || featureDest == null)
            {
                return null;
            }

            CyveZo.Fuse.DomainFeatures.FeatureValue destsFeatureValue = featureDest.Value as CyveZo.Fuse.DomainFeatures.FeatureValue;
            CyveZo.Fuse.DomainFeatures.FeatureValue srcFeatureValue = featureSrc.Value as CyveZo.Fuse.DomainFeatures.FeatureValue;

            string ret = string.Empty;
            switch (srcFeatureValue.FeatureValueId)
            {
                case "MonitorEar3":
                    if (featureDest.Values.ContainsKey("FocusEar3") && destsFeatureValue.FeatureValueId != "FocusEar3")
                    {
                        ret = "FocusEar3";
                    }
                    break;
                case "MonitorEar4":
                    if (destsFeatureValue.FeatureValueId != "FocusEar4")
                    {
                        ret = "FocusEar4";
                    }
                    break;
                case "SpatialHearingLite":
                    ret = "SpatialHearingLite";
                    break;
                case "FocusEar3":
                    if (destsFeatureValue.FeatureValueId != "MonitorEar3")
                    {
                        ret = "MonitorEar3";
                    }
                    break;
                case "FocusEar4":
                    if (destsFeatureValue.FeatureValueId != "MonitorEar4")
                    {
                        ret = "MonitorEar4";
                    }
                    break;
                case "MonitorEar":
                    if (destsFeatureValue.FeatureValueId != "FocusEar")
                    {
                        ret = "FocusEar";
                    }
                    break;
                case "FocusEar":
                    if (destsFeatureValue.FeatureValueId != "MonitorEar")
                    {
                        ret = "MonitorEar";
                    }
                    break;
            }
            return ret;
        }

        /// <summary>
        /// For a 3 or 4 variant, prefers the other numbered variant of the same kind and then the
        /// plain one. For example, FocusEar4 tries FocusEar3, then FocusEar. If none applies, it
        /// tries SoftSwitching, then Omni. When none of these is offered, the destination value is
        /// left unchanged.
        /// </summary>
        private void SetAlternativeBassValue(string featureValueId, Feature featureDest)
        {
            string bassValueId = string.Empty;
            switch (featureValueId)
            {
                case "MonitorEar3":
                    if (featureDest.Values.ContainsKey("MonitorEar4"))
                    {
                        bassValueId = "MonitorEar4";
                    }
                    else if (featureDest.Values.ContainsKey("MonitorEar"))
                    {
                        bassValueId = "MonitorEar";
                    }
                    break;
                case "MonitorEar4":
                    if (featureDest.Values.ContainsKey("MonitorEar3"))
                    {
                        bassValueId = "MonitorEar3";
                    }
                    else if (featureDest.Values.ContainsKey("MonitorEar"))
                    {
                        bassValueId = "MonitorEar";
                    }
                    break;
                case "FocusEar3":
                    if (featureDest.Values.ContainsKey("FocusEar4"))
                    {
                        bassValueId = "FocusEar4";
                    }
                    else if (featureDest.Values.ContainsKey("FocusEar"))
                    {
                        bassValueId = "FocusEar";
                    }
                    break;
                case "FocusEar4":
                    if (featureDest.Values.ContainsKey("FocusEar3"))
                    {
                        bassValueId = "FocusEar3";
                    }
                    else if (featureDest.Values.ContainsKey("FocusEar"))
                    {
                        bassValueId = "FocusEar";
                    }
                    break;
            }

            if (String.IsNullOrEmpty(bassValueId))
            {
                if (featureDest.Values.ContainsKey("SoftSwitching"))
                {
                    bassValueId = "SoftSwitching";
                }
                else if (featureDest.Values.ContainsKey("Omni"))
                {
                    bassValueId = "Omni";
                }
            }
            if (!String.IsNullOrEmpty(bassValueId))
            {
                featureDest.Value = featureDest.Values[bassValueId];
            }
        }

        /// <summary>
        /// Pure lookup that swaps the 3 and 4 variants of MonitorEar and FocusEar. Every other ID,
        /// including the plain ones, gives an empty string.
        /// </summary>
        private string GetAlternativeBassValue(string featureValueId)
        {
            string bassValueId = string.Empty;
            switch (featureValueId)
            {
                case "MonitorEar3":
                    bassValueId = "MonitorEar4";
                    break;
                case "MonitorEar4":
                    bassValueId = "MonitorEar3";
                    break;
                case "FocusEar3":
                    bassValueId = "FocusEar4";
                    break;
                case "FocusEar4":
                    bassValueId = "FocusEar3";
                    break;
                default:
                    break;
            }
            return bassValueId;
        }

        /// <summary>
        /// A null value, such as an on/off feature that is not a FeatureValue, counts as
        /// non-binaural.
        /// </summary>
        private bool IsBassFeatureValue(FeatureValue featureValue)
        {
            return featureValue != null && featureValue.NeedsBinaural;
        }

        /// <summary>
        /// Same table as GetBassValueIdForOppositeSide, but driven by _TransferingOppositeSide.
        /// Opposite side maps MonitorEar and FocusEar variants to each other; same side keeps the
        /// source ID. Either way it returns empty when the destination already holds the result.
        /// SpatialHearingLite always maps to itself.
        /// </summary>
        private string GetBassValueIdForEnvironment(FeatureValue BassFeatureValueSrc, FeatureValue BassFeatureValueDest)
        {
            string ret = string.Empty;
            switch (BassFeatureValueSrc.FeatureValueId)
            {
                case "MonitorEar3":
                    if (_TransferingOppositeSide && BassFeatureValueDest.FeatureValueId != "FocusEar3")
                    { ret = "FocusEar3"; }
                    else if (!_TransferingOppositeSide && BassFeatureValueDest.FeatureValueId != "MonitorEar3")
                    { ret = "MonitorEar3"; }
                    break;
                case "MonitorEar4":
                    if (_TransferingOppositeSide && BassFeatureValueDest.FeatureValueId != "FocusEar4")
                    { ret = "FocusEar4"; }
                    else if (!_TransferingOppositeSide && BassFeatureValueDest.FeatureValueId != "MonitorEar4")
                    { ret = "MonitorEar4"; }
                    break;
                case "SpatialHearingLite":
                    ret = "SpatialHearingLite";
                    break;
                case "FocusEar3":
                    if (_TransferingOppositeSide && BassFeatureValueDest.FeatureValueId != "MonitorEar3")
                    { ret = "MonitorEar3"; }
                    else if (!_TransferingOppositeSide && BassFeatureValueDest.FeatureValueId != "FocusEar3")
                    { ret = "FocusEar3"; }
                    break;
                case "FocusEar4":
                    if (_TransferingOppositeSide && BassFeatureValueDest.FeatureValueId != "MonitorEar4")
                    { ret = "MonitorEar4"; }
                    else if (!_TransferingOppositeSide && BassFeatureValueDest.FeatureValueId != "FocusEar4")
                    { ret = "FocusEar4"; }
                    break;
                case "MonitorEar":
                    if (_TransferingOppositeSide && BassFeatureValueDest.FeatureValueId != "FocusEar")
                    { ret = "FocusEar"; }
                    else if (!_TransferingOppositeSide && BassFeatureValueDest.FeatureValueId != "MonitorEar")
                    { ret = "MonitorEar"; }
                    break;
                case "FocusEar":
                    if (_TransferingOppositeSide && BassFeatureValueDest.FeatureValueId != "MonitorEar")
                    { ret = "MonitorEar"; }
                    else if (!_TransferingOppositeSide && BassFeatureValueDest.FeatureValueId != "FocusEar")
                    { ret = "FocusEar"; }
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Creates a rule for the destination program's side only when the program has none. An
        /// existing rule is kept.
        /// </summary>
        private void CopyFittingRule(ProgramSlot slotDest)
        {
            if (slotDest.Program.FittingRule == null)
            {
                Logger.LogData("-----------------Program.FittingRule is null-------------------");
                slotDest.Program.FittingRule = _Session.FittingRuleManager.CreateFittingRule(slotDest.Program.Side);
            }
        }

        /// <summary>
        /// Gains are copied whole when the counts match or either side is empty. Otherwise they are
        /// reshaped by input level with GetAdjustedCurve. Satisfy start gains are aligned to the
        /// destination gain count only when satisfyEnabled is set. MPO is always copied.
        /// </summary>
        private void CopyGainsMPO(ProgramSlot slotSrc, ProgramSlot slotDest, Boolean satisfyEnabled)
        {
            if (slotDest.Program.Gains.Count == slotSrc.Program.Gains.Count ||
                slotDest.Program.Gains.Count == 0 ||
                slotSrc.Program.Gains.Count == 0
                )
            {
                // equal count - simple match, also assumes that Dev -> Dev and App -> App
                slotDest.Program.Gains = slotSrc.Program.Gains;
            }
            else
            {
                slotDest.Program.Gains = GetAdjustedCurve(slotDest.Program.Gains, slotSrc.Program.Gains);
            }

            if (satisfyEnabled)
            {
                // The destination's gain count is the target shape for the satisfy curves, so a
                // matching count means the source set can be used directly.
                if (slotDest.Program.Gains.Count == slotSrc.Program.SatisfyStartGains.Count)
                {
                    slotDest.Program.SatisfyStartGains = slotSrc.Program.SatisfyStartGains;
                }
                else if (slotSrc.Program.SatisfyStartGains.Any())
                {// src has one or two sat gains
                    // Example: the destination has 3 gain curves and the source 2 satisfy curves.
                    // The result is source[0], the destination's own middle gain curve, then
                    // source[1], with clones throughout. The median input level is then
                    // recomputed. A single source satisfy curve goes to GetAdjustedCurve instead.
                    if (slotDest.Program.Gains.Count > slotSrc.Program.SatisfyStartGains.Count &&
                        slotSrc.Program.SatisfyStartGains.Count > 1)
                    {
                        //app->dev, dest is aquadura // 3 will have to be added
                        Logger.LogData("-----------------Src has only 2 StartGain curves, adding 3rd-----------------");
                        var satGains = new CurveCollection();
                        satGains.Insert(0, slotSrc.Program.SatisfyStartGains[0].Clone());
                        satGains.Insert(1, slotDest.Program.Gains[1].Clone());
                        satGains.Insert(2, slotSrc.Program.SatisfyStartGains[1].Clone());
                        satGains.SetMedianInputLevel();
                        slotDest.Program.SatisfyStartGains = satGains;
                    }
                    else
                    {
                        slotDest.Program.SatisfyStartGains = GetAdjustedCurve(slotDest.Program.SatisfyStartGains, slotSrc.Program.SatisfyStartGains);
                    }
                }// else Nothing
                // The initial satisfy gains always mirror whatever start gains the destination
                // ended up with. If the source had none and counts differed, these are the
                // destination's existing start gains.
                slotDest.Program.SatisfyInitialStartGains = slotDest.Program.SatisfyStartGains;
            }
            slotDest.Program.MPO = slotSrc.Program.MPO;
        }

        /// <summary>
        /// Loop program slots of the destination for any programs which do not exist in the source and remove them
        /// </summary>
        private void RemoveEmptyPrograms(ActiveProduct apSrc, ActiveProduct apDest)
        {
            if (apSrc == null || apDest == null)
            {
                return;
            }
            // Remembers whether handling was already suspended and clears the flag only if this
            // method set it. A caller that suspended program handling keeps its suspension after
            // this returns.
            bool IsProgramHandlingSuspended = _Session.IsProgramHandlingSuspended;
            if (IsProgramHandlingSuspended == false)
            {
                _Session.IsProgramHandlingSuspended = true;
            }
            try
            {
                RemoveEmptyPrograms(apSrc.AvailablePrograms, apDest.AvailablePrograms);
                RemoveEmptyPrograms(apSrc.AccessoryPrograms, apDest.AccessoryPrograms);
            }
            finally
            {
                if (IsProgramHandlingSuspended == false)
                {
                    _Session.IsProgramHandlingSuspended = false;
                }
            }
        }

        /// <summary>
        /// Compares slots by index. A destination slot beyond the source's count is handled by its
        /// type: a "Magnet" auto program is emptied but keeps its slot, and an active non-auto slot
        /// is removed. Inactive and other auto slots stay.
        /// </summary>
        private void RemoveEmptyPrograms(ProgramSlots programSlotsSrc, ProgramSlots programSlotsDest)
        {
            if (programSlotsSrc == null || programSlotsDest == null)
            {
                return;
            }

            // Get highest program number that doesn't have an environment
            for (int iProgramNumber = programSlotsDest.Count() - 1; iProgramNumber >= 0; iProgramNumber--)
            {
                ProgramSlot slot = programSlotsDest[iProgramNumber];
                if (slot == null)
                {
                    continue;
                }
                if (programSlotsSrc.Count > iProgramNumber)
                {
                    // src has a slot at index iProgramNumber
                    ProgramSlot slot2 = programSlotsSrc[iProgramNumber];
                    // The program is cleared only when the destination has an environment and the
                    // source slot at the same index has none.
                    if (slot.CurrentEnvironment != null && slot2.CurrentEnvironment == null)
                    {
                        // Remove program if it doesn't have an environment
                        slot.SetProgram(null);
                    }
                }
                else
                {
                    if (slot.AutoProgramType == "Magnet")
                    {
                        slot.SetProgram(null);
                    }
                    else if (!slot.IsAutoProgram && slot.IsActive)
                    {// src programSlot doesn't exist 
                        programSlotsDest.Remove(slot);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a clone of the second argument, reshaped so it has curves at the same input
        /// levels as the first. Example: first 40,60,80 and second 40,80 give 40,80 cloned. The 60
        /// curve, cloned from the first, is inserted at index 1, giving 40,60,80.
        /// </summary>
        private CurveCollection GetAdjustedCurve(CurveCollection curveSrc, CurveCollection curvesdest)
        {
            var curve = curvesdest.Clone() as CurveCollection;
            if (curveSrc.Count > curvesdest.Count) // newcurve.Count > curve.Count => Add curves to transition curve
            {
                int index = 0;
                foreach (SysCurve sCurve in curveSrc)
                {
                    if (curvesdest.GetCurveByInputLevel(sCurve.SoundInputLevel) == null)
                    {
                        // The newCurve's input is missing in the transition curve - add it!
                        curve.Insert(index, sCurve.Clone());
                    }
                    index++;
                }
                curve.SetMedianInputLevel();
            }
            else // transitioncurve.Count >= newcurve.Count
            {
                // cull superfluous curves
                int index = 0;
                // Removal example: first has only 50, clone is 40,50,80. 40 is missing, so
                // RemoveAt(0) gives 50,80. 50 is found, so the index becomes 1. 80 is missing, so
                // RemoveAt(1) leaves 50. The index advances only on a kept curve so it stays
                // aligned with the shrinking clone.
                foreach (SysCurve sCurve in curvesdest)
                {
                    if (curveSrc.GetCurveByInputLevel(sCurve.SoundInputLevel) == null)
                    {
                        curve.RemoveAt(index);
                    }
                    else
                    {
                        index++;
                    }
                }
            }
            return curve;
        }

        /// <summary>
        /// Will transfer the value of feature on to the destination feature value
        /// </summary>
        private void CopyFeatureValue(Feature featureSrc, Feature featureDest)
        {
            // A FeatureValue is matched by ID in the destination's own value list, so the
            // destination receives its own instance. A value the destination does not offer is
            // only logged and the current value stays.
            FeatureValue sourceFeatureValue = featureSrc.Value as FeatureValue;
            if (sourceFeatureValue == null) // 'On Off'-Feature value
            {
                featureDest.Value = featureSrc.Value; // will not trigger rules/allowedvalues
                return;
            }
            if (featureDest.Values.ContainsKey(sourceFeatureValue.FeatureValueId))
            {
                featureDest.Value = featureDest.Values[sourceFeatureValue.FeatureValueId];
                return;
            }
            Logger.LogData("CopyFeatureValue: Not setting Value=" + featureSrc.Value + " on " + featureSrc.ID + " as it's not allowed on destination");
        }

        /// <summary>
        /// Write patient name to the side of the device or
        /// write empty patient name
        /// </summary>
        public void SetDevicePatientFirstName(EarSide side)
        {
            // Writes only to BLE instruments, and only when the name read from the device differs
            // from the session patient's first name. A first name of "-" is written as empty, and
            // the name passes ValidateAndReturnName before being sent.
            if (IsBLEDevice(side) && ReadDevicePatientFirstName(side) != _Session.Patient.FirstName)
            {
                string firstName = _Session.Patient.FirstName == "-" ? string.Empty : _Session.Patient.FirstName;
                // Validate first or convert the set value to valid ansi and return
                string newValue = ValidateAndReturnName(firstName);
                SetInstrumentFeature(side, BLE_FEATURE_ID_PATIENTNAME, newValue);
            }
        }

        /// <summary>
        /// False for BOTH_EARS, NO_EARS, or a side with no instrument object. Otherwise the
        /// instrument decides.
        /// </summary>
        public bool IsBLEDevice(EarSide side)
        {
            bool ret = false;
            if (side != EarSide.BOTH_EARS && side != EarSide.NO_EARS)
            {
                IRatatoskProduct instrumentObjcet = GetInstrumentObject(side);
                if (instrumentObjcet != null)
                {
                    ret = instrumentObjcet.IsBLEDevice();
                }
            }
            return ret;
        }

        /// <summary>
        /// Non-BLE sides are skipped. An unrecognised session brand code makes ConvertBrandName
        /// write an empty string.
        /// </summary>
        public void SetMFIBrandName(EarSide side)
        {
            if (!IsBLEDevice(side))
            {
                return;
            }
            SetInstrumentFeature(side, BLE_FEATURE_ID_BRAND, ConvertBrandName());
        }

        /// <summary>
        /// Writes the active product's ProductStore name, or an empty string when the side has no
        /// active product or store.
        /// </summary>
        public void SetMFIProductModelName(EarSide side)
        {
            if (!IsBLEDevice(side))
            {
                return;
            }
            SetInstrumentFeature(side, BLE_FEATURE_ID_MODELNAME, GetSideProductModelName(side));
        }

        private string ConvertBrandName()
        {
            string toBrandName = string.Empty;
            // The brand code is upper-cased first, so the match ignores case.
            switch (_Session.Brand.ToUpper())
            {
                case "RS":
                    toBrandName = BLE_BRAND_FRIENDLY_NAME_RS;
                    break;
                case "BT":
                    toBrandName = BLE_BRAND_FRIENDLY_NAME_BT;
                    break;
                case "IN":
                    toBrandName = BLE_BRAND_FRIENDLY_NAME_IN;
                    break;
                case "DV":
                    toBrandName = BLE_BRAND_FRIENDLY_NAME_DV;
                    break;
            }
            return toBrandName;
        }

        private string GetSideProductModelName(EarSide side)
        {
            string modelName = string.Empty;
            ActiveProduct activeProduct = _Session.GetActiveProduct(side);
            if (activeProduct != null && activeProduct.ProductStore != null)
            {
                modelName = activeProduct.ProductStore.ProductName;
            }
            return modelName;
        }

        /// <summary>
        /// Stores whole seconds since 1970-01-01 UTC, rounded to the nearest second by
        /// Convert.ToInt32, in the field, despite its milliseconds name.
        /// </summary>
        private void InitializeAssistAppSaveTimeStamp()
        {
            var dt = new DateTime(1970, 01, 01, 0, 0, 0, DateTimeKind.Utc);
            TimeSpan span = (DateTime.UtcNow - dt);
            _AssistAppSaveTimeStampInMilliSeconds = Convert.ToInt32(span.TotalSeconds);
        }
    }
}
