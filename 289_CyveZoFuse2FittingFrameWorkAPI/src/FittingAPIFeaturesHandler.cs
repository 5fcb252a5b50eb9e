/*
 * Connects the fitting domain model (active products, programs and their features) to the device
 * layer (device program properties, commands and gains) for hearing-instrument features. Reads
 * come either from domain Feature objects or from device program properties. A write usually
 * updates the domain feature, then the device property, then raises a change event through
 * EventHandler. Solutions are applied as relative, absolute or extreme feature changes followed by
 * gain offsets, and DFS, AfxdfsInitFree, TSG, mix-in and multi-button features have routines that
 * keep related features, visibility and per-side cached values consistent. Initialize attaches the
 * EVFT-to-TSG helper listeners, and Reset, Dispose and TSGHelperPause detach them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.FittingHandlers.Support;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Exceptions;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.HardwareExtensions;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// Serves feature queries and changes for the current session. Sibling handlers are looked up
    /// through FittingFramework on every access rather than cached, so they reflect whatever
    /// FittingFramework holds at call time.
    /// </summary>
    internal class FittingAPIFeaturesHandler : FittingAPIBase, IFittingAPIFeaturesHandler
    {
        private const string DataLogging = nameof(DataLogging);
        /// <summary>
        /// Device property ids compared in the private SetFeatureOnProgram. Setting natural sound
        /// to Off first forces the modulation-attenuation property to Off, then restores the level
        /// it had before.
        /// </summary>
        private const string RatFeatureIDTSGNaturalSound = "Tsg.NaturalSound";
        private const string RatFeatureIDTSGModulationLevel = "Tsg.AmplitudeModulationAttenuation";
        /// <summary>
        /// Prefix tested case-insensitively in SetFeatureOnProgramInternal, so an id such as
        /// "Tsg.NoiseLevel" also triggers the TSG output-curve snapshot.
        /// </summary>
        private const string TSG = "TSG.";
        /// <summary>
        /// Command ids passed to ExecuteCommandAsync on a device program. DelayedActivationCommand
        /// is never sent as it stands: PlayMelodyAsync replaces it with a length-suffixed argument
        /// built by GetDelayedActivationLength.
        /// </summary>
        private const string LEDDemoCommand = "LedSequencer.PlaySequenceFromStringArgument";
        private const string MelodyPlayerDemoCommand = "MelodyPlayer.Demo";
        private const string MelodyPlayerStopCommand = "MelodyPlayer.Abort";
        private const string IsDoneCommand = "MelodyPlayer.IsDone";
        private const string DelayedActivationCommand = "DelayedActivation";
        /// <summary>
        /// When a write targets this device property id, SetFeatureOnProgram logs whether the
        /// property is enabled, at Info level when enabled and Trace level otherwise.
        /// </summary>
        private const string DNRratatoskFeatureId = "DeepNeuralNetworkNoiseReductionMode";
        /// <summary>
        /// Read only by ResetManualControlsToDefaults, where the "EnableTapControl" preference
        /// decides whether accelerometer options are reset.
        /// </summary>
        private readonly IPreferenceService _PreferenceService;
        /// <summary>
        /// Per-side cache of the shared AfxdfsInitFree value. SetInitFreeSharedValue stores it,
        /// ResetInitFreeSharedValue(EarSide) clears it back to null, and only exact Left or Right
        /// sides touch it.
        /// </summary>
        private bool? _InitFreeRightValue = null;
        private bool? _InitFreeLeftValue = null;

        /// <summary>
        /// Device services resolved once in the constructor from DeviceManager. Several methods
        /// test DeviceSession or DevicePrograms for null before use, and others call DevicePrograms
        /// directly.
        /// </summary>
        private IDeviceSession DeviceSession { get; set; }
        private IDevicePrograms DevicePrograms { get; set; }
        private IDeviceGains DeviceGains { get; set; }

        /// <summary>
        /// The explicit cast throws InvalidCastException if FittingFramework exposes a different
        /// gain handler type. If FittingFramework is null, the cast simply yields null.
        /// </summary>
        private FittingAPIGainHandler GainsHandler => (FittingAPIGainHandler)FittingFramework?.Gain;

        private FittingAPISessionPropertiesHandler SessionPropertiesHandler => (FittingAPISessionPropertiesHandler)FittingFramework?.SessionProperties;

        /// <summary>
        /// Uses "as", so a different ear-to-ear implementation gives null instead of throwing,
        /// unlike the two explicit casts above.
        /// </summary>
        private FittingAPIEarToEarHandler EarToEarHandler => FittingFramework?.EarToEar as FittingAPIEarToEarHandler;

        private IFittingAPIDfsCalibrationHandler CalibrationHandler => FittingFramework?.DfsCalibration;

        private IFittingAPIProgramsHandler FittingAPIProgramsHandler => FittingFramework?.Programs;

        /// <summary>
        /// The six button and volume event ids. AreMultiButtonSettingsDifferent compares them
        /// across sides, and ResetMultiButtonFeatures limits its reset to push-button features
        /// whose id is in this list.
        /// </summary>
        private readonly string[] _MultiButtonFeatureIds = new[] { "Os.VolumeDownShortEvent",
            "Os.ButtonShortEvent",
            "Os.VolumeDownLongEvent",
            "Os.ButtonLongEvent",
            "Os.VolumeUpShortEvent",
            "Os.VolumeUpLongEvent"};
        /// <summary>
        /// Allow-list for ResetDeviceControlFeatureById: any id not listed here makes that method
        /// return without doing anything.
        /// </summary>
        private readonly string[] _OtherDeviceControlFeatureIds = new[] { "Os.WirelessMode", "MaxVolIncreaseHI", "MaxVolDecreaseHI" };
        /// <summary>
        /// One helper per handler. Initialize and TSGHelperResume attach its listeners, and Reset,
        /// Dispose and TSGHelperPause detach them, so pause and resume must be paired by the
        /// caller.
        /// </summary>
        private readonly EVFTtoTSGHelper _EVFTtoTSGHelper = new EVFTtoTSGHelper();

        /// <summary>
        /// Takes device services from DeviceManager at construction, so a handler built before
        /// those services are registered keeps null references and skips the device paths guarded
        /// by null checks.
        /// </summary>
        internal FittingAPIFeaturesHandler(FittingFrameWorkAPI fittingFrameworkAPI, IPreferenceService preferenceService) : base(fittingFrameworkAPI)
        {
            DeviceSession = DeviceManager.Get<IDeviceSession>();
            DevicePrograms = DeviceManager.Get<IDevicePrograms>();
            DeviceGains = DeviceManager.Get<IDeviceGains>();
            this._PreferenceService = preferenceService;
        }

        /// <summary>
        /// base.Initialize runs before the helper is attached. The helper receives this handler
        /// together with EventHandler and SessionPropertiesHandler as they resolve at this moment.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            _EVFTtoTSGHelper.AttachListeners(this, EventHandler, SessionPropertiesHandler);
        }

        /// <summary>
        /// Maps featureId to the device id through the active product's instrument-level feature;
        /// when no such feature exists, featureId itself is used. The value is then read from the
        /// main device program. The null-conditional chain returns null when the main program or
        /// the property object is null.
        /// </summary>
        public object GetRatatoskInstrumentFeature(EarSide side, string featureId)
        {
            object featureValue = null;

            string ratatoskFeatureId = GetRatatoskIDForInstrumentFeature(side, featureId);

            if (DeviceSession != null && !string.IsNullOrEmpty(ratatoskFeatureId))
            {
                featureValue = DevicePrograms.GetMainProgram(side)?.GetProperty(ratatoskFeatureId)?.Get();
            }
            return featureValue;
        }

        /// <summary>
        /// Reads from instrument-level features on the domain active product, not from a program.
        /// The first feature with a matching id wins, and Both or None sides return null.
        /// </summary>
        public object GetHiFeatureValue(EarSide side, string featureId)
        {
            object value = null;

            if (side.IsMonaural() && !string.IsNullOrEmpty(featureId))
            {
                var ap = this.Session.GetActiveProduct(side) as ActiveProduct;
                var feature = ap?.Features.FirstOrDefault(f => f.FeatureID == featureId);

                if (feature != null)
                {
                    value = feature.FeatureValue;
                }
            }

            return value;
        }

        /// <summary>
        /// Returns null, not an empty list, when the side is not monaural or there is no usable
        /// active product. It returns an empty list when the product has features but none of the
        /// requested data type.
        /// </summary>
        public List<Feature> GetHearingInstrumentLevelFeatures(EarSide side, FeatureDataType dataType)
        {
            List<Feature> result = null;

            if (side.IsMonaural())
            {
                if (this.Session.GetActiveProduct(side) is ActiveProduct ap && ap.Features != null)
                {
                    result = ap.Features.Where(f => f.DataType == dataType).ToList();
                }
            }

            return result;
        }

        /// <summary>
        /// Checks the device main program using the raw featureId, without mapping it to a device
        /// id first. Both DeviceSession and DevicePrograms must be non-null, otherwise the result
        /// is false.
        /// </summary>
        public bool HasFeatureOnInstrument(EarSide side, string featureId)
        {
            bool hasFeature = false;

            if (side.IsMonaural() && DeviceSession != null && DevicePrograms != null)
            {
                hasFeature = DevicePrograms.GetMainProgram(side).PropertyExist(featureId);
            }
            return hasFeature;
        }

        /// <summary>
        /// Unlike the instrument check, this one does no side check and asks the device program at
        /// programIndex. A missing program gives false.
        /// </summary>
        public bool HasFeatureOnProgram(EarSide side, string featureId, int programIndex)
        {
            bool hasFeature = false;

            if (DevicePrograms != null)
            {
                var program = DevicePrograms.GetProgram(side, programIndex);
                if (program != null)
                {
                    hasFeature = program.PropertyExist(featureId);
                }
            }

            return hasFeature;
        }

        /// <summary>
        /// Resolves the domain program and passes "is this the current program" as the fireEvent
        /// flag. Change events therefore fire only when resetting the active program.
        /// </summary>
        public async Task ResetDFSFeatureToDefault(EarSide side, int programIndex, IFeatureValue desiredFeatureValue = null)
        {
            if (side.IsMonaural())
            {
                var domainProg = GetDomainProgram(side, programIndex) as Program;

                if (domainProg != null)
                {
                    bool isCurrentProgram = programIndex == this.GetCurrentProgramIndex(side);
                    await ResetDFSFeatureToDefault(side, domainProg, desiredFeatureValue, isCurrentProgram);
                }
            }
        }

        /// <summary>
        /// Skips DAI programs and programs where telecoil is on, so their mute setting stays as it
        /// is. Every other program goes through the public SetFeatureOnProgram, which also applies
        /// the LE Audio mirroring.
        /// </summary>
        internal async Task SetCrosMicMuteFeatureOnAllPrograms(EarSide side, string featureID, object featureValueID, bool fireEvent = true)
        {
            var ap = this.Session.GetActiveProduct(side);
            if (ap != null)
            {
                await ap.AllPrograms.Where(p => !p.IsDAIProgram && !IsTelecoilOnProgram(p)).ToList().ForEachAsync(async p =>
                {
                    await this.SetFeatureOnProgram(side, p.ProgramIndex, featureID, featureValueID, fireEvent);
                });
            }
        }

        /// <summary>
        /// Telecoil counts as on when any "Tel" feature on the program has value id "MicPlusTel" or
        /// "Telecoil". A null program or non-IFeatureValue values give false.
        /// </summary>
        internal bool IsTelecoilOnProgram(IProgram program)
        {
            bool isTelecoilOn = false;

            if (program != null)
            {
                isTelecoilOn = program.Features.Where(f => f.FeatureID == "Tel").ToList().Any(x =>
                {
                    var telValue = x.FeatureValue as IFeatureValue;
                    return telValue?.FeatureValueId == "MicPlusTel" || telValue?.FeatureValueId == "Telecoil";
                });
            }

            return isTelecoilOn;
        }

        /// <summary>
        /// Raises the TSG-on-mic-off event for the side whatever the boolean argument is.
        /// </summary>
        public void HandleTSGOnMicOff(EarSide side, bool value)
        {
            EventHandler.RaiseTsgOnHiMicOffEvent(this, new EventArgs<EarSide>(side));
        }

        /// <summary>
        /// Writes the same value to every program of the active product, DAI programs included,
        /// through the public SetFeatureOnProgram. Each program therefore gets the domain update,
        /// the device write, LE Audio mirroring and, by default, an event.
        /// </summary>
        public async Task SetFeatureOnAllPrograms(EarSide side, string featureID, object featureValueID, bool fireEvent = true)
        {
            var ap = this.Session.GetActiveProduct(side);
            if (ap != null)
            {
                await ap.AllPrograms.ForEachAsync(async p =>
                {
                    await this.SetFeatureOnProgram(side, p.ProgramIndex, featureID, featureValueID, fireEvent);
                });
            }
        }

        /// <summary>
        /// true puts DFS back to its default on each program with events. false applies the DFS off
        /// value. The loop casts each program to Program, which throws InvalidCastException for any
        /// other IProgram implementation.
        /// </summary>
        internal async Task SetAfxDFSFeatureOnAllPrograms(EarSide side, bool value)
        {
            var ap = this.Session.GetActiveProduct(side);
            if (ap != null)
            {
                foreach (Program program in ap.AllPrograms)
                {
                    if (value)
                    {
                        await ResetDFSFeatureToDefault(side, program, null, true);
                    }
                    else
                    {
                        await ResetAfxDFSFeatureToOffValue(side, program);
                    }
                }
            }
        }

        /// <summary>
        /// Each program gets its own feature's DefaultFeatureValue, so defaults may differ between
        /// programs. Programs without the feature are skipped, and events are off unless fireEvent
        /// is passed as true.
        /// </summary>
        public async Task SetFeatureToDefaultOnAllPrograms(EarSide side, string featureID, bool fireEvent = false)
        {
            var ap = this.Session.GetActiveProduct(side);
            if (ap != null)
            {
                foreach (Program program in ap.AllPrograms)
                {
                    if (program != null && program.Features != null)
                    {
                        var feature = program.Features.FirstOrDefault(f => f.FeatureID == featureID);
                        if (feature != null)
                        {
                            await SetFeatureOnProgram(side, program.ProgramIndex, featureID, feature.DefaultFeatureValue, fireEvent);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// -1 is the "no current program" marker, and in that case nothing is written.
        /// </summary>
        public async Task SetFeatureOnCurrentProgram(EarSide side, string featureId, object featureValue, bool fireEvent = true)
        {
            if (side.IsMonaural())
            {
                int programIndex = this.GetCurrentProgramIndex(side);
                if (programIndex != -1)
                {
                    await this.SetFeatureOnProgram(side, programIndex, featureId, featureValue, fireEvent);
                }
            }
        }

        /// <summary>
        /// After the normal write, two phone-streaming feature ids are mirrored to their LE Audio
        /// counterparts on Pearl or newer products. For example, setting CodecBassBoostPhone on
        /// program 2 also sets CodecBassBoostLeAudio on program 2 with the same value and event
        /// flag.
        /// </summary>
        public async Task SetFeatureOnProgram(EarSide side, int programIndex, string featureId, object featureValue, bool fireEvent = true)
        {
            await SetFeatureOnProgramInternal(side, programIndex, featureId, featureValue, fireEvent);
            // LE Audio synchronize feature
            string leAudioFeatureId = GetSynchronizedFeatureId(side, featureId);
            if (!string.IsNullOrEmpty(leAudioFeatureId))
            {
                CyveZoLogger.Instance.Log($"Synchronize feature value {side} from ID={featureId} to LE Audio ID={leAudioFeatureId} value={featureValue}, program={programIndex}", Category.Info);
                await SetFeatureOnProgramInternal(side, programIndex, leAudioFeatureId, featureValue, fireEvent);
            }
        }

        /// <summary>
        /// Only proceeds when the device has a program at programIndex. The domain feature is
        /// updated before the device write so that PreviousFeatureValue holds the old value, which
        /// the gain-offset fallback in SetFeatureOnProgram needs in order to subtract the old
        /// offsets.
        /// </summary>
        private async Task SetFeatureOnProgramInternal(EarSide side, int programIndex, string featureId, object featureValue, bool fireEvent = true)
        {
            var programCommunication = DevicePrograms?.GetProgram(side, programIndex);

            if (programCommunication != null)
            {
                DomainCurve curveTsgOutPutCurveBefore = null;
                DomainCurve curveTsgOutPutCurveAfter;
                bool hasTsgFeature = false;
                // The TSG output curve is read before the write only when the feature id has the
                // TSG prefix and the device program has the curve property, so that a change in
                // the curve can be detected afterwards.
                if (featureId.StartsWith(TSG, StringComparison.CurrentCultureIgnoreCase) && programCommunication.PropertyExist("Tsg.OutputCurve"))
                {
                    hasTsgFeature = true;
                    curveTsgOutPutCurveBefore = programCommunication.GetProperty("Tsg.OutputCurve").GetCurveValue();
                }

                UpdateFeatureToDomain(side, programIndex, featureId, featureValue);
                await SetFeatureOnProgram(side, programCommunication, programIndex, featureId, featureValue, true);

                if (hasTsgFeature)
                {
                    curveTsgOutPutCurveAfter = programCommunication.GetProperty("Tsg.OutputCurve").GetCurveValue();
                    // With no "before" curve the change is assumed, so the TSG output event is not
                    // suppressed for lack of a comparison.
                    bool isTsgChanged = curveTsgOutPutCurveBefore == null || !curveTsgOutPutCurveBefore.Equals(curveTsgOutPutCurveAfter);
                    var program = GetDomainProgram(side, programIndex);

                    if (program != null)
                    {
                        // The curve read back from the device is tagged as a TSG curve before it
                        // is stored on the domain program.
                        curveTsgOutPutCurveAfter.CurveType = CurveType.TsgCurve;
                        program.SetupTsgOutputCurve(curveTsgOutPutCurveAfter);

                        // The TSG output event fires only when fireEvent is set and either the
                        // TSG.Enabled switch itself changed or the output curve changed. Other TSG
                        // writes that leave the curve the same stay quiet.
                        if (fireEvent && (featureId == "TSG.Enabled" || isTsgChanged))
                        {
                            EventHandler.RaiseCurrentProgramTsgOutPutChanged(this, new EventArgs<EarSide>(side));
                        }
                    }
                }

                CyveZoLogger.Instance.Log($"FeatureValue:: FeatureId={featureId} ValueId={featureValue} Side={side} Program={programIndex}", Category.Debug);

                // The generic feature-changed event is raised even when the device lacked the
                // property and the gain-offset path was taken instead.
                if (fireEvent)
                {
                    EventHandler.RaiseCurrentProgramFeatureChanged(this, new EventArgs<EarSide, string>(side, featureId));
                }
            }
        }

        /// <summary>
        /// programIndex -1 selects the current program. The returned object is the live domain
        /// feature, not a copy, and a feature that exists but is not visible yields null.
        /// </summary>
        public IFeature GetProgramFeatureById(EarSide side, string featureID, int programIndex = -1)
        {
            IFeature feature = null;

            if (side.IsMonaural() && !string.IsNullOrEmpty(featureID))
            {
                if (programIndex == -1)
                {
                    programIndex = this.GetCurrentProgramIndex(side);
                }
                var program = GetProgram(side, programIndex);
                if (program != null && program.HasFeature(featureID))
                {
                    feature = program.Features.FirstOrDefault(f => f.FeatureID == featureID && f.IsVisible);
                }
            }

            return feature;
        }

        /// <summary>
        /// Returns cloned features of one UI category for the current program, trimmed for the
        /// instrument's binaural state and receiver type. It returns null for a non-monaural side,
        /// a missing program, an empty category, or when visible-only filtering leaves nothing.
        /// </summary>
        public async Task<List<IFeature>> GetCurrentProgramFeatures(EarSide side, UICategories uicategory, bool bVisibleOnly = true)
        {
            List<IFeature> features = null;

            if (side.IsMonaural())
            {
                int programIndex = this.GetCurrentProgramIndex(side);
                var program = GetProgram(side, programIndex);

                // CROS transmitter processing runs after the program was fetched but before its
                // features are read, so it works on the same program instance that is filtered
                // below.
                if (this.CrosBiCrosHandler?.IsTxDevice(side) == true)
                {
                    await this.CrosBiCrosHandler.ProcessNewProgramFeaturesForCros(programIndex);
                }

                if (program != null)
                {
                    // The receiver type is queried only when detectable receivers are supported.
                    // MaRIE simulation filtering applies only when that support exists and the
                    // current receiver is MaRIE.
                    bool supportsDooku1OrNewer = this.SessionPropertiesHandler.IsDetectableReceiverSupported;
                    ReceiverType? receiverType = supportsDooku1OrNewer ? this.SessionPropertiesHandler.GetReceiverData(side)?.CurrentReceiverData?.ReceiverType : null;
                    bool isMaRIERecSimulation = supportsDooku1OrNewer && receiverType == ReceiverType.MaRIE;

                    var programFeatures = program.Features.Where(fe => fe.UICategory == uicategory);

                    if (programFeatures != null && programFeatures.Any())
                    {
                        if (bVisibleOnly)
                        {
                            programFeatures = programFeatures.Where(fe => fe.IsVisible);

                            if (programFeatures == null || !programFeatures.Any())
                            {
                                return null;
                            }
                        }

                        // Directionality values are synced to the receiver type before cloning,
                        // except in monaural simulation with serial numbers on the HearingAim1
                        // category, where binaural values are kept.
                        if (supportsDooku1OrNewer && !IsMonauralWithBinauralValuesInSimulation(uicategory))
                        {
                            await this.FittingAPIProgramsHandler.SyncDirectionalityValuesToReceiverType();
                        }

                        features = new List<IFeature>();
                        foreach (Feature featureDomain in programFeatures)
                        {
                            // Clones are trimmed so that removing values never alters the domain
                            // program's own features.
                            Feature newFeature = featureDomain.Clone() as Feature;

                            // Binaural trimming applies only to features flagged NeedsBinaural,
                            // and only while the instrument status is anything other than
                            // Monaural.
                            if (featureDomain.NeedsBinaural && featureDomain.FeatureValues != null &&
                                (SessionPropertiesHandler.GetInstrumentStatus(side) != InstrumentStatus.Monaural))
                            {
                                if (newFeature?.FeatureValues != null)
                                {
                                    if (featureDomain.FeatureID == "Directionality")
                                    {
                                        // Directionality on Darwin or newer algorithm packages
                                        // loses values that fail the monaural or MaRIE
                                        // restriction. Its binaural values are also removed when
                                        // the session is not binaural.
                                        if (this.Session.GetActiveProduct(side)?.ProductStore.AlgoPackage >= AlgoPackage.Darwin)
                                        {
                                            this.RemovePinnaRestrictedValues(newFeature);
                                        }

                                        // remove binaural Directionality features
                                        if (!this.SessionPropertiesHandler.IsBinaural)
                                        {
                                            this.RemoveDirectionalityBinauralValues(newFeature);
                                        }
                                    }
                                    this.RemoveBinauralNotVisibleValues(newFeature);
                                }
                            }

                            // Filter GN Recommended Pockets
                            if (!isMaRIERecSimulation || !this.FilterFeatureForMaRIE(newFeature))
                            {
                                features.Add(newFeature);
                            }
                        }
                    }
                    programFeatures = null;
                }
            }

            return features;
        }

        /// <summary>
        /// Removes binaural values that are hidden. If the current value is not a visible
        /// FeatureValue and the default is still among the remaining values, the current value
        /// reverts to the default. For example, with a hidden current value "X" and default "Omni"
        /// still listed, the feature becomes "Omni".
        /// </summary>
        private void RemoveBinauralNotVisibleValues(Feature newFeature)
        {
            var onlyNotVisibleBinauralValuesInFeature = newFeature?.FeatureValues?.Where(fv => fv.NeedsBinaural && !fv.IsVisible).ToList();
            onlyNotVisibleBinauralValuesInFeature?.ForEach(f => newFeature.FeatureValues.Remove(f));
            var defaultFeatureId = (newFeature.DefaultFeatureValue as FeatureValue)?.FeatureValueId;
            if (!((newFeature?.FeatureValue as FeatureValue)?.IsVisible ?? false) && newFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == defaultFeatureId) != null)
            {
                newFeature.FeatureValue = newFeature.DefaultFeatureValue;
            }
        }

        /// <summary>
        /// Drops every value that HasPinnaRestorationRestriction reports as failing, meaning a
        /// monaural-only value in a binaural session or a value failing the MaRIE check.
        /// </summary>
        private void RemovePinnaRestrictedValues(Feature newFeature)
        {
            var onlyPbdDirsInFeature = newFeature?.FeatureValues?.Where(fv => HasPinnaRestorationRestriction(fv)).ToList();
            onlyPbdDirsInFeature?.ForEach(f => newFeature.FeatureValues.Remove(f));
        }

        /// <summary>
        /// Removes visible binaural values. If the current value itself needs binaural, it is
        /// replaced by the default.
        /// </summary>
        private void RemoveDirectionalityBinauralValues(Feature newFeature)
        {
            var onlyBinauralValuesInFeature = newFeature?.FeatureValues?.Where(fv => fv.NeedsBinaural && fv.IsVisible).ToList();
            onlyBinauralValuesInFeature?.ForEach(f => newFeature.FeatureValues.Remove(f));
            if (newFeature?.FeatureValue as FeatureValue != null && newFeature?.FeatureValue as FeatureValue != null && (newFeature?.FeatureValue as FeatureValue).NeedsBinaural)
            {
                newFeature.FeatureValue = newFeature.DefaultFeatureValue;
            }
        }

        /// <summary>
        /// True only when all of these hold: the session is not binaural, the category is
        /// HearingAim1, the mode is simulation, and product serial numbers are present.
        /// </summary>
        private bool IsMonauralWithBinauralValuesInSimulation(UICategories uicategory) => !this.SessionPropertiesHandler.IsBinaural &&
                                                                ((uicategory == UICategories.HearingAim1) &&
                                                                this.SessionPropertiesHandler.Mode == FittingMode.SimulationMode &&
                                                                this.SessionPropertiesHandler.HaveProductsSerialNumber());

        /// <summary>
        /// A null feature is never filtered out.
        /// </summary>
        private bool FilterFeatureForMaRIE(Feature feature) => feature?.NeedsGNRec ?? false;

        // Filter values which don't meet criteria:
        //    1. Failed Monaural restriction or MaRIE Restriction
        private bool HasPinnaRestorationRestriction(FeatureValue fv) => HasMonauralRestrictionFailed(fv) ||
                                                                        HasMaRIERestrictionFailed(fv);

        /// <summary>
        /// A value fails only when its NeedsMaRIE flag differs from its recommendation flag and
        /// also differs from whether MaRIE restrictions are in use. For example, NeedsMaRIE true
        /// with the other flag false fails when MaRIE restrictions are off. When both flags are
        /// equal, the value never fails.
        /// </summary>
        private bool HasMaRIERestrictionFailed(FeatureValue featureValue)
        {
            bool ret = false;
            bool useMaRIERestrictions = this.SessionPropertiesHandler.UseMaRIEFeaturesAndRestrictions();

            if (this.SessionPropertiesHandler.IsDetectableReceiverSupported && featureValue != null)
            {
                ret = featureValue.NeedsMaRIE != featureValue.NeedsGNRec && !((featureValue.NeedsMaRIE) == useMaRIERestrictions);
            }

            return ret;
        }

        /// <summary>
        /// A monaural-only value fails whenever the session is binaural. A null value does not
        /// fail.
        /// </summary>
        private bool HasMonauralRestrictionFailed(FeatureValue fv) => fv?.NeedsMonaural == true && this.SessionPropertiesHandler.IsBinaural;

        /// <summary>
        /// Reads from the domain program, not the device. The result is the feature's stored value,
        /// which may be a FeatureValue or a raw object such as a bool or an int array. -1, an empty
        /// id or a missing program or feature gives null.
        /// </summary>
        public object GetProgramFeatureValue(EarSide side, int programIndex, string featureId)
        {
            object featureValue = null;

            if (side.IsMonaural() && programIndex != -1 && !string.IsNullOrEmpty(featureId))
            {
                var ap = this.Session?.GetActiveProduct(side) as ActiveProduct;

                if (ap != null)
                {
                    var program = ap.AllPrograms.FirstOrDefault(p => p.ProgramIndex == programIndex) as Program;
                    var feature = program?.Features.FirstOrDefault(f => f.FeatureID == featureId);
                    if (feature != null)
                    {
                        featureValue = feature.FeatureValue;
                    }
                }
            }
            return featureValue;
        }

        /// <summary>
        /// Resolves the current program index first. -1 means there is no current program and gives
        /// null.
        /// </summary>
        public object GetCurrentProgramFeatureValue(EarSide side, string featureId)
        {
            object featureValue = null;

            if (side.IsMonaural())
            {
                var programIndex = this.GetCurrentProgramIndex(side);
                if (programIndex != -1)
                {
                    featureValue = this.GetProgramFeatureValue(side, programIndex, featureId);
                }
            }

            return featureValue;
        }

        /// <summary>
        /// Copies visible features of one data type using the Feature copy constructor and removes
        /// hidden binaural values from features flagged NeedsBinaural, whatever the instrument
        /// status. It returns an empty list when the program exists but nothing matches.
        /// </summary>
        public List<IFeature> GetCurrentProgramFeatures(EarSide side, FeatureDataType dataType)
        {
            List<IFeature> features = null;

            if (side.IsMonaural())
            {
                var programIndex = this.GetCurrentProgramIndex(side);
                var program = this.GetProgram(side, programIndex);
                if (program != null)
                {
                    features = new List<IFeature>();
                    var programFeatures = program.Features.Where(fe => fe.DataType == dataType && fe.IsVisible);
                    foreach (Feature featureDomain in programFeatures)
                    {
                        Feature newFeature = new Feature(featureDomain);
                        if (newFeature.NeedsBinaural && newFeature.FeatureValues != null)
                        {
                            var binauralValues = newFeature.FeatureValues.Where(fv => fv.NeedsBinaural && !fv.IsVisible).ToList();
                            if (binauralValues != null)
                            {
                                foreach (FeatureValue value in binauralValues)
                                {
                                    newFeature.FeatureValues.Remove(value);
                                }
                            }
                        }
                        features.Add(newFeature);
                    }
                }
            }

            return features;
        }

        /// <summary>
        /// Same as the data-type overload but selects features by restriction type. Hidden binaural
        /// values are removed from each copy.
        /// </summary>
        public List<IFeature> GetCurrentProgramFeatures(EarSide side, FeatureRestrictionType type)
        {
            List<IFeature> features = null;

            if (side.IsMonaural())
            {
                var programIndex = this.GetCurrentProgramIndex(side);
                var program = this.GetProgram(side, programIndex);
                if (program != null)
                {
                    features = new List<IFeature>();
                    var programFeatures = program.Features.Where(fe => fe.FeatureRestriction == type && fe.IsVisible);
                    foreach (Feature featureDomain in programFeatures)
                    {
                        Feature newFeature = new Feature(featureDomain);
                        if (newFeature.NeedsBinaural && newFeature.FeatureValues != null)
                        {
                            var binauralValues = newFeature.FeatureValues.Where(fv => fv.NeedsBinaural && !fv.IsVisible).ToList();
                            if (binauralValues != null)
                            {
                                foreach (FeatureValue value in binauralValues)
                                {
                                    newFeature.FeatureValues.Remove(value);
                                }
                            }
                        }
                        features.Add(newFeature);
                    }
                }
            }

            return features;
        }

        /// <summary>
        /// Copies every MelodyFeature found among the active product's instrument-level features.
        /// It returns an empty list for a product with none and null when the side or product is
        /// missing.
        /// </summary>
        public List<IMelodyFeature> GetMelodyFeatures(EarSide side)
        {
            List<IMelodyFeature> features = null;

            if (side.IsMonaural())
            {
                if (this.Session.GetActiveProduct(side) is ActiveProduct ap)
                {
                    features = new List<IMelodyFeature>();
                    var mPlayerFeats = ap.Features.Where(fe => fe is MelodyFeature);

                    foreach (Feature feat in mPlayerFeats)
                    {
                        MelodyFeature melFeat = (MelodyFeature)feat;
                        MelodyFeature mFeature = new MelodyFeature(melFeat);
                        features.Add(mFeature);
                    }
                }
            }
            return features;
        }

        /// <summary>
        /// Every instrument-level feature in the PushButton category is cast to MultiButtonFeature,
        /// so any other feature type in that category makes this throw InvalidCastException.
        /// </summary>
        public List<IMultiButtonFeature> GetMultiButtonFeatures(EarSide side)
        {
            List<IMultiButtonFeature> features = null;

            if (side.IsMonaural())
            {
                if (this.Session.GetActiveProduct(side) is ActiveProduct ap)
                {
                    features = new List<IMultiButtonFeature>();
                    var pushBtnFeats = ap.Features.Where(fe => fe.UICategory == UICategories.PushButton);

                    foreach (Feature feat in pushBtnFeats)
                    {
                        MultiButtonFeature btnFeat = (MultiButtonFeature)feat;
                        MultiButtonFeature mbtnFeature = new MultiButtonFeature(btnFeat);
                        features.Add(mbtnFeature);
                    }
                }
            }
            return features;
        }

        /// <summary>
        /// Reads the raw device property, not the domain feature. A value the device returns that
        /// is not an IFeatureValue therefore becomes null.
        /// </summary>
        public IFeatureValue GetCompressionModeOnCurrentProgram(EarSide side)
        {
            IFeatureValue compressionMode = null;

            if (side.IsMonaural())
            {
                int programIndex = this.GetCurrentProgramIndex(side);

                if (programIndex != -1)
                {
                    compressionMode = this.GetFeatureOnProgram(side, programIndex, "JALLERIX.CompressionMode") as IFeatureValue;
                }
            }

            return compressionMode;
        }

        /// <summary>
        /// Returns an empty dictionary when the side is not monaural or there is no device session.
        /// Otherwise it returns whatever the device gains service provides.
        /// </summary>
        public Dictionary<string, int> GetBandSplitCutOffFrequencies(EarSide side)
        {
            var cutOffFrequencies = new Dictionary<string, int>();

            if (side.IsMonaural() && DeviceSession != null)
            {
                cutOffFrequencies = this.DeviceGains.GetBandSplitCutOffFrequencies(side);
            }
            return cutOffFrequencies;
        }

        /// <summary>
        /// Outputs default to a null level and 0 to 0 Hz. Products with the ideal frequency set use
        /// a fixed table keyed by the level value id. Others derive the level and frequencies from
        /// kneepoint, compression ratio and the program's responses. For example, "Level2" on an
        /// ideal-set product gives 4000 to 8500.
        /// </summary>
        public void GetFrequencyLoweringEvaluationGraph(EarSide side, out string level, out short? startingFrequency,
            out short? endingFrequency, int programIndex = -1)
        {
            level = null;
            startingFrequency = 0;
            endingFrequency = 0;

            if (side != EarSide.None && side != EarSide.Both)
            {
                if (programIndex == -1)
                {
                    programIndex = this.GetCurrentProgramIndex(side);
                }

                var kneepointValue = this.GetFeatureOnProgram(side, programIndex, "FreqLow.Kneepoint");
                var compressionRatio = this.GetFeatureOnProgram(side, programIndex, "FreqLow.CompressionRatio");
                var flLevel = this.GetProgramFeatureById(side, "FreqLow.Level", programIndex);

                FrequencyLoweringEvaluation eval = new FrequencyLoweringEvaluation(kneepointValue, compressionRatio, flLevel);

                var product = this.Session.GetActiveProduct(side);

                // Without a product or a visible FreqLow.Level feature, the defaults stay as they
                // are: null level and 0/0 frequencies.
                if (product is null || flLevel is null)
                {
                    return;
                }

                string flLevelValue = ((FeatureValue)flLevel.FeatureValue)?.FeatureValueId;

                // Check if the device supports IdealFrequencySet for FrequencyLowering feature.  If supported, use the level FeatureValue for startingFrequency and endingFrequency
                if (product.ProductStore.HasFrequencySet(FrequencySet.IdealFrequencySet) && flLevelValue != "LevelOff")
                {
                    // Level ids missing from this table, such as a "Level3", still set the level
                    // but leave both frequencies at 0.
                    switch (flLevelValue)
                    {
                        case "Level1":
                        {
                            startingFrequency = 5000;
                            endingFrequency = 8750;
                            break;
                        }

                        case "Level2":
                        {
                            startingFrequency = 4000;
                            endingFrequency = 8500;
                            break;
                        }

                        case "Level4":
                        {
                            startingFrequency = 3500;
                            endingFrequency = 6750;
                            break;
                        }

                        case "Level6":
                        {
                            startingFrequency = 2500;
                            endingFrequency = 6250;
                            break;
                        }
                    }

                    level = flLevelValue;
                }
                else
                {
                    // Frequencies are computed only for a non-empty level other than "LevelOff".
                    // The results are narrowed to short.
                    level = eval.FrequencyLoweringLevel();

                    if (!string.IsNullOrEmpty(level) && level != "LevelOff")
                    {
                        startingFrequency = (short)eval.GetStartingFrequency();
                        endingFrequency = (short)eval.GetEndingFrequency(GetDomainProgram(side, programIndex)?.Responses);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the melody demo on the current device program. A "DelayedActivation" request is
        /// rewritten to a length-specific argument, such as "DelayedActivation10" for a Seconds10
        /// setting, or to an empty string when that feature is absent. ConfigureAwait(true) resumes
        /// on the captured context.
        /// </summary>
        public async Task<object> PlayMelodyAsync(EarSide side, string commandId)
        {
            object result = null;

            if ((side.IsMonaural()) && (DevicePrograms != null))
            {
                var program = DevicePrograms.GetProgram(side, GetCurrentProgramIndex(side));
                if (program != null)
                {
                    if (commandId.Equals(DelayedActivationCommand, StringComparison.Ordinal))
                    {
                        commandId = GetDelayedActivationLength(side);
                    }

                    result = await program.ExecuteCommandAsync(MelodyPlayerDemoCommand, commandId).ConfigureAwait(true);
                }
            }

            return result;
        }

        /// <summary>
        /// Sends the abort command with no argument to the current device program and returns the
        /// device's result unchanged, or null when there is no program.
        /// </summary>
        public async Task<object> StopMelodyAsync(EarSide side)
        {
            object result = null;

            if ((side.IsMonaural()) && (DevicePrograms != null))
            {
                var program = DevicePrograms.GetProgram(side, GetCurrentProgramIndex(side));
                if (program != null)
                {
                    result = await program.ExecuteCommandAsync(MelodyPlayerStopCommand, null);
                }
            }

            return result;
        }

        /// <summary>
        /// The device reports whether the player is done, so playing is its negation. A non-bool or
        /// null answer is treated as not playing.
        /// </summary>
        public async Task<bool> IsMelodyPlayerPlayingAsync(EarSide side)
        {
            bool result = false;

            if ((side.IsMonaural()) && (DevicePrograms != null))
            {
                var program = DevicePrograms.GetProgram(side, GetCurrentProgramIndex(side));
                if (program != null)
                {
                    var isDone = await program.ExecuteCommandAsync(IsDoneCommand, null);

                    if (isDone != null && isDone is bool b)
                    {
                        result = !(b);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The LED demo runs on the main program, not the current one, and only if the device
        /// program offers the LED sequencer command. Otherwise it returns null.
        /// </summary>
        public async Task<object> PlayLedDemo(EarSide side, string commandKey)
        {
            object result = null;

            if ((side.IsMonaural()) && (DevicePrograms != null))
            {
                var program = DevicePrograms.GetMainProgram(side);
                if (program != null && program.CommandExist(LEDDemoCommand))
                {
                    result = await program.ExecuteCommandAsync(LEDDemoCommand, commandKey);
                }
            }

            return result;
        }

        /// <summary>
        /// Right is processed before Left when both bits are set. For each side, feature changes
        /// come first, then offsets on the Satisfy start gains if Satisfy is enabled, then offsets
        /// on the current gains. After both sides, session properties are synced with the device
        /// and a single SolutionApplied event with a null feature id is raised.
        /// </summary>
        public async Task ApplySolution(EarSide side, TBWSolution solution)
        {
            if (((EarSide.Right & side) != 0))
            {
                await this.ApplyFeatures(EarSide.Right, solution.FeatureChanges);
                if (this.Session.GetActiveProduct(EarSide.Right) is IActiveProduct ap && ap.IsSatisfyEnabled)
                {
                    await this.ApplyOffsets(EarSide.Right, solution.Offsets, SatisfyCurves.Start);
                }

                await this.ApplyOffsets(EarSide.Right, solution.Offsets);
            }

            if (((EarSide.Left & side) != 0))
            {
                await this.ApplyFeatures(EarSide.Left, solution.FeatureChanges);
                if (this.Session.GetActiveProduct(EarSide.Left) is IActiveProduct ap && ap.IsSatisfyEnabled)
                {
                    await this.ApplyOffsets(EarSide.Left, solution.Offsets, SatisfyCurves.Start);
                }

                await this.ApplyOffsets(EarSide.Left, solution.Offsets);
            }

            await this.SessionPropertiesHandler.SynchronizeWithDevice();

            if (side != EarSide.None)
            {
                EventHandler.RaiseSolutionApplied(this, new EventArgs<EarSide, string>(side, null));
            }
        }

        /// <summary>
        /// Clones the current program's gains or its Satisfy start gains, adds the offset curve
        /// with the same sound input level to each gain curve, stores the collection back on the
        /// domain program and sends it to the gain handler. For example, a 65 dB offset adds only
        /// to the 65 dB gain curve. Exceptions are logged, not rethrown.
        /// </summary>
        public async Task ApplyOffsets(EarSide side, List<SoundInputLevel> offsets, SatisfyCurves eCurves = SatisfyCurves.EndNone)
        {
            if (eCurves == SatisfyCurves.Current)
            {
                CyveZoLogger.Instance.Log("ApplyOffsets called with Current option", Category.Warning);
                return;
            }

            try
            {
                Program program = GetProgram(side, this.GetCurrentProgramIndex(side));

                if (offsets != null && program != null && offsets.Any())
                {
                    CurveCollection inputLevelsCurveCollection = CurveConversionHelpers.ConvertToDomainCurves(offsets, CyveZoLogger.Instance, CurveType.OutputCompensation);
                    CurveCollection currentGains;

                    if (eCurves == SatisfyCurves.Start)
                    {
                        currentGains = program.SatisfyStartGains.Clone() as CurveCollection;
                    }
                    else
                    {
                        currentGains = program.Gains.Clone() as CurveCollection;
                    }

                    foreach (DomainCurve currentGain in currentGains)
                    {
                        DomainCurve inputLevelOffset = inputLevelsCurveCollection.GetCurveByInputLevel(currentGain.SoundInputLevel) as DomainCurve;
                        if (inputLevelOffset != null)
                        {
                            currentGain.Add(inputLevelOffset);
                        }
                    }

                    if (eCurves == SatisfyCurves.Start)
                    {
                        program.SatisfyStartGains = currentGains;
                    }
                    else
                    {
                        program.Gains = currentGains;
                    }

                    await this.GainsHandler.SetCurrentProgramGain(side, currentGains, eCurves);
                }
            }
            catch (Exception exception)
            {
                CyveZoLogger.Instance.LogException(exception);
            }
        }

        /// <summary>
        /// Each change is applied to the side and, when ear-to-ear is enabled and the change counts
        /// as synchronized, to the opposite side too. An exception stops the remaining changes and
        /// is only logged.
        /// </summary>
        public async Task ApplyFeatures(EarSide side, List<TBWFeatureChange> featureChanges)
        {
            try
            {
                if (featureChanges != null)
                {
                    foreach (TBWFeatureChange featureChange in featureChanges)
                    {
                        // Primary
                        await this.ApplyFeatures(side, featureChange);

                        // Secondary
                        bool isChangeSynchronized = IsSynchronized(side, featureChange);
                        if (this.Session.IsEarToEarEnabled && isChangeSynchronized)
                        {
                            await this.ApplyFeatures(side.ReturnOppositeSide(), featureChange);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                CyveZoLogger.Instance.LogException(exception);
            }
        }

        /// <summary>
        /// Unsynchronized changes never mirror. Binaural sides and non-TSG ids always mirror. A TSG
        /// id on a monaural side mirrors only if the ear-to-ear handler reports TSG as set.
        /// Upper-casing makes "Tsg." and "E2E.TSG" ids both count as TSG.
        /// </summary>
        private bool IsSynchronized(EarSide side, TBWFeatureChange featureChange)
        {
            if (!featureChange.IsSynchronized)
            {
                return false;
            }

            if (side.IsBinaural() || !featureChange.FeatureID.ToUpper().Contains("TSG"))
            {
                return true;
            }

            return this.EarToEarHandler.IsTsgSet();
        }

        /// <summary>
        /// Runs only when both products have configurable button events. Each side must have
        /// exactly one button feature currently set to VolumeUp or to VolumeDown; if a side has
        /// both or neither, nothing changes. Otherwise both features go back to their defaults in
        /// the domain and on the device, without events.
        /// </summary>
        internal void ResetVolumeUpDownValues(ActiveProduct apRight, ActiveProduct apLeft)
        {
            if (apRight?.ProductStore is null || apLeft?.ProductStore is null || !apRight.HasConfigurableButtonEvents() || !apLeft.HasConfigurableButtonEvents())
            {
                return;
            }

            bool isMBLeft = apLeft.ProductStore.IsMultiButtonDevice;
            bool isMBRight = apRight.ProductStore.IsMultiButtonDevice;

            Feature rightVolumeUp = HasFeatureWithMultiButtonVolumeUpDown(apRight, "VolumeUp");
            Feature rightVolumeDown = HasFeatureWithMultiButtonVolumeUpDown(apRight, "VolumeDown");

            // We need to ensure we only have either VolumeUp or VolumeDown on the instrument.  If both exist on the same instrument we don't perform any operation to make sure the instrument remains in a valid state
            if (!((rightVolumeUp is null) ^ (rightVolumeDown is null)))
            {
                return;
            }

            Feature leftVolumeUp = HasFeatureWithMultiButtonVolumeUpDown(apLeft, "VolumeUp");
            Feature leftVolumeDown = HasFeatureWithMultiButtonVolumeUpDown(apLeft, "VolumeDown");

            // We need to ensure we only have either VolumeUp or VolumeDown on the instrument.  If both exist on the same instrument we don't perform any operation to make sure the instrument remains in a valid state
            if (!((leftVolumeUp is null) ^ (leftVolumeDown is null)))
            {
                return;
            }

            // After the two exclusive-or checks, exactly one of each pair is non-null, so these
            // coalesce to that single feature.
            Feature effectiveRightVolumeUpDown = rightVolumeUp ?? rightVolumeDown;
            Feature effectiveLeftVolumeUpDown = leftVolumeUp ?? leftVolumeDown;

            if (effectiveRightVolumeUpDown is not null && effectiveLeftVolumeUpDown is not null)
            {
                object rightEffectiveDefaultValue = effectiveRightVolumeUpDown.DefaultFeatureValue;
                object leftEffectiveDefaultValue = effectiveLeftVolumeUpDown.DefaultFeatureValue;

                if (rightEffectiveDefaultValue is not null && leftEffectiveDefaultValue is not null)
                {
                    // The domain is updated here before SetInstrumentFeature writes the same
                    // defaults to the device with events suppressed.
                    effectiveRightVolumeUpDown.FeatureValue = rightEffectiveDefaultValue;
                    effectiveLeftVolumeUpDown.FeatureValue = leftEffectiveDefaultValue;

                    SetInstrumentFeature(EarSide.Right, effectiveRightVolumeUpDown.FeatureID, rightEffectiveDefaultValue, false);
                    SetInstrumentFeature(EarSide.Left, effectiveLeftVolumeUpDown.FeatureID, leftEffectiveDefaultValue, false);
                }
            }
        }

        /// <summary>
        /// Works on the current program. Curve features go through the EVFT path, Directionality is
        /// switched to the ear-to-ear mapped value when both the requested and mapped values are
        /// visible, and compression mode is pushed to the gain handler. Every found feature then
        /// gets the generic typed change and is written back, raising a feature-changed event.
        /// </summary>
        private async Task ApplyFeatures(EarSide side, TBWFeatureChange featureChange)
        {
            List<string> changedFeatureIDs = new List<string>();
            Program program = GetProgram(side, this.GetCurrentProgramIndex(side));

            Feature feature = program.Features.FirstOrDefault(f => f.FeatureID == featureChange.FeatureID);
            if (feature != null)
            {
                if (feature.DataType == FeatureDataType.Curve)
                {
                    this.ApplyEVFTFeature(side, feature, featureChange);
                    EventHandler.RaiseCurrentProgramFeatureChanged(this, new EventArgs<EarSide, string>(side, feature.FeatureID));
                }
                else if (feature.FeatureID == "Directionality")
                {
                    if (feature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == featureChange.Value && fv.IsVisible) != null)
                    {
                        string mappedID = this.EarToEarHandler.GetMappedPassiveFeatureValueID(featureChange.Value);
                        if (feature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == mappedID && fv.IsVisible) != null)
                        {
                            // Replacing the request value makes the absolute change applied below
                            // select the mapped id rather than the originally requested one.
                            featureChange.Value = mappedID;
                            feature.FeatureValue = feature.FeatureValues.Where(fv => fv.FeatureValueId == mappedID).First();
                        }
                    }
                }
                else if (feature.FeatureID == "JALLERIX.CompressionMode" && side.IsMonaural())
                {
                    // Wide is used only when no value id matches. If the id exists but does not
                    // parse as a CurveCompressionMode, TryParse leaves the enum's zero value
                    // instead.
                    var fvFeature = feature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == featureChange.Value);
                    var compressionMode = CurveCompressionMode.Wide;
                    string featureValueId = fvFeature?.FeatureValueId;
                    if (!string.IsNullOrWhiteSpace(featureValueId))
                    {
                        Enum.TryParse(featureValueId, out compressionMode);
                    }
                    await this.FittingFramework.Gain.SetCurrentProgramCompressionMode(side, compressionMode, false);
                    // The ID is added again after this block, so SolutionApplied fires twice for
                    // JALLERIX.CompressionMode.
                    changedFeatureIDs.Add(feature.FeatureID);
                }

                changedFeatureIDs.Add(feature.FeatureID);

                // The typed change is applied to the domain feature and then written through
                // SetFeatureOnCurrentProgram, so the device write and the LE Audio mirroring use
                // the new value.
                this.ApplyFeatureChangeBasedOnType(feature, featureChange, side);
                await this.SetFeatureOnCurrentProgram(side, feature.FeatureID, feature.FeatureValue);

                foreach (var changedFeatureID in changedFeatureIDs)
                {
                    EventHandler.RaiseSolutionApplied(this, new EventArgs<EarSide, string>(side, changedFeatureID));
                }
            }
        }

        /// <summary>
        /// Picks the button-control ids valid for the device type: six on multi-button devices, two
        /// otherwise. It returns the first such feature whose current value is featureValueId, or
        /// null. Once a match is found, later candidates are skipped.
        /// </summary>
        private Feature HasFeatureWithMultiButtonVolumeUpDown(ActiveProduct ap, string featureValueId)
        {
            if (ap?.ProductStore is null)
            {
                return null;
            }

            bool isMBDevice = ap.ProductStore.IsMultiButtonDevice;
            Feature feature = null;

            foreach (Feature candidate in ap.Features)
            {
                if (candidate != null)
                {
                    if (IsMultiButtonControlFeature(candidate.FeatureID, isMBDevice))
                    {
                        if (feature is null)
                        {
                            feature = GetFeatureWithValueSet(ap, candidate.FeatureID, featureValueId);
                        }
                    }
                }
            }

            return feature;
        }

        private Feature GetFeatureWithValueSet(ActiveProduct ap, string featureId, string featureValueId)
        {
            return ap?.Features?.Find(f => f.FeatureID == featureId && f.IsSetToFeatureValueId(featureValueId));
        }

        /// <summary>
        /// Reads the device property using the raw featureId, without mapping it to a device id.
        /// DevicePrograms is used without a null check.
        /// </summary>
        internal object GetFeatureOnProgram(EarSide side, int programIndex, string featureId)
        {
            object featureValue = null;
            var program = DevicePrograms.GetProgram(side, programIndex);

            if (program != null && program.PropertyExist(featureId))
            {
                featureValue = program.GetProperty(featureId).Get();
            }

            return featureValue;
        }

        /// <summary>
        /// Limit is an index into the feature's value list and is parsed with the invariant
        /// culture, so non-numeric text throws FormatException. An unknown change type throws
        /// DFuseException.
        /// </summary>
        private void ApplyFeatureChangeBasedOnType(Feature feature, TBWFeatureChange featureChange, EarSide side)
        {
            if (feature != null && featureChange != null)
            {
                int? featureChangeLimit = null;
                if (String.IsNullOrEmpty(featureChange.Limit) == false)
                {
                    featureChangeLimit = int.Parse(featureChange.Limit, System.Globalization.CultureInfo.InvariantCulture);
                }
                switch (featureChange.Type)
                {
                    case FeatureChangeType.FEATURE_CHANGE_RELATIVE:
                        this.ApplyRelativeFeatureChange(feature, featureChange, featureChangeLimit);
                        break;
                    case FeatureChangeType.FEATURE_CHANGE_ABSOLUTE:
                        this.ApplyAbsoluteFeatureChange(feature, featureChange, side);
                        break;
                    case FeatureChangeType.FEATURE_CHANGE_EXTREME:
                        this.ApplyExtremeFeatureChange(feature, featureChange, featureChangeLimit);
                        break;
                    default:
                        throw new DFuseException("Unknown feature change type: " + featureChange.Type, ExceptionSeverity.Error);
                }
            }
        }

        /// <summary>
        /// Moves the current value's position by delta. For example, with values [A,B,C,D], current
        /// B and delta +3, the index becomes 4; with limit 2 it is clamped to C, and without a
        /// limit it is out of range so nothing changes. A decrease with a limit is floored at 0. A
        /// current value not in the list starts at -1.
        /// </summary>
        private void ApplyRelativeFeatureChange(Feature feature, TBWFeatureChange featureChange, int? featureChangeLimit)
        {
            if (feature != null && featureChange != null)
            {
                FeatureValue featureValue = feature.FeatureValue as FeatureValue;
                int index = feature.FeatureValues.ToList().IndexOf(featureValue);
                // Convert.ToInt16 throws for text that is not an integer or lies outside the short
                // range.
                int delta = Convert.ToInt16(featureChange.Value, System.Globalization.CultureInfo.InvariantCulture);
                index += delta;

                if (featureChangeLimit != null)
                {
                    // slightly different technique here: if increasing, make sure we don't go over the limit.
                    // If decreasing, we don't want to end up with -1 (or less)
                    if (delta > 0)
                    {
                        index = Math.Min(index, featureChangeLimit.Value);
                    }
                    else
                    {
                        index = Math.Max(0, index);
                    }
                }

                if (index >= 0 && index < feature.FeatureValues.Count)
                {
                    feature.FeatureValue = feature.FeatureValues.ToList()[index];
                }
            }
        }

        /// <summary>
        /// Mix-in features return to their default on every program, without events. AfxdfsInitFree
        /// goes through the side-level init-free reset. Any other feature, or null, is ignored.
        /// </summary>
        internal async Task ResetSharedValueToDefault(EarSide side, Feature feature)
        {
            if (feature is null)
            {
                return;
            }

            if (feature.IsMixInFeature)
            {
                await this.SetFeatureToDefaultOnAllPrograms(side, feature.FeatureID);
            }
            else if (feature.FeatureID == "AfxdfsInitFree")
            {
                await ResetInitFreeSharedValue(side);
            }
        }

        #region technical design methods

        /// <summary>
        /// Returns an empty string for every id except the two phone-streaming ids. Even those map
        /// only on Pearl or newer algorithm packages; a null package compares false.
        /// </summary>
        private string GetSynchronizedFeatureId(EarSide side, string featureId)
        {
            var result = string.Empty;

            if (featureId != "CodecBassBoostPhone" && featureId != "iPhone.MicBalance")
            {
                return result;
            }

            var ap = this.Session.GetActiveProduct(side) as ActiveProduct;

            if (ap != null)
            {
                var algoPackage = ap.ProductStore?.AlgoPackage;
                if (algoPackage >= AlgoPackage.Pearl)
                {
                    switch (featureId)
                    {
                        case "CodecBassBoostPhone":
                            result = "CodecBassBoostLeAudio";
                            break;
                        case "iPhone.MicBalance":
                            result = "MicStreamingLeAudioBalance";
                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Only mix-in features are recalculated, and they get their default written to every
        /// program with events.
        /// </summary>
        internal async Task RecalculateSharedFeature(Feature feature, EarSide side)
        {
            if (feature is null)
            {
                return;
            }

            if (feature.IsMixInFeature)
            {
                await this.SetMixInStreamingSharedValue(feature, side, feature.DefaultFeatureValue);
            }
        }

        /// <summary>
        /// Recomputes init-free on each program first, then stores and applies the shared value,
        /// which is true unless MaRIE features and restrictions are in use.
        /// </summary>
        internal async Task ResetInitFreeSharedValue(Feature feature, EarSide side)
        {
            if (feature.FeatureID == "AfxdfsInitFree")
            {
                await this.RecalculateInitFreeOnAllPrograms(side);
                await this.SetInitFreeSharedValue(side, !this.SessionPropertiesHandler.UseMaRIEFeaturesAndRestrictions());
            }
        }

        /// <summary>
        /// For each enabled AfxdfsInitFree feature, visibility and value become the same bool: the
        /// feature's default, forced false under MaRIE restrictions. The value is written without
        /// events, and frequency lowering is turned off afterwards whatever that bool is.
        /// </summary>
        private async Task RecalculateInitFreeOnAllPrograms(EarSide side)
        {
            var ap = this.SessionPropertiesHandler.GetActiveProduct(side);

            if (ap != null)
            {
                foreach (Program program in ap.AllPrograms)
                {
                    if (program?.Features != null)
                    {
                        var afxdfsInitFreefeature = program.Features.FirstOrDefault(f => f.FeatureID == "AfxdfsInitFree");
                        if (afxdfsInitFreefeature != null && afxdfsInitFreefeature.Enabled)
                        {
                            bool visible = !this.SessionPropertiesHandler.UseMaRIEFeaturesAndRestrictions() && (bool)(afxdfsInitFreefeature.DefaultFeatureValue);
                            afxdfsInitFreefeature.IsVisible = visible;
                            await this.SetFeatureOnProgram(side, program.ProgramIndex, "AfxdfsInitFree", visible, false);
                            await this.TurnOffFrequencyLowering(side, program);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gives the feature the category, visibility and current value of the same feature in use
        /// on the other side; a value the feature does not offer leaves its current value.
        /// </summary>
        internal void SyncFeaturesPropertiesOnSingleSide(Feature feature, Feature sourceFeature, UICategories uiCategory)
        {
            feature.UICategory = uiCategory;
            feature.IsVisible = sourceFeature.IsVisible;
            // Values with no counterpart in the source keep their own visibility. Only values
            // matched by FeatureValueId are synced.
            foreach (var featureValue in feature.FeatureValues ?? new List<FeatureValue>())
            {
                var sourceValue = sourceFeature.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == featureValue.FeatureValueId);
                if (sourceValue != null)
                {
                    featureValue.IsVisible = sourceValue.IsVisible;
                }
            }

            var currentValueId = (sourceFeature.FeatureValue as FeatureValue)?.FeatureValueId;
            feature.FeatureValue = feature.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == currentValueId) ?? feature.FeatureValue;
        }

        /// <summary>
        /// Puts the feature of the side back to its default value in the domain; the caller writes it to the device.
        /// </summary>
        internal Task ResetLocalFeatureValuesBasedOnAssociatedFeature(EarSide side, Feature feature)
        {
            // Affects only the domain feature for a Left or Right side that has a default. It
            // completes synchronously.
            if (side.IsMonaural() && feature?.DefaultFeatureValue != null)
            {
                feature.FeatureValue = feature.DefaultFeatureValue;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Compares by reference with the program's "LevelOff" value object and writes it with
        /// events when the current value differs. If the program lacks the FreqLow.Level feature,
        /// both sides are null and nothing is written.
        /// </summary>
        public async Task TurnOffFrequencyLowering(EarSide side, Program program)
        {
            if (program != null)
            {
                var flLevelFeature = program.Features?.FirstOrDefault(f => f.FeatureID == "FreqLow.Level");
                var flLevelOffValue = flLevelFeature?.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == "LevelOff");

                if (flLevelFeature?.FeatureValue != flLevelOffValue)
                {
                    await SetFeatureOnProgram(side, program.ProgramIndex, "FreqLow.Level", flLevelOffValue, true);
                }
            }
        }

        /// <summary>
        /// Applies only to AfxdfsInitFree and mix-in features. The value is copied from the first
        /// other program that has the feature with a non-null value, for example from program 0
        /// into program 2, and written with events. If no such program exists, nothing happens.
        /// </summary>
        internal async Task SetFeatureToSharedValue(EarSide side, Feature feature, int programIndex)
        {
            if (side.IsMonaural() && this.Session is not null && feature is not null && (feature.FeatureID == "AfxdfsInitFree" || feature.IsMixInFeature))
            {
                var ap = this.Session.GetActiveProduct(side);
                if (ap?.AllPrograms is not null)
                {
                    Program firstProgram =
                        ap.AllPrograms
                            .FirstOrDefault(p => p.ProgramIndex != programIndex && p.HasFeature(feature.FeatureID) &&
                                                 (p as Program)?.Features.FirstOrDefault(f => f.FeatureID == feature.FeatureID)?
                                                 .FeatureValue != null) as Program;
                    Feature foundFeature = firstProgram?.Features.FirstOrDefault(f => f.FeatureID == feature.FeatureID);
                    if (foundFeature is not null && foundFeature.FeatureValue is not null)
                    {
                        await this.SetFeatureOnProgram(side, programIndex, feature.FeatureID, foundFeature.FeatureValue);
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// An id that is not in the value list sets the current value to null.
        /// </summary>
        private void ApplyAbsoluteFeatureChange(Feature feature, TBWFeatureChange featureChange, EarSide side)
        {
            if (feature != null && featureChange != null)
            {
                feature.FeatureValue = feature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == featureChange.Value);
            }
        }

        /// <summary>
        /// MAX selects the last value, or the limit index if that is lower. MIN selects the first
        /// value, or the limit index when a limit exists, so the limit acts as a floor there. For
        /// example, with five values and limit 2, both MAX and MIN land on index 2. Other strings
        /// leave the value unchanged.
        /// </summary>
        private void ApplyExtremeFeatureChange(Feature feature, TBWFeatureChange featureChange, int? featureChangeLimit)
        {
            if (feature != null && featureChange != null)
            {
                switch (featureChange.Value.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                {
                    case "MAX":
                        if (featureChangeLimit != null)
                        {
                            feature.FeatureValue = feature.FeatureValues.ToList()[Math.Min(feature.FeatureValues.Count - 1, featureChangeLimit.Value)];
                        }
                        else
                        {
                            feature.FeatureValue = feature.FeatureValues.ToList()[feature.FeatureValues.Count - 1];
                        }
                        break;

                    case "MIN":
                        if (featureChangeLimit != null)
                        {
                            feature.FeatureValue = feature.FeatureValues.ToList()[Math.Max(0, featureChangeLimit.Value)];
                        }
                        else
                        {
                            feature.FeatureValue = feature.FeatureValues.ToList()[0];
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Handles only EVFT.Volume.GainDepths and edits an int array of per-index gains. Bounds
        /// come from the default values of the maximum and minimum features. For example, with
        /// [2,5,8], range -10 to 10, indexes "0,2" and relative +4, the result is [6,5,10]. Any
        /// exception is logged and leaves the feature unchanged.
        /// </summary>
        public void ApplyEVFTFeature(EarSide side, Feature feature, TBWFeatureChange featureChange)
        {
            try
            {
                if (feature.FeatureID == "EVFT.Volume.GainDepths")
                {
                    var p = GetProgram(side, this.GetCurrentProgramIndex(side));

                    var gainMax = p.Features.FirstOrDefault(x => x.FeatureID == "EVFT.VolumesMaximumValue");
                    if (gainMax == null)
                    {
                        return;
                    }

                    // The bounds are parsed from the defaults' string forms. If either bound
                    // feature is missing, the method returns before anything changes.
                    int gainMaximum = int.Parse(gainMax.DefaultFeatureValue.ToString());

                    var gainMin = p.Features.FirstOrDefault(x => x.FeatureID == "EVFT.VolumesMinimumValue");
                    if (gainMin == null)
                    {
                        return;
                    }

                    int gainMinimum = int.Parse(gainMin.DefaultFeatureValue.ToString());

                    int[] indexes = null;
                    if (String.IsNullOrEmpty(featureChange.Indexes))
                    {
                        throw new DFuseException("feature change indexes is missing or empty", ExceptionSeverity.Error);
                    }
                    if (featureChange.Indexes == "All")
                    {
                        // "All" expands to every position of the current array.
                        indexes = new int[(feature.FeatureValue as Array).Length];
                        for (int k = 0; k < (feature.FeatureValue as Array).Length; k++)
                        {
                            indexes[k] = k;
                        }
                    }
                    else
                    {
                        string[] split_string = featureChange.Indexes.Split(',');
                        if (split_string.Length == 0)
                        {
                            throw new DFuseException("feature change indexes is invalid", ExceptionSeverity.Error);
                        }
                        indexes = new int[split_string.Length];
                        for (int i = 0; i < split_string.Length; i++)
                        {
                            // int.Parse accepts surrounding whitespace, so "0, 2" works. An index
                            // beyond the array throws from GetValue and ends in the catch below.
                            indexes[i] = int.Parse(split_string[i], System.Globalization.CultureInfo.InvariantCulture);
                            if (indexes[i] < 0 && indexes[i] >= ((int[])feature.FeatureValue).Length)
                            {
                                throw new DFuseException("feature change index is out of range ", ExceptionSeverity.Error);
                            }
                        }
                    }

                    // Each element must unbox to int, otherwise the cast throws and the method
                    // exits through the catch.
                    Array oldArray = (Array)((Array)feature.FeatureValue).Clone();

                    int[] values = new int[oldArray.Length];
                    for (int i = 0; i < oldArray.Length; ++i)
                    {
                        values[i] = (int)oldArray.GetValue(i);
                    }
                    for (int j = 0; j < indexes.Length; j++)
                    {
                        int index = indexes[j];
                        int value = (int)oldArray.GetValue(index);

                        switch (featureChange.Type)
                        {
                            case FeatureChangeType.FEATURE_CHANGE_RELATIVE:
                                int delta;
                                delta = Convert.ToInt16(featureChange.Value, System.Globalization.CultureInfo.InvariantCulture);

                                value = value + delta;
                                // A positive delta is capped at the maximum. A zero or negative
                                // delta is floored at the minimum.
                                if (delta > 0)
                                {
                                    value = Math.Min(value, gainMaximum);
                                }
                                else
                                {
                                    value = Math.Max(value, gainMinimum);
                                }
                                break;
                            case FeatureChangeType.FEATURE_CHANGE_ABSOLUTE:
                                // "Default" takes the same position from the default array. Any
                                // other value is parsed and clamped into the min-max range, so 15
                                // with a maximum of 10 becomes 10.
                                if (featureChange.Value == "Default")
                                {
                                    value = (int)(feature.DefaultFeatureValue as Array).GetValue(index);
                                }
                                else
                                {
                                    value = Convert.ToInt16(featureChange.Value, System.Globalization.CultureInfo.InvariantCulture);
                                    value = Math.Max(Math.Min(value, gainMaximum), gainMinimum);
                                }
                                break;
                            case FeatureChangeType.FEATURE_CHANGE_EXTREME:
                                switch (featureChange.Value.ToUpper(System.Globalization.CultureInfo.InvariantCulture))
                                {
                                    case "MAX":
                                        value = gainMaximum;
                                        break;

                                    case "MIN":
                                        value = gainMinimum;
                                        break;
                                }
                                break;
                            default:
                                throw new DFuseException("Unknown feature change type: " + featureChange.Type, ExceptionSeverity.Error);
                        }

                        oldArray.SetValue(value, index);
                        values[index] = value;
                    }
                    // Only the domain value is replaced here; the caller ApplyFeatures writes it
                    // to the device and raises events.
                    feature.FeatureValue = values;
                }
            }
            catch (Exception exception)
            {
                CyveZoLogger.Instance.LogException(exception);
            }
        }

        /// <summary>
        /// The domain instrument feature is updated first, even when the device lacks the property.
        /// A FeatureValue is then converted to its device id and written to the main program. If
        /// the property does not exist, the method logs and returns before any event is raised.
        /// </summary>
        public void SetInstrumentFeature(EarSide side, string featureId, object featureValueID, bool fireEvent = true)
        {
            if (DeviceSession != null)
            {
                UpdateInstrumentFeatureToDomain(side, featureId, featureValueID);

                object actualValue = GetActualFeatureValue(featureValueID);

                string ratatoskFeatureId = GetRatatoskIDForInstrumentFeature(side, featureId);

                if (string.IsNullOrEmpty(ratatoskFeatureId) || DevicePrograms.GetMainProgram(side)?.PropertyExist(ratatoskFeatureId) != true)
                {
                    CyveZoLogger.Instance.Log($"feature doesn't exists on device, skip set instrument feature: {ratatoskFeatureId}", Category.Info);
                    return;
                }
                else
                {
                    CyveZoLogger.Instance.Log($"FeatureValue:: FeatureId={featureId} ValueId={featureValueID} RatatoskId={ratatoskFeatureId}", Category.Debug);
                    DevicePrograms.GetMainProgram(side).GetProperty(ratatoskFeatureId).Set(actualValue);
                }

                if (fireEvent)
                {
                    EventHandler.RaiseInstrumentFeatureChanged(this, new EventArgs<EarSide, string>(side, featureId));
                }
            }
        }

        /// <summary>
        /// Sets both LED player switches to the same bool on the main program, each only if the
        /// device has it. The domain product must exist but is not modified.
        /// </summary>
        public void EnableDisableLEDControls(EarSide side, bool enable)
        {
            if (side.IsMonaural())
            {
                var activeProduct = this.Session.GetActiveProduct(side) as ActiveProduct;
                var program = DevicePrograms.GetMainProgram(side);

                if (activeProduct != null && program != null)
                {
                    if (program.PropertyExist("Os.IsLedPlayerStatusEnabled"))
                    {
                        program.GetProperty("Os.IsLedPlayerStatusEnabled").Set(enable);
                    }

                    if (program.PropertyExist("Os.IsLedPlayerEnabled"))
                    {
                        program.GetProperty("Os.IsLedPlayerEnabled").Set(enable);
                    }
                }
            }
        }

        /// <summary>
        /// Records the flag on the domain product, then sets the short press to ProgramShift and
        /// the long press to SasMode, or both to "None" when disabling. The domain button features
        /// themselves are not updated.
        /// </summary>
        public void EnableDisablePushButton(EarSide side, bool enable)
        {
            if (side.IsMonaural())
            {
                var activeProduct = this.Session.GetActiveProduct(side) as ActiveProduct;
                var program = DevicePrograms.GetMainProgram(side);

                if (activeProduct != null && program != null)
                {
                    activeProduct.PBEnabled = enable;

                    if (program.PropertyExist("Os.ButtonShortEvent"))
                    {
                        program.GetProperty("Os.ButtonShortEvent").Set(enable ? "ProgramShift" : "None");
                    }

                    if (program.PropertyExist("Os.ButtonLongEvent"))
                    {
                        program.GetProperty("Os.ButtonLongEvent").Set(enable ? "SasMode" : "None");
                    }
                }
            }
        }

        /// <summary>
        /// Records the flag, then maps the short up and down presses to VolumeUp and VolumeDown, or
        /// both to "None". Only the device properties that exist are written.
        /// </summary>
        public void EnableDisableVolumeControl(EarSide side, bool enable)
        {
            if (side.IsMonaural())
            {
                var activeProduct = this.Session.GetActiveProduct(side) as ActiveProduct;
                var program = DevicePrograms.GetMainProgram(side);

                if (activeProduct != null && program != null)
                {
                    activeProduct.VCEnabled = enable;

                    if (program.PropertyExist("Os.VolumeUpShortEvent"))
                    {
                        program.GetProperty("Os.VolumeUpShortEvent").Set(enable ? "VolumeUp" : "None");
                    }

                    if (program.PropertyExist("Os.VolumeDownShortEvent"))
                    {
                        program.GetProperty("Os.VolumeDownShortEvent").Set(enable ? "VolumeDown" : "None");
                    }
                }
            }
        }

        /// <summary>
        /// Requires the VC device option. The down event is checked last, so its recognised value
        /// decides the result. For example, up=VolumeUp with down=None gives false. An unrecognised
        /// value leaves the previous result in place.
        /// </summary>
        public bool IsVolumeControlEnabled(EarSide side)
        {
            bool result = false;

            if (side.IsMonaural())
            {
                var activeProduct = this.Session.GetActiveProduct(side) as ActiveProduct;
                var program = DevicePrograms.GetMainProgram(side);

                if (activeProduct != null && activeProduct.HasDeviceOption(DeviceOptions.VC))
                {
                    if (program != null)
                    {
                        if (program.PropertyExist("Os.VolumeUpShortEvent"))
                        {
                            string volumeUpValue = program.GetProperty("Os.VolumeUpShortEvent").Get() as string;

                            if (volumeUpValue == "None")
                            {
                                result = false;
                            }
                            else if (volumeUpValue == "VolumeUp")
                            {
                                result = true;
                            }
                        }
                        if (program.PropertyExist("Os.VolumeDownShortEvent"))
                        {
                            string volumeDownValue = program.GetProperty("Os.VolumeDownShortEvent").Get() as string;

                            if (volumeDownValue == "None")
                            {
                                result = false;
                            }
                            else if (volumeDownValue == "VolumeDown")
                            {
                                result = true;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Requires the PushButton device option. The long press is consulted only when the short
        /// press did not already enable it. For example, short=None with long=SasMode gives true.
        /// </summary>
        public bool IsPushButtonEnabled(EarSide side)
        {
            bool result = false;

            if (side.IsMonaural())
            {
                var activeProduct = this.Session.GetActiveProduct(side) as ActiveProduct;
                var program = DevicePrograms.GetMainProgram(side);

                if (activeProduct != null && activeProduct.HasDeviceOption(DeviceOptions.PushButton))
                {
                    if (program != null)
                    {
                        if (program.PropertyExist("Os.ButtonShortEvent"))
                        {
                            string pbShortValue = program.GetProperty("Os.ButtonShortEvent").Get() as string;
                            if (pbShortValue == "None")
                            {
                                result = false;
                            }
                            else if (pbShortValue == "ProgramShift")
                            {
                                result = true;
                            }
                        }

                        if (!result && program.PropertyExist("Os.ButtonLongEvent"))
                        {
                            string pbLongValue = program.GetProperty("Os.ButtonLongEvent").Get() as string;
                            if (pbLongValue == "None")
                            {
                                result = false;
                            }
                            else if (pbLongValue == "SasMode")
                            {
                                result = true;
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Both checks Right and asks Left only if Right is not true. The result starts unset,
        /// becomes true at the first bool feature found, and any mismatch makes it false for good.
        /// Without areAllTrue, a program's scan stops at its first matching feature. For example,
        /// (A,true),(B,true) with A true returns true without checking B. No bool features gives
        /// false.
        /// </summary>
        public bool AreBoolFeaturesEnabled(EarSide side, int programIndex = -1, bool areAllTrue = false, params Tuple<string, bool>[] featureIDsWithValues)
        {
            bool? result = false;

            if (featureIDsWithValues is not null && featureIDsWithValues.Any())
            {
                if (side == EarSide.Both)
                {
                    result = this.AreBoolFeaturesEnabled(EarSide.Right, programIndex, areAllTrue, featureIDsWithValues);
                    if (result is null || result == false)
                    {
                        result = this.AreBoolFeaturesEnabled(EarSide.Left, programIndex, areAllTrue, featureIDsWithValues);
                    }
                }
                else if (side != EarSide.None)
                {
                    result = null;
                    var ap = this.Session.GetActiveProduct(side) as ActiveProduct;

                    if (ap?.AllPrograms is not null)
                    {
                        foreach (var program in ap.AllPrograms)
                        {
                            if (program is not null)
                            {
                                if (program.ProgramIndex == programIndex || programIndex == -1)
                                {
                                    foreach (Tuple<string, bool> featureIDWithValues in featureIDsWithValues)
                                    {
                                        if (featureIDWithValues is not null && featureIDWithValues.Item1 is not null &&
                                            !String.IsNullOrWhiteSpace(featureIDWithValues.Item1))
                                        {
                                            var feature = (program as Program)?.Features?.FirstOrDefault(f => f?.FeatureID == featureIDWithValues.Item1);
                                            if (feature?.FeatureValue is bool)
                                            {
                                                if (!result.HasValue)
                                                {
                                                    result = true;
                                                }
                                                result = (bool)feature.FeatureValue == featureIDWithValues.Item2
                                                    ? result
                                                    : false;
                                                if (result.Value && !areAllTrue)
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    // A specific program index stops after that program. -1 keeps
                                    // scanning every program, so a mismatch in a later program can
                                    // still turn the result false.
                                    if (programIndex != -1)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (result is null)
            {
                result = false;
            }
            return result.Value;
        }

        /// <summary>
        /// Returns a clone of the product's LED features so callers cannot alter the domain list,
        /// or null for a non-monaural side or missing data.
        /// </summary>
        public List<LedFeature> GetLedFeatures(EarSide side)
        {
            List<LedFeature> features = null;

            if (side.IsMonaural())
            {
                var ap = this.Session.GetActiveProduct(side) as ActiveProduct;
                if (ap != null && ap.LedFeatures != null)
                {
                    features = CyveZo.XPlatform.Common.Utils.Clone(ap.LedFeatures) as List<LedFeature>;
                }
            }
            return features;
        }

        /// <summary>
        /// Matches the environment by XML_NAME_ID and returns a new list of its features. It
        /// returns null when the product or the environment is missing.
        /// </summary>
        public IEnumerable<IFeature> GetFeatures(EarSide side, string environmentID)
        {
            var activeProduct = this.Session.GetActiveProduct(side);

            if (activeProduct == null)
            {
                return null;
            }

            DomainEnvironment environment = activeProduct.SupportedEnvironments.FirstOrDefault(ev => ev.XML_NAME_ID == environmentID);

            IEnumerable<IFeature> features = null;
            if (environment != null)
            {
                features = environment.Features.ToList();
            }

            return features;
        }

        #region private methods

        /// <summary>
        /// Differs when any of the six button ids has a different value id on the two sides. A
        /// feature missing on both sides counts as equal, and missing on only one side counts as
        /// different.
        /// </summary>
        internal bool AreMultiButtonSettingsDifferent()
        {
            if (_MultiButtonFeatureIds == null || !_MultiButtonFeatureIds.Any())
            {
                return false;
            }

            bool result = true;

            foreach (var key in _MultiButtonFeatureIds ?? Array.Empty<string>())
            {
                result &= this.CompareHIFeatureValuesOnSides(key);
            }

            return !result;
        }

        /// <summary>
        /// Clears the cached value for an exact Left or Right side. Under MaRIE restrictions each
        /// program's init-free is written false. Otherwise visibility, Enabled and UIEnabled all
        /// become !ShowMSGCurve and the same bool is written. No events are raised.
        /// </summary>
        public async Task ResetInitFreeSharedValue(EarSide side)
        {
            if (side == EarSide.Left)
            {
                _InitFreeLeftValue = null;
            }

            if (side == EarSide.Right)
            {
                _InitFreeRightValue = null;
            }

            bool supportsDooku1OrNewer = this.SessionPropertiesHandler.SupportsDooku1OrNewer;
            var ap = this.Session.GetActiveProduct(side);

            if (ap != null)
            {
                foreach (Program program in ap.AllPrograms)
                {
                    if (program != null && program.Features != null)
                    {
                        var afxdfFeature = program.Features.FirstOrDefault(f => f.FeatureID == "AfxdfsInitFree");

                        if (afxdfFeature != null)
                        {
                            if (this.SessionPropertiesHandler.UseMaRIEFeaturesAndRestrictions())
                            {
                                await this.SetFeatureOnProgram(side, program.ProgramIndex, "AfxdfsInitFree", false, false);
                            }
                            else
                            {
                                afxdfFeature.IsVisible = afxdfFeature.Enabled = afxdfFeature.UIEnabled = !program.ShowMSGCurve;
                                await this.SetFeatureOnProgram(side, program.ProgramIndex,
                                                               "AfxdfsInitFree",
                                                               !program.ShowMSGCurve, false);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Caches the value per side, then true resets DFS to its default on every program while
        /// false applies the DFS off value.
        /// </summary>
        public Task SetInitFreeSharedValue(EarSide side, bool featureValue)
        {
            if (side == EarSide.Left)
            {
                _InitFreeLeftValue = featureValue;
            }

            if (side == EarSide.Right)
            {
                _InitFreeRightValue = featureValue;
            }

            return this.SetAfxDFSFeatureOnAllPrograms(side, featureValue);
        }

        /// <summary>
        /// Ignores null and non-mix-in features, and otherwise writes the value to every program
        /// with events.
        /// </summary>
        public async Task SetMixInStreamingSharedValue(Feature feature, EarSide side, object featureValue)
        {
            if (feature is null || !feature.IsMixInFeature)
            {
                return;
            }
            await this.SetFeatureOnAllPrograms(side, feature.FeatureID, featureValue);
        }

        /// <summary>
        /// A binaural side is enabled if either side is. On Dooku1-or-newer sessions TSG.NoiseLevel
        /// must also parse to a number above zero; for example, Enabled true with a noise level of
        /// "0" gives false. A negative program index means the current program.
        /// </summary>
        public bool IsTsgEnabled(EarSide side, int programIndex = -1)
        {
            bool isTsgEnabled = false;
            if (side.IsBinaural())
            {
                isTsgEnabled = this.IsTsgEnabled(EarSide.Left, programIndex) || this.IsTsgEnabled(EarSide.Right, programIndex);
            }
            else if (side.IsMonaural())
            {
                if (programIndex < 0)
                {
                    programIndex = this.GetCurrentProgramIndex(side);
                }

                var isEnabledValue = this.GetProgramFeatureValue(side, programIndex, "TSG.Enabled");
                // The cast assumes TSG.Enabled holds a bool whenever it is non-null.
                isTsgEnabled = isEnabledValue != null && (bool)isEnabledValue;
                if (isTsgEnabled && this.SessionPropertiesHandler.SupportsDooku1OrNewer)
                {
                    var noiseLevelValue = 0d;

                    var noiseLevel = this.GetProgramFeatureValue(side, programIndex, "TSG.NoiseLevel");
                    if (noiseLevel == null || !double.TryParse(noiseLevel.ToString(), out noiseLevelValue) || noiseLevelValue <= 0)
                    {
                        isTsgEnabled = false;
                    }
                }
            }

            return isTsgEnabled;
        }

        /// <summary>
        /// Only meaningful when TSG is enabled. TSG.MicEnabled decides when present. Otherwise the
        /// mic is on unless TSG.TSGRemoteControlMute is true, and on when neither feature exists.
        /// </summary>
        public bool IsTsgMicOn(EarSide side, int programIndex = -1)
        {
            bool ret = false;
            if (programIndex < 0)
            {
                programIndex = this.GetCurrentProgramIndex(side);
            }

            if (this.IsTsgEnabled(side, programIndex))
            {
                var isMicEnabled = this.GetProgramFeatureValue(side, programIndex, "TSG.MicEnabled");
                if (isMicEnabled == null)
                {
                    var isMuteEnabled =
                        this.GetProgramFeatureValue(side, programIndex, "TSG.TSGRemoteControlMute");
                    if (isMuteEnabled == null)
                    {
                        ret = true;
                    }
                    else
                    {
                        ret = !(bool)isMuteEnabled;
                    }
                }
                else
                {
                    ret = (bool)isMicEnabled;
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns one entry per value. "PerEnv" keeps each value's DefaultValue, while any other
        /// selection puts its fixed level in every slot. For example, "Medium" with four values
        /// gives [-6,-6,-6,-6].
        /// </summary>
        public int[] ValidateNoiseTrackerClassifiers(FeatureValue featureValue,
                                                     List<FeatureValue> featureValues)
        {
            var ret = new int[featureValues.Count];
            var predeterminedValue = GetClassifierPredeterminedValue(featureValue);

            if (featureValue.FeatureValueId != "PerEnv")
            {
                for (int i = 0; i < featureValues.Count; i++)
                {
                    ret[i] = predeterminedValue;
                }
            }
            else
            {
                for (int i = 0; i < featureValues.Count; i++)
                {
                    ret[i] = featureValues[i].DefaultValue;
                }
            }

            return ret;
        }

        /// <summary>
        /// Listeners are detached before the base reset so the helper does not react to events
        /// while the session is reset.
        /// </summary>
        public override Task Reset()
        {
            this._EVFTtoTSGHelper.DetachListeners();
            return base.Reset();
        }

        public override void Dispose()
        {
            this._EVFTtoTSGHelper.DetachListeners();
            base.Dispose();
        }

        /// <summary>
        /// On HPowerEscape products the visible feature is converted from seven classifiers to
        /// five. Elsewhere the feature is returned as found, possibly null.
        /// </summary>
        public Feature GetProgramClassifiersFromSide(EarSide side, string featureId, int programIndex = -1)
        {
            var retFeature = this.GetProgramFeatureById(side, featureId, programIndex) as Feature;
            var ap = this.Session.GetActiveProduct(side);
            if (ap?.ProductStore is not null && ap.ProductStore.ClassifierHandles == ClassifierHandleTypes.HPowerEscape)
            {
                var converter = new ClassifierConverter(retFeature);
                return converter.Convert7To5();
            }

            return retFeature;
        }

        /// <summary>
        /// Uses a converter built without a feature, since only the index-to-name mapping is
        /// needed.
        /// </summary>
        public string GetCombinedClassifierName(int index)
        {
            var converter = new ClassifierConverter(null);
            return converter.GetCombinedClassifierName(index);
        }

        public double[] GetCombinedClassifierValue(double[] newValues)
        {
            var converter = new ClassifierConverter(null);
            return converter.Get5ClassifiersValue(newValues);
        }

        /// <summary>
        /// Works on the visible current-program feature. On HPowerEscape products the five incoming
        /// values are expanded to seven before writing, and a null conversion result skips the
        /// write.
        /// </summary>
        public async Task SetCurrentProgramClassifierFeatureOnSide(EarSide side, string featureId, int[] newValue)
        {
            if (this.GetProgramFeatureById(side, featureId) is Feature feature)
            {
                var ap = this.Session.GetActiveProduct(side);
                if (ap?.ProductStore is not null && ap.ProductStore.ClassifierHandles == ClassifierHandleTypes.HPowerEscape)
                {
                    var converter = new ClassifierConverter(feature);
                    newValue = converter.Get7ClassifiersValue(newValue);
                }
                if (newValue != null)
                {
                    await this.SetFeatureOnCurrentProgram(side, featureId, newValue);
                }
            }
        }

        /// <summary>
        /// Copies the DFS Enabled flag from source to target and, on Dooku1-or-newer sessions, the
        /// init-free visibility. Values themselves are not copied.
        /// </summary>
        private void SetDfsRelatedOnTargetProgram(Program targetProgram, Program sourceProgram)
        {
            if (targetProgram?.Features != null && sourceProgram?.Features != null)
            {
                var sourceDfsFeature = sourceProgram.Features.FirstOrDefault(f => f.FeatureID == "DFS");
                var targetDfsFeature = targetProgram.Features.FirstOrDefault(f => f.FeatureID == "DFS");
                if (sourceDfsFeature != null && targetDfsFeature != null)
                {
                    targetDfsFeature.Enabled = sourceDfsFeature.Enabled;
                }

                if (this.SessionPropertiesHandler?.SupportsDooku1OrNewer ?? false)
                {
                    var sourceInitFreeFeature = sourceProgram.Features.FirstOrDefault(f => f.FeatureID == "AfxdfsInitFree");
                    var targetInitFreeFeature = targetProgram.Features.FirstOrDefault(f => f.FeatureID == "AfxdfsInitFree");
                    if (sourceInitFreeFeature != null && targetInitFreeFeature != null)
                    {
                        targetInitFreeFeature.IsVisible = sourceInitFreeFeature.IsVisible;
                    }
                }
            }
        }

        /// <summary>
        /// DFS detection support is decided before the MSG curve is loaded, from raw DFS data or an
        /// MSG curve already present. Without preserveDFSValue, DFS takes the default or the
        /// recommended value. After loading, a still-missing MSG curve resets DFS. An MSG curve
        /// enables, shows and writes DFS with events, and its absence only disables and hides it.
        /// </summary>
        public async Task ProcessDFSFeature(EarSide side, int programIndex, bool preserveDFSValue = false)
        {
            var ap = this.SessionPropertiesHandler.GetActiveProduct(side);
            var program = ap?.AllPrograms.FirstOrDefault(p => p.ProgramIndex == programIndex) as Program;

            var dfsFeature = program?.Features.FirstOrDefault(x => x.FeatureID == "DFS");

            if (dfsFeature is not null)
            {
                var supportsDfsDetection = !string.IsNullOrEmpty(ap.RawDFSData) || program.MSGCurve != null;

                if (!preserveDFSValue && !supportsDfsDetection)
                {
                    dfsFeature.FeatureValue = dfsFeature.DefaultFeatureValue;
                }

                // If the program contains a measured MSG, we need the DFS feature to implement it
                if (!preserveDFSValue && supportsDfsDetection)
                {
                    var recommendedDfs = this.SessionPropertiesHandler.GetRecommendedDFSValue(program);
                    if (recommendedDfs != null)
                    {
                        dfsFeature.FeatureValue = recommendedDfs;
                    }
                }

                await this.CalibrationHandler.LoadMSGCurve(program.Side, program.ProgramIndex);
                if (program.MSGCurve == null && !preserveDFSValue)
                {
                    await this.ResetDFSFeatureToDefault(program.Side, program.ProgramIndex);
                }
                else if (!supportsDfsDetection)
                {
                    var recommendedDfs = this.SessionPropertiesHandler.GetRecommendedDFSValue(program);
                    if (recommendedDfs != null)
                    {
                        dfsFeature.FeatureValue = recommendedDfs;
                    }
                }

                if (program.MSGCurve != null)
                {
                    dfsFeature.Enabled = true;
                    dfsFeature.IsVisible = true;
                    await this.SetFeatureOnProgram(program.Side, program.ProgramIndex, "DFS", dfsFeature.FeatureValue);
                }
                else
                {
                    dfsFeature.Enabled = false;
                    dfsFeature.IsVisible = false;
                }
            }
        }

        /// <summary>
        /// Builds the flags from four device bool properties. Each must exist and be bool, since
        /// unboxing a null result throws.
        /// </summary>
        public void SetAccelerometerOptions(EarSide side)
        {
            var ap = this.Session.GetActiveProduct(side);

            if (ap != null && ap.ProductStore.IsAccelerometerSupported)
            {
                AccelerometerOptions options = AccelerometerOptions.None;
                if ((bool)GetRatatoskInstrumentFeature(ap.EarSide, "AccelerometerProgramChange.Allowed"))
                {
                    options |= AccelerometerOptions.ProgramChangeAllowed;
                }
                if ((bool)GetRatatoskInstrumentFeature(ap.EarSide, "AccelerometerProgramChange.Enabled"))
                {
                    options |= AccelerometerOptions.ProgramChangeEnabled;
                }
                if ((bool)GetRatatoskInstrumentFeature(ap.EarSide, "AccelerometerCallControl.Allowed"))
                {
                    options |= AccelerometerOptions.CallControlAllowed;
                }
                if ((bool)GetRatatoskInstrumentFeature(ap.EarSide, "AccelerometerCallControl.Enabled"))
                {
                    options |= AccelerometerOptions.CallControlEnabled;
                }
                ap.AccelerometerOptions = options;
            }
        }

        /// <summary>
        /// Init-free becomes true only with no MSG curve, no MaRIE restrictions for the side and
        /// frequency lowering at its "LevelOff" value, compared by reference. For example, no MSG
        /// with FreqLow at Level2 gives false. Availability flags ignore frequency lowering. A true
        /// value then turns frequency lowering off.
        /// </summary>
        public async Task ProcessAutoDFSFeature(EarSide side, int programIndex, bool preserveDFSValue = false)
        {
            var ap = this.SessionPropertiesHandler.GetActiveProduct(side);
            var program = ap?.AllPrograms.FirstOrDefault(p => p.ProgramIndex == programIndex) as Program;

            var afxdfFeature = program?.Features.FirstOrDefault(x => x.FeatureID == "AfxdfsInitFree");
            var compFreet = program?.Features?.FirstOrDefault(f => f.FeatureID == "FreqLow.Level");
            var offValue = compFreet?.FeatureValues?.FirstOrDefault(fv => fv.FeatureValueId == "LevelOff");

            if (afxdfFeature != null)
            {
                if (!preserveDFSValue)
                {
                    afxdfFeature.FeatureValue = program.MSGCurve == null &&
                                                !this.SessionPropertiesHandler.UseMaRIEFeaturesAndRestrictionsForSide(side) &&
                                                compFreet?.FeatureValue == offValue;
                }
                // Enabled, UIEnabled and IsVisible share one bool: available only without an MSG
                // curve and without MaRIE restrictions for the side.
                afxdfFeature.Enabled = afxdfFeature.UIEnabled = afxdfFeature.IsVisible = program.MSGCurve == null && !this.SessionPropertiesHandler.UseMaRIEFeaturesAndRestrictionsForSide(side);
                await this.SetFeatureOnProgram(program.Side, program.ProgramIndex, "AfxdfsInitFree", afxdfFeature.FeatureValue, false);

                // If this value is true we need to turn off Frequency Lowering
                if (afxdfFeature.FeatureValue is bool && (bool)afxdfFeature.FeatureValue)
                {
                    await this.TurnOffFrequencyLowering(program.Side, program);
                }
            }
        }

        /// <summary>
        /// Without a shown MSG curve, Dooku1-or-newer sessions set DFS to "Off" and hide it, while
        /// older ones only disable it. The DFS value is written with events in every case where the
        /// feature exists.
        /// </summary>
        internal async Task ResetAfxDFSFeatureToOffValue(EarSide side, Program program)
        {
            if (program != null)
            {
                var dfsFeature = program.Features?.FirstOrDefault(fe => fe.FeatureID == "DFS");

                if (dfsFeature != null)
                {
                    if (!program.ShowMSGCurve)
                    {
                        if (this.SessionPropertiesHandler.SupportsDooku1OrNewer)
                        {
                            dfsFeature.FeatureValue = dfsFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "Off");
                            dfsFeature.IsVisible = false;
                        }
                        else
                        {
                            dfsFeature.Enabled = false;
                        }
                    }
                    await this.SetFeatureOnProgram(side, program.ProgramIndex, "DFS", dfsFeature.FeatureValue);
                }
            }
        }

        /// <summary>
        /// Enabled and UIEnabled mirror the device property's enabled state, forced off on a CROS
        /// transmitter. When enabled, the domain value is pushed straight to the device property,
        /// bypassing SetFeatureOnProgram, so no domain update or event happens.
        /// </summary>
        internal void SyncDfsFeatureEnabled(Program program)
        {
            if (program is null)
            {
                throw new ArgumentNullException(nameof(program));
            }

            if (DevicePrograms is not null)
            {
                if (program.Features.Any(fe => fe.FeatureID == "DFS"))
                {
                    var dfsFeature = program.Features.FirstOrDefault(f => f.FeatureID == "DFS");
                    if (dfsFeature != null)
                    {
                        var ratatoskList = DevicePrograms.GetProgram(program.Side, program.ProgramIndex);

                        if (ratatoskList != null && ratatoskList.PropertyExist(dfsFeature.RatatoskID))
                        {
                            var ratatoskFeature = ratatoskList.GetProperty(dfsFeature.RatatoskID);

                            if (ratatoskFeature != null)
                            {
                                bool dfsEnabled = ratatoskFeature.IsEnabled() && !(this.CrosBiCrosHandler?.IsTxDevice(program.Side) ?? false);
                                dfsFeature.Enabled = dfsEnabled;
                                dfsFeature.UIEnabled = dfsEnabled;
                                if (dfsEnabled)
                                {
                                    ratatoskFeature.Set(this.GetActualFeatureValue(dfsFeature.FeatureValue));
                                }
                            }
                        }
                    }
                }
            }
        }

        internal bool IsMultiButtonControlFeature(string featureID, bool isMultibutton)
        {
            if (isMultibutton)
            {
                return featureID == "Os.VolumeUpShortEvent" ||
                       featureID == "Os.VolumeDownShortEvent" ||
                       featureID == "Os.VolumeUpLongEvent" ||
                       featureID == "Os.VolumeDownLongEvent" ||
                       featureID == "Os.ButtonShortEvent" ||
                       featureID == "Os.ButtonLongEvent";
            }
            else
            {
                return featureID == "Os.ButtonShortEvent" ||
                       featureID == "Os.ButtonLongEvent";
            }
        }

        /// <summary>
        /// Both values missing counts as equal. Otherwise value ids are compared with ordinal,
        /// case-sensitive equality.
        /// </summary>
        private bool CompareHIFeatureValuesOnSides(string featureId)
        {
            var leftValue = this.GetHiFeatureValue(EarSide.Left, featureId) as FeatureValue;
            var rightValue = this.GetHiFeatureValue(EarSide.Right, featureId) as FeatureValue;
            if (leftValue is null || rightValue is null)
            {
                return leftValue is null && rightValue is null;
            }

            return leftValue.FeatureValueId.Equals(rightValue.FeatureValueId, StringComparison.Ordinal);
        }

        /// <summary>
        /// Prunes features the hardware cannot use. Missing VC or push button disables those
        /// controls on the device and, unless a remote control accessory exists, removes related
        /// features. Missing DAI or toggle removes DAI or Tel from environments. Missing TSG writes
        /// every TSG feature's off value to all programs without events before removing it, so the
        /// device is left with TSG off.
        /// </summary>
        public async Task EvaluateActiveProductOptions(EarSide side)
        {
            Domain.Interfaces.IActiveProduct activeProduct = this.Session.GetActiveProduct(side);

            if (activeProduct != null)
            {
                bool hasTSG = activeProduct.HasDeviceOption(DeviceOptions.TSG);
                bool hasDAI = activeProduct.HasDeviceOption(DeviceOptions.DAI);
                bool hasToggle = activeProduct.HasDeviceOption(DeviceOptions.Toggle);
                bool hasVolumeControl = activeProduct.HasDeviceOption(DeviceOptions.VC);
                bool hasPushButton = activeProduct.HasDeviceOption(DeviceOptions.PushButton);

                bool hasRemoteInstalled = this.FittingFramework.Accessories?.Accessories?.Any(x => x.Type == FuseAccessoryType.RemoteControl) ?? false;

                if (!hasVolumeControl)
                {
                    this.EnableDisableVolumeControl(side, false);
                    if (!hasRemoteInstalled)
                    {
                        this.RemoveFeatureForSide(side, "VolumeControl");
                    }
                    if (!activeProduct.IsWireless)
                    {
                        var volumeControlFeatures = new[] { "MaxVolIncreaseHI", "MaxVolDecreaseHI", "MelodyPlayer.VolumeChangeLevel", "MelodyPlayer.VolumeLimitLevel" };
                        activeProduct.Features.RemoveAll(x => volumeControlFeatures.Contains(x.FeatureID));
                    }
                }

                if (!hasPushButton)
                {
                    this.EnableDisablePushButton(side, false);
                    if (!hasRemoteInstalled)
                    {
                        var pushButtonFeatures = new[] { "MelodyPlayer.Preset1Level", "MelodyPlayer.Preset2Level", "MelodyPlayer.Preset3Level", "MelodyPlayer.Preset4Level" };
                        // Push-button category features are removed except Os.WirelessMode, along
                        // with the four melody preset levels.
                        activeProduct.Features.RemoveAll(x => pushButtonFeatures.Contains(x.FeatureID) || x.UICategory == UICategories.PushButton && x.FeatureID != "Os.WirelessMode");
                    }
                }

                if (!hasDAI)
                {
                    this.RemoveFeatureForSide(side, "DAI");
                }

                if (!hasToggle)
                {
                    this.RemoveFeatureForSide(side, "Tel");
                }

                if (!hasTSG)
                {
                    // StartsWith here is case-sensitive, so "Tsg."-prefixed ids are caught only
                    // through the TSG UI category.
                    var tsgFeatures = activeProduct.Features.Where(x => x.UICategory == UICategories.TSG || x.FeatureID.StartsWith("TSG") || x.FeatureID.StartsWith("E2E.TSG")).ToList();

                    await tsgFeatures.ForEachAsync(async feature =>
                    {
                        await SetFeatureOnAllPrograms(side, feature.FeatureID, feature.OffValue, false);
                    });

                    foreach (Feature feature in tsgFeatures)
                    {
                        activeProduct.Features.Remove(feature);
                    }
                }
            }
        }

        /// <summary>
        /// Removes the feature from every supported environment of the side. The product's own
        /// feature list is left untouched.
        /// </summary>
        private void RemoveFeatureForSide(EarSide side, string featureID)
        {
            if (side.IsMonaural())
            {
                var ap = this.Session.GetActiveProduct(side);

                if (ap.SupportedEnvironments != null)
                {
                    foreach (DomainEnvironment environment in ap.SupportedEnvironments)
                    {
                        environment.Features.RemoveAll(x => x.FeatureID == featureID);
                    }
                }
            }
        }

        /// <summary>
        /// Tries the device id first, then the value id, and falls back to 0 with a trace log when
        /// neither is recognised. A null value throws.
        /// </summary>
        private int GetClassifierPredeterminedValue(FeatureValue featureValue)
        {
            int defaultValue = 0;
            if (featureValue is null)
            {
                throw new ArgumentNullException($"Feature Value in Noise Tracker Window is null.");
            }

            // If the instrument is new enough, this would land on the correct value.
            int? defaultCheck = ConvertNoiseTrackerFeatureIDToInt(featureValue.RatatoskID);
            if (!defaultCheck.HasValue)
            {
                CyveZoLogger.Instance.Log("Noise Tracker Feature [" + featureValue.FeatureValueName + "] doesn't have known ratatosk id! [" + featureValue.RatatoskID + "]", Category.Trace);
                defaultCheck = ConvertNoiseTrackerFeatureIDToInt(featureValue.FeatureValueId);
            }

            // Safety Net
            if (defaultCheck.HasValue)
            {
                defaultValue = defaultCheck.Value;
            }
            else
            {
                CyveZoLogger.Instance.Log("Couldn`t find predetermined value. [" + featureValue.FeatureValueId + "] Returning 0.", Category.Trace);
            }

            return defaultValue;
        }

        /// <summary>
        /// All off and per-environment spellings map to 0, and the named strengths map to
        /// successively lower negative numbers. Unrecognised text gives null so the caller can try
        /// another id.
        /// </summary>
        private int? ConvertNoiseTrackerFeatureIDToInt(string idToCheck) => idToCheck switch
        {
            "Off" or "PerEnv" or "Off - PerEnvironment" or "PerEnvironment" => 0,
            "Mild" => -3,
            "Medium" => -6,
            "Strong" => -8,
            "VeryStrong" or "Very Strong" => -10,
            _ => null,
        };

        /// <summary>
        /// Detaches the helper's listeners; TSGHelperResume must be called to attach them again.
        /// </summary>
        internal void TSGHelperPause()
        {
            this._EVFTtoTSGHelper.DetachListeners();
        }

        internal void TSGHelperResume()
        {
            this._EVFTtoTSGHelper.AttachListeners(this, EventHandler, SessionPropertiesHandler);
        }

        /// <summary>
        /// Resets both sides in a fixed order: button events, wireless mode, max volume up and
        /// down, hands-free, BLE audio and LED. Accelerometer options are reset only when the
        /// tap-control preference is on. A null product for a side is skipped by each helper.
        /// </summary>
        internal void ResetManualControlsToDefaults()
        {
            var l = this.Session.GetActiveProduct(EarSide.Left) as ActiveProduct;
            var r = this.Session.GetActiveProduct(EarSide.Right) as ActiveProduct;

            this.ResetMultiButtonFeatures(l);
            this.ResetMultiButtonFeatures(r);

            this.ResetDeviceControlFeatureById(l, "Os.WirelessMode");
            this.ResetDeviceControlFeatureById(r, "Os.WirelessMode");

            this.ResetDeviceControlFeatureById(l, "MaxVolIncreaseHI");
            this.ResetDeviceControlFeatureById(r, "MaxVolIncreaseHI");

            this.ResetDeviceControlFeatureById(l, "MaxVolDecreaseHI");
            this.ResetDeviceControlFeatureById(r, "MaxVolDecreaseHI");

            this.ResetHandsFree(l, r);
            this.ResetBleAudio(l, r);
            this.ResetLED(l, r);

            var isTapControlEnabled = this._PreferenceService.GetValue<bool>("EnableTapControl");

            if (isTapControlEnabled)
                this.ResetAccelerometerOptions(l, r);
        }

        /// <summary>
        /// Only products that support LED light patterns are switched to Disable.
        /// </summary>
        private void ResetLED(ActiveProduct apLeft, ActiveProduct apRight)
        {
            if (apLeft?.ProductStore?.IsLEDLightPatternSupported == true)
            {
                apLeft.LEDLightPattern = LedLightPattern.Disable;
            }

            if (apRight?.ProductStore?.IsLEDLightPatternSupported == true)
            {
                apRight.LEDLightPattern = LedLightPattern.Disable;
            }
        }

        /// <summary>
        /// Supported products get call control allowed and enabled, and the program-change flags
        /// are cleared.
        /// </summary>
        private void ResetAccelerometerOptions(ActiveProduct apLeft, ActiveProduct apRight)
        {
            if (apRight?.ProductStore?.IsAccelerometerSupported == true)
            {
                apRight.AccelerometerOptions = AccelerometerOptions.CallControlAllowed | AccelerometerOptions.CallControlEnabled;
            }

            if (apLeft?.ProductStore?.IsAccelerometerSupported == true)
            {
                apLeft.AccelerometerOptions = AccelerometerOptions.CallControlAllowed | AccelerometerOptions.CallControlEnabled;
            }
        }

        /// <summary>
        /// Only products that report hands-free support are switched on, each side logged
        /// separately.
        /// </summary>
        private void ResetHandsFree(ActiveProduct apLeft, ActiveProduct apRight)
        {
            if (apLeft?.ProductStore?.IsHandsFreeSupported == true)
            {
                CyveZoLogger.Instance.Log($"HandsFreeEnabled:: in ResetHandsFree set HandsFreeEnabled to true on Left side", Category.Exception);
                apLeft.HandsFreeEnabled = true;
            }

            if (apRight?.ProductStore?.IsHandsFreeSupported == true)
            {
                CyveZoLogger.Instance.Log($"HandsFreeEnabled:: in ResetHandsFree set HandsFreeEnabled to true on Right side", Category.Exception);
                apRight.HandsFreeEnabled = true;
            }
        }

        /// <summary>
        /// Only products that report BLE audio support are switched on.
        /// </summary>
        private void ResetBleAudio(ActiveProduct apLeft, ActiveProduct apRight)
        {
            if (apLeft?.ProductStore?.IsBleAudioSupported == true)
            {
                apLeft.BleAudioEnabled = true;
            }

            if (apRight?.ProductStore?.IsBleAudioSupported == true)
            {
                apRight.BleAudioEnabled = true;
            }
        }

        /// <summary>
        /// Ids outside the allow-list are ignored. A feature with a default is reset in the domain
        /// and written to the device with an instrument-feature event.
        /// </summary>
        private void ResetDeviceControlFeatureById(ActiveProduct ap, string featureId)
        {
            if (ap?.Features == null || !_OtherDeviceControlFeatureIds.Contains(featureId))
            {
                return;
            }

            var feature = ap.Features.FirstOrDefault(f => f.FeatureID == featureId);
            if (feature?.DefaultFeatureValue != null)
            {
                feature.FeatureValue = feature.DefaultFeatureValue;
                this.SetInstrumentFeature(ap.EarSide, feature.FeatureID, feature.FeatureValue);
            }
        }

        /// <summary>
        /// Only push-button features whose id is one of the six button events are reset, each with
        /// an event. On a CROS transmitter side, the short button becomes VolumeUp and the long
        /// button VolumeDown when those values are offered; if they are not offered, that button is
        /// left unchanged rather than defaulted.
        /// </summary>
        internal void ResetMultiButtonFeatures(ActiveProduct ap)
        {
            if (ap?.Features == null)
            {
                return;
            }

            var pushButtonFeatures = ap.Features.Where(f => f.UICategory == UICategories.PushButton).ToList();
            if (pushButtonFeatures != null)
            {
                bool isCrosTx = this.Session.FittingType == CyveZo.XPlatform.Common.FittingTypes.CROS && this.CrosBiCrosHandler.TxSide == ap.EarSide;

                foreach (Feature feature in pushButtonFeatures.Where(f => _MultiButtonFeatureIds.Contains(f.FeatureID)))
                {
                    var featureId = feature.FeatureID;
                    if (isCrosTx)
                    {
                        if (featureId == "Os.ButtonShortEvent" ||
                            featureId == "Os.ButtonLongEvent")
                        {
                            if (featureId == "Os.ButtonShortEvent" &&
                                feature.HasAvailableFeatureValueId("VolumeUp"))
                            {
                                // Set Push Button Controls to VolumeUp/VolumeDown on Crossed Tx
                                feature.FeatureValue = feature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "VolumeUp");
                                this.SetInstrumentFeature(ap.EarSide, feature.FeatureID, feature.FeatureValue);
                            }
                            else if (featureId == "Os.ButtonLongEvent" && feature.HasAvailableFeatureValueId("VolumeDown"))
                            {
                                // Set Push Button Controls to VolumeUp/VolumeDown on Crossed Tx
                                feature.FeatureValue = feature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "VolumeDown");
                                this.SetInstrumentFeature(ap.EarSide, feature.FeatureID, feature.FeatureValue);
                            }
                        }
                        else
                        {
                            if (feature?.DefaultFeatureValue != null)
                            {
                                feature.FeatureValue = feature.DefaultFeatureValue;
                                this.SetInstrumentFeature(ap.EarSide, feature.FeatureID, feature.FeatureValue);
                            }
                        }
                    }
                    else
                    {
                        if (feature?.DefaultFeatureValue != null)
                        {
                            feature.FeatureValue = feature.DefaultFeatureValue;
                            this.SetInstrumentFeature(ap.EarSide, feature.FeatureID, feature.FeatureValue);
                        }
                    }
                }
            }
        }
        #endregion
        /// <summary>
        /// Copies the device's TSG output curve into the domain program. Unlike the write path, it
        /// neither sets the curve type nor raises an event.
        /// </summary>
        internal void UpdateTsgCurveInDomainProgram(EarSide side, int programIndex)
        {
            var ratatoskProgram = DevicePrograms.GetProgram(side, programIndex);

            if (ratatoskProgram != null && ratatoskProgram.PropertyExist("Tsg.OutputCurve"))
            {
                DomainCurve curveTsgOutPut = ratatoskProgram.GetProperty("Tsg.OutputCurve").GetCurveValue();
                if (curveTsgOutPut != null)
                {
                    var program = GetDomainProgram(side, programIndex);
                    if (program != null)
                    {
                        program.SetupTsgOutputCurve(curveTsgOutPut);
                    }
                }
            }
        }
        #region Update Domain Data

        /// <summary>
        /// Saves the old value in PreviousFeatureValue before overwriting it, so the gain-offset
        /// path can subtract the old value's offsets.
        /// </summary>
        private void UpdateFeatureToDomain(EarSide side, int programIndex, string featureId, object featureValue)
        {
            if (side.IsMonaural())
            {
                var program = this.GetProgram(side, programIndex);
                if (program != null)
                {
                    if (program.Features != null && program.Features.Count > 0)
                    {
                        var domainFeature = program.Features.FirstOrDefault(fe => fe.FeatureID == featureId);
                        if (domainFeature != null)
                        {
                            (domainFeature as Feature).PreviousFeatureValue = domainFeature.FeatureValue;
                            domainFeature.FeatureValue = featureValue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Instrument-level counterpart of UpdateFeatureToDomain. No previous value is kept here.
        /// </summary>
        private void UpdateInstrumentFeatureToDomain(EarSide side, string featureId, object featureValue)
        {
            if (side.IsMonaural())
            {
                if (this.Session.GetActiveProduct(side) is ActiveProduct ap)
                {
                    if (ap.Features != null && ap.Features.Count > 0)
                    {
                        var domainFeature = ap.Features.FirstOrDefault(fe => fe.FeatureID == featureId);
                        if (domainFeature != null)
                        {
                            domainFeature.FeatureValue = featureValue;
                        }
                    }
                }
            }
        }
        #endregion
        #region Get Domain Data

        /// <summary>
        /// A negative index means the current program. Both and None sides give null.
        /// </summary>
        internal IProgram GetDomainProgram(EarSide side, int programIndex)
        {
            if (programIndex < 0)
            {
                programIndex = this.GetCurrentProgramIndex(side);
            }

            IProgram program = null;
            if (side != EarSide.None && side != EarSide.Both)
            {
                if (this.Session.GetActiveProduct(side) is ActiveProduct ap)
                {
                    program = ap.AllPrograms.Find(ps => ps.ProgramIndex == programIndex);
                }
            }

            return program;
        }

        /// <summary>
        /// FeatureValue objects are sent to the device as their device id, while raw values such as
        /// bools or int arrays pass through unchanged.
        /// </summary>
        private object GetActualFeatureValue(object featureValue)
        {
            object newFeatureValue = featureValue;
            if (featureValue is IFeatureValue)
            {
                newFeatureValue = ((IFeatureValue)featureValue).RatatoskID;
            }
            return newFeatureValue;
        }

        /// <summary>
        /// The device write happens only when the property is enabled and the new value differs
        /// from what the device holds. A feature with no device property falls back to adjusting
        /// gains by the value's gain offsets. For natural sound set to Off, the modulation level is
        /// forced Off, natural sound is written, and the saved modulation level is then restored at
        /// the end.
        /// </summary>
        private async Task SetFeatureOnProgram(EarSide side, IProgramWrapper programCommunication, int programIndex, string feature, object featureValue, bool shouldSynchronize = true)
        {
            string ratatoskFeatureId = GetRatatoskIDForProgramFeature(side, feature, programIndex);
            if (programCommunication != null && programCommunication.PropertyExist(ratatoskFeatureId))
            {
                object actualValue = GetActualFeatureValue(featureValue);
                var propertyToSet = programCommunication.GetProperty(ratatoskFeatureId);
                IPropertyWrapper property = null;
                var isPropertyEnabled = propertyToSet.IsEnabled();

                // Logging for DNR
                if (ratatoskFeatureId == FittingAPIFeaturesHandler.DNRratatoskFeatureId)
                {
                    Category category = isPropertyEnabled ? Category.Info : Category.Trace;
                    CyveZoLogger.Instance.Log($"DNRData:: programIndex = {programIndex}, Property for {ratatoskFeatureId} Enabled = {isPropertyEnabled}", category);
                }
                if (isPropertyEnabled)
                {
                    object modLevel = null;
                    if (ratatoskFeatureId.Equals(FittingAPIFeaturesHandler.RatFeatureIDTSGNaturalSound, StringComparison.Ordinal))
                    {
                        if (actualValue.ToString().Equals("Off", StringComparison.Ordinal))
                        {
                            modLevel = programCommunication.GetProperty(FittingAPIFeaturesHandler.RatFeatureIDTSGModulationLevel).Get();
                            if (modLevel != null && !modLevel.ToString().Equals("Off", StringComparison.Ordinal))
                            {
                                property = programCommunication.GetProperty(FittingAPIFeaturesHandler.RatFeatureIDTSGModulationLevel);
                                property.Set("Off");
                            }
                            var currentValue = programCommunication.GetProperty(ratatoskFeatureId).Get();
                            if (!IsSameValue(ref currentValue, actualValue))
                            {
                                propertyToSet.Set(actualValue);
                            }
                        }
                        else
                        {
                            var currentValue = programCommunication.GetProperty(ratatoskFeatureId).Get();
                            if (!IsSameValue(ref currentValue, actualValue))
                            {
                                // Values other than Off for natural sound use the side-aware Set
                                // overload.
                                propertyToSet.Set(side, actualValue);
                            }
                        }
                    }
                    else
                    {
                        var currentValue = programCommunication.GetProperty(ratatoskFeatureId).Get();
                        if (!IsSameValue(ref currentValue, actualValue))
                        {
                            propertyToSet.Set(actualValue);
                        }
                    }
                    property?.Set(modLevel);
                }
            }
            else
            {
                // Apply gain offset if any
                await SetGainOffsetsForFeatureValueIfAny(side, programIndex, feature, featureValue);
            }
        }

        /// <summary>
        /// Old offsets come from PreviousFeatureValue and must be non-empty, and the new value must
        /// be a FeatureValue with offsets. With Satisfy enabled, the start gains are adjusted
        /// first, then the current gains, then Satisfy gains are refreshed.
        /// </summary>
        private async Task SetGainOffsetsForFeatureValueIfAny(EarSide side, int programIndex, string featureId, object featureValue)
        {
            if (side.IsMonaural() && programIndex != -1 && !string.IsNullOrEmpty(featureId) && featureValue != null)
            {
                // Retrieve Device program
                Program program = this.GetProgram(side, programIndex);

                // Process if there's any gain updates
                if (program != null && program.HasFeature(featureId))
                {
                    // Set gain with feature offsets if any
                    var feature = program.Features.FirstOrDefault(f => f.FeatureID == featureId);
                    if (feature != null)
                    {
                        var currentFeatureValue = feature.PreviousFeatureValue as FeatureValue;
                        if (currentFeatureValue != null && currentFeatureValue.GainOffsets != null && currentFeatureValue.GainOffsets.Count > 0)
                        {
                            CurveCollection currentvalueGainOffsets = CurveConversionHelpers.ConvertToDomainCurves(currentFeatureValue.GainOffsets, CyveZoLogger.Instance, CurveType.Gain);
                            FeatureValue valueFeatureValue = featureValue as FeatureValue;
                            if (valueFeatureValue != null && valueFeatureValue.GainOffsets != null)
                            {
                                CurveCollection valueGainOffsets = CurveConversionHelpers.ConvertToDomainCurves(valueFeatureValue.GainOffsets, CyveZoLogger.Instance, CurveType.Gain);
                                object satisfyEnabled = this.GetHiFeatureValue(side, "Satisfy.Enabled");
                                if (satisfyEnabled != null && ((bool)satisfyEnabled))
                                {
                                    await this.SetGainsWithOffsets(side, programIndex, program, currentvalueGainOffsets, valueGainOffsets, SatisfyCurves.Start);
                                }
                                await this.SetGainsWithOffsets(side, programIndex, program, currentvalueGainOffsets, valueGainOffsets);
                                if (satisfyEnabled != null && ((bool)satisfyEnabled))
                                {
                                    this.FittingFramework?.Satisfy.RefreshAllCurrentGains(program.Side, false);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each gain curve, the old offset at the same input level is subtracted and the new
        /// one added, but only when both exist. For example, gain 20 with old +3 and new +5 becomes
        /// 22. Current is rejected with a warning.
        /// </summary>
        private async Task SetGainsWithOffsets(EarSide side, int programIndex, Program program, CurveCollection currentvalueGainOffsets, CurveCollection valueGainOffsets, SatisfyCurves eSatisfyCurves = SatisfyCurves.EndNone)
        {
            CurveCollection programGain;
            if (eSatisfyCurves == SatisfyCurves.Start)
            {
                programGain = CyveZo.XPlatform.Common.Utils.Clone(program.SatisfyStartGains) as CurveCollection;
            }
            else if (eSatisfyCurves == SatisfyCurves.EndNone)
            {
                programGain = CyveZo.XPlatform.Common.Utils.Clone(program.Gains) as CurveCollection;
            }
            else
            {
                CyveZoLogger.Instance.Log("SetGains called with Current!", Category.Warning);
                return;
            }

            // Remove Old Offset and Add New with
            foreach (DomainCurve programGainCurve in programGain)
            {
                DomainCurve currentGain = currentvalueGainOffsets.GetCurveByInputLevel(programGainCurve.SoundInputLevel) as DomainCurve;
                DomainCurve newGain = valueGainOffsets.GetCurveByInputLevel(programGainCurve.SoundInputLevel) as DomainCurve;
                if (newGain != null && currentGain != null)
                {
                    programGainCurve.Subtract(currentGain);
                    programGainCurve.Add(newGain);
                }
            }

            await this.GainsHandler.SetGains(side, programGain, programIndex, eSatisfyCurves, true);
        }

        /// <summary>
        /// Falls back to featureId itself when the active product has no such feature, so the same
        /// string is then used as the device id.
        /// </summary>
        private string GetRatatoskIDForInstrumentFeature(EarSide side, string featureId)
        {
            string ratatoskID = featureId;

            if (side.IsMonaural() && !string.IsNullOrEmpty(featureId))
            {
                if (this.Session.GetActiveProduct(side) is ActiveProduct ap && ap.HasFeature(featureId))
                {
                    var feature = ap.Features.FirstOrDefault(fe => fe.FeatureID == featureId);
                    if (feature != null)
                    {
                        ratatoskID = feature.RatatoskID;
                    }
                }
            }
            return ratatoskID;
        }

        /// <summary>
        /// Program-level counterpart: it uses the domain program's feature device id, or featureId
        /// when the program or feature is missing.
        /// </summary>
        private string GetRatatoskIDForProgramFeature(EarSide side, string featureId, int programIndex)
        {
            string ratatoskID = featureId;

            if (side.IsMonaural() && !string.IsNullOrEmpty(featureId))
            {
                var program = this.GetProgram(side, programIndex);
                if (program != null)
                {
                    var feature = program.Features.FirstOrDefault(fe => fe.FeatureID == featureId);
                    if (feature != null)
                    {
                        ratatoskID = feature.RatatoskID;
                    }
                }
            }
            return ratatoskID;
        }

        /// <summary>
        /// Returns null when the side is not monaural or the program at that index is not the
        /// concrete domain Program type.
        /// </summary>
        internal CyveZo.Fuse2.Domain.Program GetProgram(EarSide side, int programIndex)
        {
            CyveZo.Fuse2.Domain.Program program = null;

            if (side.IsMonaural())
            {
                if (this.Session?.GetActiveProduct(side) is CyveZo.Fuse2.Domain.ActiveProduct ap)
                {
                    program = ap.AllPrograms?.FirstOrDefault(dp => dp.ProgramIndex == programIndex) as Program;
                }
            }

            return program;
        }

        /// <summary>
        /// Device enabled state is synced first. With a shown MSG curve, DFS keeps the desired or
        /// current value if it is offered, otherwise its default, and is enabled and shown unless
        /// the side is a CROS transmitter or no CROS handler exists. Without it, DFS is set to the
        /// default on Dooku1-or-newer sessions or "Off" otherwise, and is disabled and hidden. The
        /// result is then written.
        /// </summary>
        internal async Task ResetDFSFeatureToDefault(EarSide side, Program program, IFeatureValue desiredFeatureValue = null, bool fireEvent = true)
        {
            if (program != null)
            {
                SyncDfsFeatureEnabled(program);
                // Set DFS in Domain
                if (program.Features?.Any(fe => fe.FeatureID == "DFS") == true)
                {
                    var dfsFeature = program.Features.FirstOrDefault(f => f.FeatureID == "DFS");
                    if (dfsFeature != null)
                    {
                        if (program.ShowMSGCurve)
                        {
                            if (desiredFeatureValue == null)
                            {
                                desiredFeatureValue = dfsFeature.FeatureValue as IFeatureValue;
                            }
                            if (desiredFeatureValue != null && dfsFeature.FeatureValues.Any(df => df.FeatureValueId == desiredFeatureValue.FeatureValueId))
                            {
                                dfsFeature.FeatureValue = dfsFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == desiredFeatureValue.FeatureValueId);
                            }
                            else
                            {
                                dfsFeature.FeatureValue = dfsFeature.DefaultFeatureValue;
                            }

                            if (this.CrosBiCrosHandler?.IsTxDevice(side) == false)
                            {
                                dfsFeature.Enabled = true;
                                dfsFeature.IsVisible = true;
                            }
                        }
                        else
                        {
                            if (this.SessionPropertiesHandler.SupportsDooku1OrNewer)
                            {
                                dfsFeature.FeatureValue = dfsFeature.DefaultFeatureValue;
                            }
                            else
                            {
                                dfsFeature.FeatureValue = dfsFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == "Off");
                            }
                            dfsFeature.Enabled = false;
                            dfsFeature.IsVisible = false;
                        }
                    }
                    await this.SetFeatureOnProgram(side, program.ProgramIndex, "DFS", dfsFeature.FeatureValue, fireEvent);
                }
            }
        }
        #endregion
        #region Melody Player
        /// <summary>
        /// Maps the delayed-activation setting to a command argument, for example "Seconds20" to
        /// "DelayedActivation20". An unrecognised id gives plain "DelayedActivation", and a missing
        /// feature gives an empty string.
        /// </summary>
        private string GetDelayedActivationLength(EarSide side)
        {
            var retVal = string.Empty;
            if (side.IsMonaural())
            {
                if (this.Session.GetActiveProduct(side) is Domain.ActiveProduct ap && ap.HasFeature("MelodyPlayer.DelayedActivationLength"))
                {
                    var feature = ap.Features.FirstOrDefault(f => f.FeatureID == "MelodyPlayer.DelayedActivationLength");
                    if (feature != null && feature.FeatureValue != null)
                    {
                        if (feature.FeatureValue is FeatureValue fv)
                        {
                            switch (fv.FeatureValueId)
                            {
                                case "Seconds5":
                                    retVal = $"{DelayedActivationCommand}5";
                                    break;
                                case "Seconds10":
                                    retVal = $"{DelayedActivationCommand}10";
                                    break;
                                case "Seconds20":
                                    retVal = $"{DelayedActivationCommand}20";
                                    break;
                                case "Seconds30":
                                    retVal = $"{DelayedActivationCommand}30";
                                    break;
                                default:
                                    retVal = $"{DelayedActivationCommand}";
                                    break;
                            }
                        }
                    }
                }
            }
            return retVal;
        }
        #endregion
    }
}
