using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.DeviceAccessLayer;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse2.HostData;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UndoRedoService.Interfaces;

using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.FittingRules.Interfaces;
using IProgram = CyveZo.Fuse2.Domain.Interfaces.IProgram;
using IActiveProduct = CyveZo.Fuse2.Domain.Interfaces.IActiveProduct;
using ActiveProduct = CyveZo.Fuse2.Domain.ActiveProduct;
using Program = CyveZo.Fuse2.Domain.Program;
using DRANOZA.Fitting.Preferences;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// FittingAPI handles fitting object orchestration
    /// and the fitting logic layer for Fuse
    /// </summary>
    internal partial class FittingAPISessionPropertiesHandler : FittingAPIBase, IFittingAPISessionPropertiesHandler
    {
        #region Public Properties

        /// <summary>
        /// Okay, this doesn't really belong here as it deals with TSG, but PMs can't seem to make up their minds on how
        /// to deal with the restricted trials in silence for TSG feature, so please
        /// bear with me for now...
        /// </summary>
        public bool IsTsgEnabled(EarSide side)
        {
            var enabled = false;
            if (side.IsBinaural())
            {
                // For a binaural side the result is true if either ear has TSG on in any program.
                enabled = IsTsgEnabled(EarSide.Left) || IsTsgEnabled(EarSide.Right);
            }
            else if (side.IsMonaural())
            {
                IActiveProduct ap = (side == EarSide.Right) ? RightActiveProduct : LeftActiveProduct;
                // With no live active product, a legacy fitting falls back to the temporary
                // session product from transferred settings. Without that, legacy data would
                // always read as disabled.
                if (ap == null && HostHandler.HasLegacyFittingData)
                {
                    ap = FittingFramework.TransferSettings?.GetTempSessionProduct(side);
                }
                // A null product, or one with no programs, gives false.
                enabled = ap?.AllPrograms.Any(p => IsTsgEnabled(p)) == true;
            }
            return enabled;
        }
        
        private async Task TurnOffTsg(EarSide side)
        {
            if (side.IsBinaural())
            {
                // Left then right, each awaited in turn. A side without an active product is
                // skipped without error.
                await TurnOffTsg(EarSide.Left);
                await TurnOffTsg(EarSide.Right);
            }
            else if (side.IsMonaural() && GetActiveProduct(side) != null)
            {
                // Dont pass env to look for so NoiseTracker gets turned off no mater which env the user is in at the time
                await FeaturesHandler.SetFeatureOnAllPrograms(side, "TSG.Enabled", false, false);
                await FeaturesHandler.SetFeatureOnAllPrograms(side, "TSG.NoiseLevel", 0, false);
            }
        }

        public async Task<bool> ApplyTsgRestrictions()
        {
            bool applied = false;
            // Restrictions apply only when IsTsgRestricted reports true for null arguments. Each
            // ear is checked and turned off on its own, and the result is true if either was
            // changed.
            if (IsTsgRestricted(null, null)) //NR V2 Restricted in silence
            {
                if (IsTsgEnabled(EarSide.Left))
                {
                    await TurnOffTsg(EarSide.Left);
                    applied = true;
                }
                if (IsTsgEnabled(EarSide.Right))
                {
                    await TurnOffTsg(EarSide.Right);
                    applied = true;
                }
            }
            return applied;
        }

        /// <summary>
        /// once fused we want to make sure the TSG values are the same for the left and the right
        /// </summary>
        public async Task SyncTsgIfNeeded()
        {
            // Syncing only runs for binaural sessions on Dooku1-or-newer platforms. Monaural
            // sessions and older platforms are left untouched.
            if (IsBinaural && SupportsDooku1OrNewer)
            {
                // If there is no left active product this is null, and ForEachAsync is then called
                // on a null sequence.
                var leftPrograms = LeftActiveProduct?.AllPrograms;
                // Programs are awaited one after another, so the feature writes for each program
                // index go out in order.
                await leftPrograms.ForEachAsync(async leftProgram => // this technically makes no sense to iterate over an Iprogram but its the fuse2 domain :(
                {
                    if (leftProgram != null)
                    {
                        var pi = leftProgram.ProgramIndex;
                        var rightProgram = RightActiveProduct?.AllPrograms?.FirstOrDefault(p => p.ProgramIndex == pi);
                        if (rightProgram != null)
                        {
                            var isLeftTsgEnabled = IsTsgEnabled(leftProgram);
                            var leftNoiseLevel = TsgNoiseLevel(leftProgram);
                            var isLeftValid = isLeftTsgEnabled && leftNoiseLevel > 0;
                            var isRightTsgEnabled = IsTsgEnabled(rightProgram);
                            var rightNoiseLevel = TsgNoiseLevel(rightProgram);
                            var isRightValid = isRightTsgEnabled && rightNoiseLevel > 0;

                            // Valid means TSG enabled with a noise level above zero. Only this
                            // pairwise state is compared; programs without a matching right-side
                            // program index are skipped.
                            if (isLeftValid != isRightValid) //only one side is valid we need to turn off the other
                            {
                                var disabled = isLeftValid ? EarSide.Right : EarSide.Left; // reverse it: if LEFT is valid and RIGHT is disabled...
                                // When exactly one side is valid, the other side's program gets
                                // TSG.Enabled set to true and its noise level zeroed, which leaves
                                // that side no longer valid.
                                await FeaturesHandler.SetFeatureOnProgram(disabled, pi, "TSG.Enabled", true, false);// intentionally reversing this due to app bug
                                await FeaturesHandler.SetFeatureOnProgram(disabled, pi, "TSG.NoiseLevel", 0, false);
                            }
                            else if (!isLeftValid)
                            {
                                // Left enabled causes a write of Enabled = true to the right side,
                                // and right enabled causes the same write to the left, so the
                                // flags are crossed between sides.
                                if (isLeftTsgEnabled)
                                {
                                    await FeaturesHandler.SetFeatureOnProgram(EarSide.Right, pi, "TSG.Enabled", true, false);
                                }
                                // A nonzero noise level is zeroed on the side where it was found,
                                // so neither side keeps a level while the pair is invalid.
                                if (rightNoiseLevel > 0)
                                {
                                    await FeaturesHandler.SetFeatureOnProgram(EarSide.Right,
                                        pi, "TSG.NoiseLevel", 0, false);
                                }
                                if (isRightTsgEnabled)
                                {
                                    await FeaturesHandler.SetFeatureOnProgram(EarSide.Left, pi, "TSG.Enabled", true, false);
                                }
                                if (leftNoiseLevel > 0)
                                {
                                    await FeaturesHandler.SetFeatureOnProgram(EarSide.Left, pi, "TSG.NoiseLevel", 0, false);
                                }
                            }
                        }
                    }
                });
            }
        }

        /// <summary>
        /// gets the firmware version number for the connected device or null if there is no
        /// active product on that side. Useful for determining the max and min values for things
        /// like volume which can change from firmware to firmware
        /// </summary>
        public Version GetDeviceFirmwareVersion(EarSide side)
        {
            Version version = null;
            // The live active product's firmware wins. Device detection is only asked when no
            // product exists, and any missing link there yields null.
            var ap = GetActiveProduct(side);
            if (ap != null)
            {
                version = ap.GetFirmwareVersion();
            }
            else
            {
                var deviceInfo = DeviceDetect.GetDeviceInformation(side);
                version = deviceInfo?.DeviceName?.FullVersion;
            }
            return version;
        }

        public Preference GetMeasurementMethodPreference()
        {
            return _PreferenceService.GetPreference("MeasurementMethod");
        }

        public Preference GetAudiogramTransducerPreference()
        {
            return _PreferenceService.GetPreference("Transducer");
        }

        public Preference GetAudiometricMeasurementPreference()
        {
            return _PreferenceService.GetPreference("AudiometricMeasurement");
        }

        public Preference GetAudiometricRecdTransducerPreference()
        {
            return _PreferenceService.GetPreference("RecdTransducer");
        }

        public Preference GetAudiometricReugTransducerPreference()
        {
            return _PreferenceService.GetPreference("ReugTransducer");
        }

        public Preference GetTargetRulePreference()
        {
            return Session.TargetRulePreference;
        }

        public bool CanSaveFittingToCloud()
        {
            // All three conditions must hold. The fitting-mode check runs last, so it is only
            // evaluated once the service and wireless checks pass.
            var result = IsRftServiceAllowed() &&
                        IsWirelessSupported &&
                        FittingModeSupportsCloudSave();

            return result;
        }
       
        /// <summary>
        /// gets the actual type from the connected active product for initial deployment settings.
        /// this will get used and saved to disk as well so IF THE PLATFORM IS AVAILABLE then use that
        /// else it is a guess based on the enum
        /// </summary>
        public AidTypes GetFirstAidTypeFromActiveProduct()
        {
            // Right is preferred and left is the fallback. With neither, the form factor defaults
            // to 0 before mapping.
            var ap = GetActiveProduct(EarSide.Right);
            if (ap == null)
            {
                ap = GetActiveProduct(EarSide.Left);
            }
            var ft = ap?.ProductStore?.AidType ?? 0;

            return GetAidTypeFromFormFactor(ft);
        }
        
        public AidTypes GetAidTypeFromFormFactor(FormFactor formFactoryType)
        {
            return Session.GetAidTypeFromFormFactor(formFactoryType);
        }

        public bool HasBinauralEnvironment()
        {
            return false;
        }

        internal bool HasBinauralEnvironmentOnSide(EarSide side)
        {
            var activeProduct = GetActiveProduct(side);

            // A product with no programs counts as having no binaural environment.
            if (activeProduct?.AllPrograms == null || activeProduct.AllPrograms.Count <= 0)
            {
                return false;
            }

            // True when any program has environment id 15.
            return activeProduct.AllPrograms.FirstOrDefault(p => ((int?)p?.EnvironmentId) == 15) != null;
        }

        public async Task SetConnectedReceiverToSession(EarSide side)
        {
            // Directionality values may be empty when connected from DfuRoot, so defaults are set
            // before listeners hear about the accepted receiver.
            await VerifyDirectionalityValues().ConfigureAwait(true);//might be empty - connected from DfuRoot - need to set defaults

            EventHandler.RaiseAcceptedReceiverSetEvent(this, side);
        }

        public bool IsUserSignedIn { get; set; }

        public async Task HandleExperienceLevelChanged(string prevLevel, string currentLevel)
        {
            // The reduction only applies when going from a level containing FIRST or COMFORT to
            // one containing LINEAR, compared case-insensitively. Any other transition, or a blank
            // level, clears the remembered pair so the next qualifying change acts again.
            if (string.IsNullOrWhiteSpace(prevLevel) || string.IsNullOrWhiteSpace(currentLevel) ||
               (!prevLevel.ToUpper().Contains("FIRST") && !prevLevel.ToUpper().Contains("COMFORT")) || !currentLevel.ToUpper().Contains("LINEAR"))
            {
                _PrevLevel = null;
                _CurrentLevel = null;
                return;
            }

            // A qualifying change is acted on once. A repeat with the same prev or same current
            // level as the remembered pair is ignored, so the noise tracker is not reduced twice.
            if (_PrevLevel == null || _CurrentLevel == null || (_PrevLevel != prevLevel && _CurrentLevel != currentLevel))
            {
                //NR V2
                await ApplyNoiseTrackerPerEnvAsync(EarSide.Right);
                await ApplyNoiseTrackerPerEnvAsync(EarSide.Left);
                EventHandler.RaiseCurrentProgramFeatureChanged(this,
                    new Fuse3.Shared.Common.EventArgs<EarSide, string>(EarSide.Both, "NoiseTracker"));
                // The pair is remembered only after both sides are reduced and the event is
                // raised.
                _PrevLevel = prevLevel;
                _CurrentLevel = currentLevel;
            }
        }

        /// <summary>
        /// Clears the dummy ui and dummy programs
        /// </summary>
        public void ClearDummyPrograms()
        {
            LeftDummyUIProgram = null;
            RightDummyUIProgram = null;
            Host.LeftDummyProgram = null;
            Host.RightDummyProgram = null;
        }

        private bool FittingModeSupportsCloudSave()
        {
            // Remote mode allows saving unless the patient is a fresh cloud patient without
            // completed consent. Self-fit always allows it, and other modes never do.
            var useSaveToCloud =
                  (Mode == FittingMode.Remote && ((!Patient.IsFreshCloudPatient) || Patient.ConsentStatus == LegalConsentState.Accepted))
                  || (Mode == FittingMode.SelfFit);

            return useSaveToCloud;
        }

        /// <summary>
        /// Updates the targets or gains (depending on the settings)
        /// If the device has audiograms programmed into it the targets are regenerated based on
        /// those audiograms.
        /// </summary>
        /// <param name="side">
        /// The side of the active product to update the targets for
        /// </param>
        /// <param name="useDeviceTargetRule">
        /// If set to true the targets are updated according to the target rule read from
        /// the device
        /// </param>
        /// <param name="bDeviceAudiogram">
        /// If true, use the device audiogram. If false, use the session audiogram
        /// </param>
        private async Task UpdateTargetsOrGainsAsync(EarSide side, bool useDeviceTargetRule, bool bDeviceAudiogram)
        {
            //Workaround for ARC, UNITY and APOLLO binaural session crash
            if (side.IsMonaural())
            {
                var readAudiogramMeasureMethodAndFittingRuleAsync = ReadHandler.ReadAudiogramMeasureMethodAndFittingRule(side, bDeviceAudiogram, useDeviceTargetRule);
                if (readAudiogramMeasureMethodAndFittingRuleAsync)
                {
                    //if rule is FirstFit, 65 session uses rule specific Offsets
                    //global gain offsets are applied again after ReGenerateTargetsAsync,
                    //for 80 audiogram these are the same - no issue
                    var activeProduct = Session.GetActiveProduct(side) as ActiveProduct;
                    // Instrument first-fit offsets are reapplied per program only when the rule
                    // does not use its own first-fit offsets. This must precede target
                    // regeneration, which applies the global offsets again.
                    if (activeProduct?.FittingRule != null && !activeProduct.FittingRule.UseFirstFitOffsets)
                    {
                        foreach (var mp in activeProduct.AllPrograms)
                        {
                            // The device program is looked up by the same program index as the
                            // session program.
                            var dp = DevicePrograms.GetProgram(side, mp.ProgramIndex);
                            await SimulationHandler.ApplyFirstFitGainOffsetsFromInstrumentAsync(dp, mp as Program, SatisfyHandler.IsSatisfyEnabled(side))
                                .ConfigureAwait(false);
                        }
                    }
                }
                await ReGenerateTargetsAsync(side, false, false)
                    .ConfigureAwait(false);

                // Gains are recalculated only on read-on-connect sessions, and only when the first
                // program has no gain curve points yet. This keeps gains already read from the
                // device.
                if (Session.ReadOnConnect)
                {
                    //Only recalc gains if a valid gain is not already applied
                    if (!ValidateGainsInitialized(side))
                    {
                        await ProgramsHandler.ReCalculateAllPrograms(side, false, false)
                            .ConfigureAwait(false);
                    }
                }
            }
        }

        private bool ValidateGainsInitialized(EarSide side)
        {
            var activeProduct = Session.GetActiveProduct(side) as ActiveProduct;
            if (activeProduct != null)
            {
                // Only the first program is checked. A product with no programs throws here
                // instead of returning false.
                var program = activeProduct.AllPrograms[0];

                if (program.Gains == null || program.Gains.Count == 0 ||
                    program.Gains[0].CurvePoints == null || program.Gains[0].CurvePoints.Count == 0)
                {
                    return false;
                }

                return true;
            }
            return false;
        }

        /// <summary>
        /// Updates the gains with the offsets from a first fit rule.
        /// This will custumize what was set to the device.
        /// </summary>
        /// <param name="program">
        /// The program to update
        /// </param>
        private async Task UpdateFirstFitGainOffsetsAsync(Program program)
        {
            if (program != null && program.FittingRule != null)
            {
                // Rules without their own first-fit offsets write gains straight to the device.
                // Otherwise the gain handler applies them with its extra flag set.
                if (!program.FittingRule.UseFirstFitOffsets)
                {
                    var deviceGains = DeviceManager.Get<IDeviceGains>();
                    await deviceGains.SetGains(program.Side,
                        program.Gains,
                        program.ProgramIndex,
                        SatisfyCurves.EndNone,
                        null).ConfigureAwait(false);
                }
                else
                {
                    await GainHandler.SetGains(program.Side,
                        program.Gains,
                        program.ProgramIndex,
                        SatisfyCurves.EndNone, true)
                        .ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// OneSideConnectedOneSimmulated will verify that one side of the aid is connected and one is simulated
        /// then it will determine if this is a binaural fitting session
        /// </summary>
        /// <returns>true of false</returns>
        private bool OneSideConnectedOneSimmulated()
        {
            // Requires a binaural, ear-to-ear session where at least one wireless product is in
            // the simulated state.
            var isOneSideConnectedOneSimulated = Session.IsBinaural && Session.IsEarToEarEnabled
                                                 && ((LeftActiveProduct != null && LeftActiveProduct.IsWireless && LeftActiveProduct.State == ActiveProductState.Simulated)
                                                 || (RightActiveProduct != null && RightActiveProduct.IsWireless && RightActiveProduct.State == ActiveProductState.Simulated));

            return isOneSideConnectedOneSimulated;
        }
    
        /// <summary>
        /// This function will go through the entire fitting apps mismatched state and update the userinterface accordingly
        /// When we see a mismatch --> We set the UIEnabled to False for both active product and individual programs as we want to disable the fitting app completely
        /// When we are not seeing a mis-match --> We set the UIEnabled to True for both active product and individual programs
        /// This reseting will allow the user to exit mismatch
        /// </summary>
        private void SetActiveProductStateForSessionMisMatch(IActiveProduct ap, bool valueToSet, bool isBinaurlFeatureOnly = false)
        {
            if (ap is ActiveProduct activeProduct)
            {
                foreach (var program in activeProduct.AllPrograms)
                {
                    foreach (var feature in program.Features)
                    {
                        // With isBinaurlFeatureOnly false every feature is toggled, otherwise only
                        // features that need binaural. Program features and product-level features
                        // follow the same rule.
                        if (!isBinaurlFeatureOnly || feature.NeedsBinaural)
                        {
                            feature.UIEnabled = valueToSet;
                        }
                    }
                } 

                foreach (var feature in activeProduct.Features)
                {
                    if (!isBinaurlFeatureOnly || (isBinaurlFeatureOnly && feature.NeedsBinaural))
                    {
                        feature.UIEnabled = valueToSet;
                    }
                }
            } 
        }
        
        /// <summary>
        /// This function detects that an instrument is programmed with Binaural Environment On monaural instrument
        /// when WR connected to the instrument. The DUT will not have binaural support and/or not binaurally paired with the other unit.
        /// It raises a flag called Binaural Environment mismatch if this sceanario is hit _WR ear to ear is disabled because of the instrument's state                  
        /// </summary>
        private void CheckBinauralEnvironmentProgrammedStatus()
        {
            if (Session != null)
            {
                var isLeftBinauralMismatch = IsBinauralEnvironmentMismatch(EarSide.Left);
                var isRightBinauralMismatch = IsBinauralEnvironmentMismatch(EarSide.Right);

                // Reset statuses
                if (Session.LeftInstrumentStatus.HasFlag(InstrumentStatus.BinauralEnvironmentMisMatch))
                {
                    Session.LeftInstrumentStatus ^= InstrumentStatus.BinauralEnvironmentMisMatch;
                }

                if (Session.RightInstrumentStatus.HasFlag(InstrumentStatus.BinauralEnvironmentMisMatch))
                {
                    Session.RightInstrumentStatus ^= InstrumentStatus.BinauralEnvironmentMisMatch;
                }

                // Setting a mismatch status instantly trigger event to disable FittingUI
                if (isLeftBinauralMismatch && !isRightBinauralMismatch)
                {
                    Session.LeftInstrumentStatus |= InstrumentStatus.BinauralEnvironmentMisMatch;
                }
                else if (!isLeftBinauralMismatch && isRightBinauralMismatch)
                {
                    Session.RightInstrumentStatus |= InstrumentStatus.BinauralEnvironmentMisMatch;
                }
            }  
        }
        
        private bool IsBinauralEnvironmentMismatch(EarSide side)
        {
            var binauralEnvironmentMismatch = false;
            // Both and None are never checked and report no mismatch.
            if (side != EarSide.None && side != EarSide.Both) //none seems to be 0 and not trackable
            {
                var connectedSideProduct = Session.GetActiveProduct(side);
                var oppositeSideProduct = Session.GetActiveProduct(side.ReturnOppositeSide());
                // A mismatch is only possible when this side has a product and the opposite side
                // has none.
                if (connectedSideProduct != null && oppositeSideProduct == null)
                {
                    // a monaural - no way around this
                    foreach (var prog in connectedSideProduct.AllPrograms)
                    {
                        if (prog != null && prog.Features != null)
                        {
                            // Only visible, binaural-needing list features are considered. Their
                            // current value decides, and the first binaural value found returns
                            // true at once.
                            var bucketOfBinauralOnFeatures = prog.Features.Where(ftr =>
                                ftr.IsVisible && ftr.NeedsBinaural && ftr.DataType == FeatureDataType.EnumerationList);

                            foreach (var feature in bucketOfBinauralOnFeatures)
                            { 
                                if (feature != null && feature.FeatureValue != null)
                                {
                                    if ((feature.FeatureValue as FeatureValue)?.NeedsBinaural == true)
                                    {
                                        return true;
                                    }
                                    //  else -> current env feature is not a bin feature -> no need to check else where
                                }
                            }
                        }
                    }
                }
            }
            return binauralEnvironmentMismatch;
        }

        internal async Task ResetBinauralFeatures(EarSide side)
        {
            // Only Left or Right is handled; Both and None return without changes.
            if (!side.IsMonaural())
            {
                return;
            }

            var ap = Session.GetActiveProduct(side) as ActiveProduct;
            if (ap != null)
            {
                // Program binaural features are awaited before the manual controls are reset.
                // Bimodal pairing then follows what the product store reports, and is false when
                // the store is missing.
                await EarToEarHandler.SetBinauralFeaturesOffOnSide(side);
                ProgramsHandler.ResetManualControlsBinauralSettings(ap);
                // Process bi-modal aid pairing information.
                ap.BimodalPairingEnabled = ap.ProductStore?.IsBimodalPairingSupported ?? false;
            }
        }

        internal void SetSessionAudiogramToDeviceAudioGram(EarSide side)
        {
            if (side.IsMonaural())
            {
                Audiogram audiogram = null;
                // check we know which side is connected and that data has been read from the device
                if (DeviceConnect.ConnectedSide.ContainsSide(side) && DeviceSession.GetDateModified(side) != DateTimeOffset.MinValue)
                {
                    var infoSpace = DeviceManager.Get<IDeviceInfoSpace>();
                    audiogram = infoSpace.GetInfoSpaceDataStorage(side).Audiogram as Audiogram;
                }
                if (audiogram != null)
                {
                    // The in-situ flag is copied together with the audiogram, so the two always
                    // describe the same side.
                    if (side == EarSide.Right)
                    {
                        RightAudiogram = audiogram;
                        InSituAudiogramUsedRight = RightAudiogram.UsingInSituCurves;
                    }
                    if (side == EarSide.Left)
                    {
                        LeftAudiogram = audiogram;
                        InSituAudiogramUsedLeft  = LeftAudiogram.UsingInSituCurves;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the button event command string of <paramref name="featureId"/> 
        /// for both LowPower/HiPower Aids.
        /// </summary>
        /// <param name="side">The earside to query values on.</param>
        /// <param name="featureId">A valid FeatureId</param>
        /// <param name="type">A valid <see cref="ButtonFeatureType"/>.</param>
        /// <returns>The command string of <paramref name="featureId"/> Value</returns>        
        private string GetButtonEventString(EarSide side, string featureId, ButtonFeatureType type)
        {
            string cmd = null;
            // A blank feature id, a missing features handler or an unlisted type yields null.
            if (!string.IsNullOrEmpty(featureId) && FeaturesHandler != null)
            {
                switch (type)
                {
                    case ButtonFeatureType.ConfigurableMultiButton:
                        var multiButtonFeatures = FeaturesHandler.GetMultiButtonFeatures(side);
                        var multbuttonFeature = multiButtonFeatures?.FirstOrDefault(f => f.FeatureID == featureId);
                        // Multi-button and Hi features give the value id of the feature's current
                        // value. Ratatosk returns the raw instrument feature, used only if it is a
                        // string.
                        cmd = (multbuttonFeature?.FeatureValue as IFeatureValue)?.FeatureValueId;
                        break;
                    case ButtonFeatureType.HiFeature:
                        var hiFeatureValue = FeaturesHandler.GetHiFeatureValue(side, featureId);
                        cmd = (hiFeatureValue as IFeatureValue)?.FeatureValueId;
                        break;
                    case ButtonFeatureType.Ratatosk:
                        cmd = FeaturesHandler.GetRatatoskInstrumentFeature(side, featureId) as string;
                        break;
                }
            }
            return cmd;
        }

        /// <summary>
        /// Gets the button event by dynamically matching the feature value 
        /// for both LowPower/HiPower Aids.
        /// </summary>
        /// <param name="side">The earside to query values on.</param>
        /// <param name="featureId">A valid FeatureId</param>
        /// <param name="type">A valid <see cref="ButtonFeatureType"/>.</param>
        /// <returns>The <see cref="ButtonEvents"/> of <paramref name="featureId"/> Value</returns>        
        private ButtonEvents GetButtonEvent(EarSide side, string featureId, ButtonFeatureType type)
        {
            var buttonEvent = ButtonEvents.EventNone;
            // Only Left or Right with a non-blank id is mapped; everything else gives None.
            if (side.IsMonaural() && !string.IsNullOrEmpty(featureId) && !string.IsNullOrWhiteSpace(featureId))
            {
                var cmd = GetButtonEventString(side, featureId, type);
                if (!string.IsNullOrEmpty(cmd))
                {
                    switch (cmd)
                    {
                        case "VolumeUp":
                            buttonEvent = ButtonEvents.VolumeUp;
                            break;
                        case "VolumeDown":
                            buttonEvent = ButtonEvents.VolumeDown;
                            break;
                        case "VolumeChange":
                            buttonEvent = ButtonEvents.VolumeChange;
                            break;
                        case "ProgramShift":
                            buttonEvent = ButtonEvents.ProgramChange;
                            break;
                        case "SasMode":
                            buttonEvent = ButtonEvents.SasMode;
                            break;
                        // Two command names map to MuteMic, and two others map to MinimumVolume.
                        case "MuteUnmute" :
                        case "MuteMic":
                            buttonEvent = ButtonEvents.Mute;
                            break;
                        case "MinVolToggle":
                        case "MinimumVolume":
                            buttonEvent = ButtonEvents.VolumenMinToggle;
                            break;
                        case "VoiceCommandActivation":
                            buttonEvent = ButtonEvents.VoiceCommandActivation;
                            break;
                        // Any command without a match, including differing case, maps to None.
                        default:
                            buttonEvent = ButtonEvents.EventNone;
                            break;
                    }
                }
            }
            return buttonEvent;
        }

        private bool IsInvalidDateTimeOffsetForInitialFit(DateTimeOffset? dateTimeOffset)
        {
            // Both null and MinValue count as no initial-fit date.
            return (dateTimeOffset == null || dateTimeOffset.Value == DateTimeOffset.MinValue);
        }

        /// <summary>
        /// Go through all programs and try to detect proper couplers to use depending on the environments
        /// </summary>
        private void PopulateCouplerCorfigs()
        {
            // The task is started without being awaited, so callers return before couplers are
            // populated and exceptions in it are not observed here.
            Task.Factory.StartNew(
                () =>
                {
                    // Left and right run in parallel, so the two sides must not share mutable
                    // state inside PopulateCouplerCorfigs.
                    Parallel.Invoke(
                        () => ProgramsHandler.PopulateCouplerCorfigs(EarSide.Right, true),
                        () => ProgramsHandler.PopulateCouplerCorfigs(EarSide.Left, true));
                });
        }

        /// <summary>
        /// Raise "CurrentProgramResponse" event as Audiogram is modified
        /// </summary>
        public void RaiseCurrentProgramResponseChanged ()
        {
            // An event is raised per side that has an active product; with none, nothing is
            // raised.
            if (RightActiveProduct != null)
            {
                EventHandler.RaiseCurrentProgramResponseChanged(this, new Fuse3.Shared.Common.EventArgs<EarSide>(EarSide.Right));
            }
            if (LeftActiveProduct != null)
            {
                EventHandler.RaiseCurrentProgramResponseChanged(this, new Fuse3.Shared.Common.EventArgs<EarSide>(EarSide.Left));
            }
        }
        /// <summary>
        /// Update Stimulus Type by Raise CurrentProgramTargetChanged and CurrentProgramResponseChanged Events
        /// </summary>
        private void UpdateStimulusType(EarSide side)
        {
            if (side.IsMonaural() && Session.GetActiveProduct(side) != null)
            {
                EventHandler.RaiseCurrentProgramTargetChanged(this, new Fuse3.Shared.Common.EventArgs<EarSide>(side));
                EventHandler.RaiseCurrentProgramResponseChanged(this, new Fuse3.Shared.Common.EventArgs<EarSide>(side));
            }
        }

        /// <summary>
        /// Update stimulus type on both sides
        /// </summary>
        private void UpdateStimulusType()
        {
            // Fire-and-forget: the target and response events for each side are raised on pool
            // threads in parallel, not on the caller's thread.
            Task.Factory.StartNew(() =>
            {
                Parallel.Invoke(
                    () => UpdateStimulusType(EarSide.Right),
                    () => UpdateStimulusType(EarSide.Left)
                );
            });
        }
        private async Task HandleUpdatingTargets()
        {
            var side = GetActiveProductSide();
            // The left rule is used whenever the active side includes left, so a binaural session
            // decides for both sides by the left rule.
            var fittingRule = side.ContainsSide(EarSide.Left) ? FittingRuleLeft : FittingRuleRight;
            if (fittingRule != null && fittingRule.CanPlatformSupportSpeechTargets && fittingRule.CanFittingRuleSupportSpeechTargets)
            {
                // Both sides are regenerated, then undo history is cleared because older entries
                // refer to the previous targets.
                await ReGenerateTargetsAsync(EarSide.Both, false, true);
                _UndoRedoService?.Clear();
            }
        }

        /// <summary>
        /// This method is used to determine whether to display the Inworld or NonSpeech targets when there is a change in ActiveProduct
        /// </summary>
        internal async Task UpdateUseSpeechTargets(EarSide side)
        {
            // Any side other than Left, including Both, uses the right rule.
            var fittingRule = side == EarSide.Left ? FittingRuleLeft : FittingRuleRight;
            if (fittingRule != null)
            {
                var stimulusType = fittingRule.StimulsType;
                var platformSupportsSpeechTargets = fittingRule.CanPlatformSupportSpeechTargets;
                if (platformSupportsSpeechTargets)
                {
                    // Speech targets are used only when both platform and rule support them and
                    // the stimulus is Speech. On a supporting platform anything else writes false.
                    var useSpeechTargets = false;
                    if (fittingRule.CanFittingRuleSupportSpeechTargets)
                    {
                        useSpeechTargets = stimulusType == StimulusTypes.Speech;
                    }

                    // Cannot manipulate the product property directly because it does not get saved properly
                    DeviceSession.SetUseSpeechTargets(side, useSpeechTargets);
                    await SynchronizeWithDevice();
                }
            }
        }
        #endregion /Methods
    }
}
