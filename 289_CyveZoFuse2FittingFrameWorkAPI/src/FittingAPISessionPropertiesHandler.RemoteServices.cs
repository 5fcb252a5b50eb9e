/*
 * Answers per-ear queries about a fitting session and manages its remote fine-tuning and
 * firmware-update state, mostly by delegating to Session, DeviceSession, ConnectionValidation and
 * the handlers it holds. Per-ear methods act on Left or Right; given Both or None, some return
 * null or None, some combine both ears, and some fall back to a single ear. A remote service
 * request comes in through LaunchRemoteServiceRequest, which stores it on the patient and passes
 * each setting to SetAppSettingsToDomain to add gain offsets and flag requested feature values.
 * ApplyAppSettingsToSession later writes those gains and flagged features to the instrument, and
 * ClearRemoteServiceRequest undoes the offsets and flags. The per-ear fitting block caches and
 * session tokens are also read and written here.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    partial class FittingAPISessionPropertiesHandler : FittingAPIBase, IFittingAPISessionPropertiesHandler
    {
        #region FittingAPISessionPropertiesHandler Methods
        /// <summary>
        /// Returns true if either ear reports a monaural read from a binaurally paired device; the
        /// right ear is queried only when the left returns false, so one or two calls are awaited.
        /// </summary>
        public async Task<bool> IsMonauralReadFromBinaurallyPairedDevice()
        {
            bool isMonaural = await ConnectionValidation.IsMonauralReadFromBinaurallyPairedDevice(EarSide.Left);
            if (!isMonaural)
            {
                isMonaural = await ConnectionValidation.IsMonauralReadFromBinaurallyPairedDevice(EarSide.Right);
            }
            return isMonaural;
        }

        /// <summary>
        /// Rebuilds a binaural session from one freshly read ear, and does nothing unless freshSide
        /// is a single ear and the session is binaural. The target rule, coupler type and stimulus
        /// type are captured before the reset because the reset to initial fit replaces them. They
        /// are restored before targets are regenerated, so the regeneration runs with the earlier
        /// choices.
        /// </summary>
        public async Task SynchronizeBinauralSessionAsync(EarSide freshSide)
        {
            if (freshSide.IsMonaural() && Session.IsBinaural)
            {
                RulePrefValue rulePreference = Session.TargetRule;
                var couplerType = CouplerType;
                var stim = StimulusType;

                await ResetToInitialFitAsync(freshSide, null, false).ConfigureAwait(false);

                Session.TargetRule = rulePreference;
                CouplerType = couplerType;
                //Because we've reset to initial fit, we need to restore the stimulus and couplertype we had before
                await SetStimulusType(stim);

                // Targets are regenerated twice, first with an extra true argument and then
                // without it, before any program is recalculated.
                await ReGenerateTargetsAsync(freshSide, true, true).ConfigureAwait(false);

                await ReGenerateTargetsAsync(freshSide, true).ConfigureAwait(false);

                // Program recalculation comes last, after both target regenerations;
                // ProgramsHandler is asserted non-null here.
                await ProgramsHandler!.ReCalculateAllPrograms(freshSide, true).ConfigureAwait(false);
            }
        }
        #endregion

        #region FittingAPIBase Methods
        /// <summary>
        /// True when at least one ear has an active product.
        /// </summary>
        public bool HasValidFittedProduct()
        {
            return Session.RightActiveProduct != null || Session.LeftActiveProduct != null;
        }

        /// <summary>
        /// Null when no info-space storage exists for the side, through the null-conditional
        /// access.
        /// </summary>
        public IAudiogram? GetDeviceInfoSpaceAudiogram(EarSide side)
        {
            var infoStore = DeviceInfoSpace.GetInfoSpaceDataStorage(side);
            return infoStore?.Audiogram;
        }

        public DateTimeOffset? GetHITimestamp(EarSide side)
        {
            return Session.GetHITimestamp(side);
        }
        /// <summary>
        /// A single host-level timestamp, not split per ear like GetHITimestamp.
        /// </summary>
        public DateTimeOffset? GetHostTimestamp()
        {
            return Session.TimestampHostData;
        }

        public RemoteServiceRequestModel GetRemoteServiceRequestModel()
        {
            // Returns null when there is no patient.
            return Patient?.RemoteServiceRequest;
        }

        /// <summary>
        /// These reflect only the session; the Allowed methods below also require patient
        /// permission and a modifiable session.
        /// </summary>
        public bool IsRftServiceEnabled() => Session.IsRftServiceEnabled();
        public bool IsRfuServiceEnabled() => Session.IsRfuServiceEnabled();

        /// <summary>
        /// Allowed only when the service is enabled, the patient has remote fine tuning set to
        /// true, and the session can be modified. A null patient or a flag that is not true gives
        /// false.
        /// </summary>
        public bool IsRftServiceAllowed()
        {
            if (IsRftServiceEnabled())
            {
                if (Session.Patient?.AllowRemoteFineTuning == true)
                    return CanModifySession;
            }

            return false;
        }

        /// <summary>
        /// Same three checks as IsRftServiceAllowed, using the patient's remote firmware update
        /// permission instead.
        /// </summary>
        public bool IsRfuServiceAllowed()
        {
            if (IsRfuServiceEnabled())
            {
                if (Session.Patient?.AllowRemoteFirmwareUpdate == true)
                    return CanModifySession;
            }

            return false;
        }

        /// <summary>
        /// Initial status comes from a boolean preference read by key.
        /// </summary>
        public bool PatientFineTuneInitialStatus()
        {
            return _PreferenceService.GetValue<bool>("PatientFineTuneInitialStatus");
        }

        public bool PatientFirmwareUpdateInitialStatus()
        {
            return _PreferenceService.GetValue<bool>("PatientFirmwareUpdateInitialStatus");
        }

        /// <summary>
        /// Marks the session as in RFT, stores the model on the patient, applies each non-null
        /// setting to the ear named in that setting, and then raises the launched event with the
        /// model. With a null model the flag is still set, the stored request becomes null and the
        /// event is raised with null.
        /// </summary>
        public void LaunchRemoteServiceRequest(RemoteServiceRequestModel model)
        {
            Session.IsRFTInSession = true;

            Session.Patient.RemoteServiceRequest = model;

            // The list is built before iterating. SetAppSettingsToDomain ignores settings whose
            // side is not a single ear.
            model?.Settings?.ToList()?.ForEach(setting => {
                if (setting != null) SetAppSettingsToDomain(setting.Side, setting); 
            });
            
            EventHandler.RaiseRemoteServiceRequestLaunched(this, model);
        }

        /// <summary>
        /// Reverses LaunchRemoteServiceRequest. The RFT flag is always cleared. Offsets and flags
        /// are removed per setting, the request is dropped and the event is raised with null only
        /// when a request is stored, so a second call raises no event.
        /// </summary>
        public void ClearRemoteServiceRequest()
        {
            Session.IsRFTInSession = false;
            if (Session.Patient.RemoteServiceRequest != null)
            {
                Session.Patient.RemoteServiceRequest?.Settings?.ToList()?.ForEach(setting => 
                {
                    if (setting != null) RemoveAppSettingsFromDomain(setting.Side, setting);
                });

                Session.Patient.RemoteServiceRequest = null;
                EventHandler.RaiseRemoteServiceRequestLaunched(this, null);
            }

        }
        public EarSide GetConnectedSide()
        {
            return DeviceConnect.ConnectedSide;
        }
        /// <summary>
        /// In a CROS fitting where the handler already proposes a single ear, this sets the Rx/Tx
        /// modes for both sides as a side effect and returns that ear. Otherwise both products must
        /// have a mode other than Off, with a missing product counted as Off. In that case Right is
        /// returned when the right product is Receiver, Left for any other right mode, and None
        /// when either side is Off.
        /// </summary>
        public EarSide GetCrosTxSide()
        {
            var proposedSide = CrosBiCrosHandler.TxSide;
            if (Session.FittingType == FittingTypes.CROS && proposedSide.IsMonaural())
            {
                CrosBiCrosHandler.SetCrosModeForRxTxSides();
                return proposedSide;
            }
            var result = EarSide.None;
            if ((RightActiveProduct?.CrosBiCrosMode ?? CrosBiCrosModes.Off) != CrosBiCrosModes.Off && (LeftActiveProduct?.CrosBiCrosMode ?? CrosBiCrosModes.Off) != CrosBiCrosModes.Off)
            {
                result = RightActiveProduct!.CrosBiCrosMode == CrosBiCrosModes.Receiver ? EarSide.Right : EarSide.Left;
            }
            return result;
        }
        /// <summary>
        /// The result depends only on the active product side and the connected side, combined
        /// through ReturnExcluding.
        /// </summary>
        public EarSide GetSimulatedSide()
        {
            EarSide activeSide = GetActiveProductSide();
            EarSide connectedSide = GetConnectedSide();

            return activeSide.ReturnExcluding(connectedSide);
        }

        /// <summary>
        /// Null for Both or None, and for an ear whose cache has not been set.
        /// </summary>
        public byte[]? GetFittingBlock(EarSide side)
        {
            byte[]? result = null;

            if (side.IsMonaural())
            {
                result = side == EarSide.Right ? RightFittingBlockCache : LeftFittingBlockCache;
            }

            return result;
        }

        /// <summary>
        /// Both and None are ignored, so only a single ear's cache is ever written.
        /// </summary>
        internal void SetFittingBlockCache(EarSide side, byte[] fittingBlock)
        {
            if (side.IsMonaural())
            {
                if (side == EarSide.Right)
                {
                    RightFittingBlockCache = fittingBlock;
                }
                else
                {
                    LeftFittingBlockCache = fittingBlock;
                }
            }
        }

        /// <summary>
        /// Given Both or None, this uses Right when a right product exists and Left otherwise. A
        /// zero from the device session triggers a fallback to the host timestamp converted to
        /// uint, or 0 when the handler or timestamp is missing. Example: device returns 0 and a
        /// host timestamp is present, so the result is that timestamp's ToUInt32 value. Both values
        /// are logged.
        /// </summary>
        public uint GetLastFittedId(EarSide side)
        {
            uint lastFittedId = 0;

            if (!side.IsMonaural())
            {
                side = this.RightActiveProduct != null ? EarSide.Right : EarSide.Left;
            }

            lastFittedId = DeviceSession.GetLastFittedId(side);
            CyveZoLogger.Instance.Log($"LastFittedId {side.ToString()}: {lastFittedId}", Category.Info);
            if (lastFittedId == 0)
            {
                lastFittedId = (uint)(HostHandler?.TimestampHostData?.ToUInt32() ?? 0);
                CyveZoLogger.Instance.Log($"Host LastFittedId {side.ToString()}: {lastFittedId}", Category.Info);
            }
            

            return lastFittedId;
        }

        /// <summary>
        /// Null for Both or None; otherwise the session's token for that ear, which may itself be
        /// null.
        /// </summary>
        public FittingSessionToken? GetSessionAuthenticationToken(EarSide side)
        {
            FittingSessionToken? result = null;

            if (side.IsMonaural())
            {
                result = side == EarSide.Right ? this.Session.RightSessionAuthenticationKey : this.Session.LeftSessionAuthenticationKey;
            }

            return result;
        }

        /// <summary>
        /// Both and None are ignored, so clearing both tokens needs one call per ear.
        /// </summary>
        public void ClearFittingSessionToken(EarSide side)
        {
            if (side.IsMonaural())
            {
                if (side == EarSide.Right)
                {
                    this.Session.RightSessionAuthenticationKey = null;
                }
                else
                {
                    this.Session.LeftSessionAuthenticationKey = null;
                }
            }
        }

        /// <summary>
        /// For Both or None, each ear is evaluated recursively and the restriction flags are ORed,
        /// so a restriction on either ear appears in the result. Example: Right gives None and Left
        /// gives a restriction X, so the result is X. A single ear delegates to the session.
        /// </summary>
        public RftRestriction CanMakeRemoteFineTuningSession(EarSide side)
        {
            RftRestriction rftRestriction = RftRestriction.None;
            if (!side.IsMonaural())
            {
                rftRestriction = CanMakeRemoteFineTuningSession(EarSide.Right) | CanMakeRemoteFineTuningSession(EarSide.Left);
            }
            else
            {
                rftRestriction = Session.CanMakeRemoteFineTuningSession(side);
            }

            return rftRestriction;
        }

        /// <summary>
        /// Same result as CanMakeRemoteFineTuningSession for the active product side.
        /// </summary>
        public RftRestriction GetRemoteFineTuningRestriction()
        {
            EarSide side = GetActiveProductSide();
            RftRestriction rftRestriction = RftRestriction.None;

            if (!side.IsMonaural())
            {
                rftRestriction = CanMakeRemoteFineTuningSession(EarSide.Right) | CanMakeRemoteFineTuningSession(EarSide.Left);
            }
            else
            {
                rftRestriction = Session.CanMakeRemoteFineTuningSession(side);
            }

            return rftRestriction;
        }

        public bool CurrentSessionHasRFTRestriction()
        {
            EarSide side = GetActiveProductSide();
            
            // Short-circuit order matters: CanSaveFittingToCloud and the restriction check run
            // only in RemoteFineTuning mode.
            return this.Mode == FittingMode.RemoteFineTuning && CanSaveFittingToCloud() && CanMakeRemoteFineTuningSession(side) != RftRestriction.None;
        }

        /// <summary>
        /// True when any available program on that ear holds at least one app gain offset. False
        /// for Both, None, or when there is no active product.
        /// </summary>
        public bool HasRftSettingsAppliedToSession(EarSide side)
        {
            var hasRftSettings = false;
            if (side.IsMonaural())
            {
                if (Session.GetActiveProduct(side) is ActiveProduct product)
                {
                    hasRftSettings = product.AvailablePrograms
                        .Any(p => p.GainsOffsetsFromApp != null && p.GainsOffsetsFromApp.Count > 0);
                }
            }

            return hasRftSettings;
        }

        /// <summary>
        /// Merges one ear's app settings into the domain model without writing to the instrument;
        /// ApplyAppSettingsToSession does that later. It is ignored unless the side is a single ear
        /// that matches the setting's side, an active product exists and programs are present.
        /// Programs are matched by index and unmatched ones are skipped. Each matched program gets
        /// the app offsets added to its saved gain before its features are processed.
        /// </summary>
        public void SetAppSettingsToDomain(EarSide side, IRemoteSettingModel? appsetting)
        {
            if (side.IsMonaural() && appsetting != null && appsetting.Side == side)
            {
                if (Session.GetActiveProduct(side) is ActiveProduct product && appsetting.Programs != null)
                {
                    // Read once, outside the loops, because it decides the fallback lookup for
                    // every feature.
                    var supportsDooku1OrNewer = this.SupportsDooku1OrNewer;

                    foreach (var programdata in appsetting.Programs)
                    {
                        if (product.AvailablePrograms.FirstOrDefault(p => p.ProgramIndex == programdata.ProgramIndex) is IProgram program)
                        {
                            program.AddAppOffsetsToSavedGain(programdata.GainOffsets);

                            foreach (var featureData in programdata.Features)
                            {
                                Feature? currentFeature = program.Features.FirstOrDefault(f => f.RatatoskID == featureData.FeatureId);
                                CyveZoLogger.Instance.Log($"RSRData:: SetAppSettingsToDomain: program :{program.ProgramIndex}, App Feature Ratatosk Id = {featureData.FeatureId}", Category.Info);
                                // Only when the direct Ratatosk ID lookup finds nothing, the two
                                // recipe IDs handled by GetRemappedDooku1Feature are tried
                                // instead.
                                if (currentFeature is null && supportsDooku1OrNewer)
                                {
                                    currentFeature = GetRemappedDooku1Feature(program, featureData);
                                }

                                if (currentFeature?.FeatureValues is not null)
                                {
                                    CyveZoLogger.Instance.Log($"RSRData:: SetAppSettingsToDomain: program :{program.ProgramIndex}, Feature = {currentFeature},", Category.Info);

                                    // first check if the value needs to be re-mapped
                                    string value = GetRemappedFeatureValue(side, featureData);

                                    // The remapped app value is matched against each value's
                                    // Ratatosk ID; when nothing matches, or the feature has no
                                    // current value, only a diagnostic entry is logged.
                                    FeatureValue? featureValue = currentFeature.FeatureValues.FirstOrDefault(fv => fv.RatatoskID == value);
                                    FeatureValue? currentFeatureValue = currentFeature?.FeatureValue as FeatureValue;
                                    if (featureValue != null && currentFeatureValue != null)
                                    {
                                        CyveZoLogger.Instance.Log($"RSRData:: SetAppSettingsToDomain: program :{program.ProgramIndex}, App mapped featureValue = {featureValue}, App mapped featureValue.RatatoskID = {featureValue.RatatoskID}, currentFeatureValue = {currentFeatureValue.FeatureValueId}", Category.Info);

                                        // A value equal to the current one is left as it is rather
                                        // than set false, so a flag from an earlier request stays
                                        // set until it is removed or applied with clearing.
                                        if (featureValue.RatatoskID != currentFeatureValue.RatatoskID)
                                            featureValue.IsAppRequestedForRFT = true;

                                        CyveZoLogger.Instance.Log($"RSRData:: SetAppSettingsToDomain: IsAppRequestedForRFT :{featureValue.IsAppRequestedForRFT}", Category.Info);
                                    }
                                    else
                                        CyveZoLogger.Instance.Log($"RSRData:: SetAppSettingsToDomain: Feature value is null for feature " + currentFeature.FeatureID, Category.Diagnostic);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts a NaturalSound app value, where the feature ID is compared case-insensitively,
        /// into the value used for one ear. The suffix for this ear is stripped, and a value
        /// carrying the other ear's suffix becomes empty. Example: Left with "Brook-Left" gives
        /// "Brook", and Left with "Brook-Right" gives an empty string. Other features, unlisted
        /// values and Both or None sides are passed through unchanged.
        /// </summary>
        private string GetRemappedFeatureValue(EarSide side, IFeatureModel featureData)
        {
            var mappedValue = featureData?.Value;
            if (string.Compare(featureData?.FeatureId, "TSG.NaturalSound", StringComparison.OrdinalIgnoreCase) == 0)
            {
                if (side == EarSide.Left)
                {
                    switch (featureData.Value)
                    {
                        case "Beach waves on rock-Left":
                            mappedValue = "Beach waves on rock";
                            break;
                        case "Brook-Left":
                            mappedValue = "Brook";
                            break;
                        case "Idyllic beach-Left":
                            mappedValue = "Idyllic beach";
                            break;
                        case "Ocean surf-Left":
                            mappedValue = "Ocean surf";
                            break;
                        case "Ocean waves-Left":
                            mappedValue = "Ocean waves";
                            break;
                        case "Ocean waves on shore-Left":
                            mappedValue = "Ocean waves on shore";
                            break;
                        case "Ocean surf-Right":
                        case "Beach waves on rock-Right":
                        case "Brook-Right":
                        case "Idyllic beach-Right":
                        case "Ocean waves-Right":
                        case "Ocean waves on shore-Right":
                            mappedValue = string.Empty;
                            break;
                    }
                }

                if (side == EarSide.Right)
                {
                    switch (featureData.Value)
                    {
                        case "Beach waves on rock-Right":
                            mappedValue = "Beach waves on rock";
                            break;
                        case "Brook-Right":
                            mappedValue = "Brook";
                            break;
                        case "Idyllic beach-Right":
                            mappedValue = "Idyllic beach";
                            break;
                        case "Ocean surf-Right":
                            mappedValue = "Ocean surf";
                            break;
                        case "Ocean waves-Right":
                            mappedValue = "Ocean waves";
                            break;
                        case "Ocean waves on shore-Right":
                            mappedValue = "Ocean waves on shore";
                            break;
                        case "Ocean waves on shore-Left":
                        case "Ocean waves-Left":
                        case "Beach waves on rock-Left":
                        case "Brook-Left":
                        case "Idyllic beach-Left":
                        case "Ocean surf-Left":
                            mappedValue = string.Empty;
                            break;
                    }
                }
            }

            return mappedValue;
        }

        /// <summary>
        /// Sets the active product's tube value by exact, case-sensitive match of the given text
        /// against tube value names loaded for the product's current device config. It is a no-op
        /// for a non-single side, a null or empty string, no active product, no tube feature, no
        /// values, or no matching name.
        /// </summary>
        internal void SetActiveProductTubeValue(EarSide side, string? tubeLengthString)
        {
            if (!side.IsMonaural() || string.IsNullOrEmpty(tubeLengthString))
            {
                return;
            }
            var product = Session.GetActiveProduct(side) as IActiveProduct;
            if (product != null)
            {
                var features = this.Session.ConfigMan.LoadPhysicalPropertyFeatures(side, product.ProductStore as CyveZo.Fuse3.DomainSupport.Product, product.ProductStore.CurrentDeviceConfig);
                var tubeFeature = features?.FirstOrDefault(f => f.FeatureID == "JALLERIX.TubeSize") as TubeFeature;
                if (tubeFeature?.FeatureValues != null && tubeFeature.FeatureValues.Count > 0)
                {
                    var newTubeFeatureValue = tubeFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueName?.OriginalString == tubeLengthString) as TubeFeatureValue;
                    if (newTubeFeatureValue != null)
                    {
                        product.TubeFeatureValue = newTubeFeatureValue;
                    }
                }
            }
        }

        /// <summary>
        /// Maps the two recipe feature IDs onto the wind and impulse noise reduction Ratatosk IDs
        /// and looks that feature up in the program. It returns null for any other ID, a null
        /// program or feature list, or null feature data.
        /// </summary>
        private Feature? GetRemappedDooku1Feature(IProgram? program, IFeatureModel featureData)
        {
            if (program?.Features is null || featureData is null)
            {
                return null;
            }

            Feature? currentFeature = null;
            string ratatoskId = featureData.FeatureId == "WindNoiseReductionModeRecipe" ? RatatoskId_WindNoiseReduction
                : featureData.FeatureId == "ImpulseNoiseReductionModeRecipe" ? RatatoskId_ImpulseNoiseReduction
                : string.Empty;

            if (!string.IsNullOrEmpty(ratatoskId))
            {
                currentFeature = program.Features.FirstOrDefault(f => f.RatatoskID == ratatoskId);
            }

            return currentFeature;
        }

        /// <summary>
        /// Mirrors SetAppSettingsToDomain: each matched program has its app offsets removed from
        /// saved gain, and flags are cleared on values that match the remapped app value. Unlike
        /// the setter, the flag is cleared whether or not the value differs from the current one. A
        /// program here must be a Program, not just an IProgram.
        /// </summary>
        private void RemoveAppSettingsFromDomain(EarSide side, IRemoteSettingModel appsetting)
        {
            if (side.IsMonaural() && appsetting != null && appsetting.Side == side)
            {
                if (Session.GetActiveProduct(side) is ActiveProduct product && appsetting.Programs != null)
                {
                    var supportsDooku1OrNewer = this.SupportsDooku1OrNewer;

                    foreach (var programdata in appsetting.Programs)
                    {
                        if (product.AvailablePrograms.FirstOrDefault(p => p.ProgramIndex == programdata.ProgramIndex) is Program program)
                        {
                            // Takes no argument, so the removal does not depend on the offsets
                            // carried by this request.
                            program.RemoveAppOffsetsFromSavedGain();

                            foreach (var featureData in programdata.Features)
                            {
                                Feature? currentFeature = program.Features.FirstOrDefault(f => f.RatatoskID == featureData.FeatureId);
                                if (currentFeature is null && supportsDooku1OrNewer)
                                {
                                    currentFeature = GetRemappedDooku1Feature(program, featureData);
                                }

                                if (currentFeature?.FeatureValues is not null)
                                {
                                    // The app value is matched here with the same per-ear remapping
                                    // done when flags are set, so a NaturalSound value carrying a
                                    // side suffix clears the flag it set.
                                    string value = GetRemappedFeatureValue(side, featureData);
                                    FeatureValue? featureValue = currentFeature?.FeatureValues.FirstOrDefault(fv => fv.RatatoskID == value);
                                    if (featureValue != null)
                                        featureValue.IsAppRequestedForRFT = false;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes stored app settings for one ear to the instrument, awaiting each program and
        /// feature in turn. For each program that has app gains, its Gains is replaced from those
        /// gains and then written. Then, for each feature, its flagged value is set on that
        /// program. With clearAppSettings, app gains, offsets and flags are cleared afterwards;
        /// otherwise they stay so the same settings can be applied again.
        /// </summary>
        public async Task ApplyAppSettingsToSession(EarSide side, bool clearAppSettings = true)
        {
            if (side.IsMonaural())
            {
                if(Session.GetActiveProduct(side) is ActiveProduct product)
                {
                    foreach (var program in product.AvailablePrograms)
                    {
                        if (program.GainsFromApp != null && program.GainsFromApp.Count > 0)
                        {
                            // Gains is assigned before SetProgramGainToInstrument, so the write
                            // sends the app gains.
                            program.Gains = Utils.Clone(program.GainsFromApp) as CurveCollection;
                            await this.ProgramsHandler.SetProgramGainToInstrument(program);
                            if (clearAppSettings)
                            {
                                program.GainsFromApp.Clear();
                                program.GainsOffsetsFromApp.Clear();
                            }
                        }

                        foreach (var feature in program.Features)
                        {
                            if (feature.FeatureValues != null && feature.FeatureValues.Count > 0)
                            {
                                // Only the first flagged value of each feature is applied; any
                                // others stay flagged.
                                FeatureValue? featureValue = feature.FeatureValues.FirstOrDefault(fv => fv.IsAppRequestedForRFT);
                                if (featureValue != null)
                                {
                                    await FeaturesHandler.SetFeatureOnProgram(side, program.ProgramIndex, feature.FeatureID, featureValue.RatatoskID, true);
                                    // False when clearing; otherwise the flag stays true.
                                    featureValue.IsAppRequestedForRFT = !clearAppSettings;
                                }
                            }
                        }
                    }
                }
            }
        }

        public IUIDeviceImagePaths? GetDeviceImagePaths(EarSide side)
        {
            // Null when the ear has no active product or that product has no store.
            var product = this.Session.GetActiveProduct(side)?.ProductStore;
            if (product == null)
            {
                return null;
            }

            return product.GetDeviceImagePaths(side);
        }

        public IList<IButtonPositions>? GetButtonPositions(EarSide side)
        {
            // Null when the ear has no active product or store; the positions come from the
            // product store.
            var product = this.Session.GetActiveProduct(side)?.ProductStore;
            if (product == null)
            {
                return null;
            }
            return product.GetButtonPositions();
        }

        /// <summary>
        /// Removes the fitting for both ears and clears session data and the warning flag before
        /// the base reset runs, so the base reset sees the emptied state.
        /// </summary>
        public override async Task Reset()
        {
            await RemoveFittingForSideAsync(EarSide.Both, false, true, true);
            ClearSessionData();
            WasTsg70dbWarningShown = false;
            await base.Reset();
        }

        #endregion
    }
}
