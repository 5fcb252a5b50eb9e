/*
 * Switches a two-device fitting session into and out of a mode where one ear side transmits (Tx)
 * and the other receives (Rx), and restores each product when that mode is left. SetTxSide is the
 * central step: a monaural side records Tx and the opposite Rx side, marks the active products and
 * adjusts gains, TSG, Satisfy and accessories, while EarSide.None clears both sides and rebuilds
 * the products. DisableCrosBiCros and the restore helpers rebuild input modes, program counts and
 * feature lists by comparing each program against the environment it was created from. _TxSide and
 * _RxSide are the shared state; CrosBiCrosEnabled, CalculateObservations and
 * RemoveAddedByCrosFeatures read it, so it must be cleared before some restore steps run.
 * Companion handlers are reached through FittingFramework on every access rather than being held
 * in fields.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using EventArgs = System.EventArgs;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// FittingAPICrosBiCrosHandler
    /// </summary>
    internal partial class FittingAPICrosBiCrosHandler : FittingAPIBase, IFittingAPICrosBiCrosHandler
    {
        #region Private Fields

        private readonly IConfigMan _ConfigMan;
        private readonly bool _CrosMuteDefaultValue;
        /// <summary>
        /// Rx side, changed only by SetTxSide: a monaural Tx sets it to the opposite side, None
        /// clears it, and any other value leaves it as it is.
        /// </summary>
        private EarSide _RxSide;
        /// <summary>
        /// Tx side, changed only by SetTxSide together with _RxSide, so the two always form an
        /// opposite pair or are both None.
        /// </summary>
        private EarSide _TxSide;
        /// <summary>
        /// Resolved once in the constructor, so a later registration in DeviceManager is not seen
        /// by this instance.
        /// </summary>
        private DeviceAccessLayer.Interfaces.IDevicePrograms DevicePrograms;
        private readonly List<string> _TxHiddenFeatures =
            new List<string>
            {
                "DFS", 
                "AfxdfsInitFree", 
                "AGCI", 
                "DNRNoiseReductionMode", 
                "NoiseTracker", 
                "ImpulseNoiseReduction", 
                "Expansion", 
                "FreqLow.Level", 
                "JALLERIX.LFBassboost",
                "CompressionLimitMode",
                "JALLERIX.CompressionMode",
                "EVFT.Volume.GainDepths",
                "EVFT.PNR.GainDepths"
            };

        private readonly List<string> _CROSAvailableInputModes =
            new List<string>
            {
                "Fixed",
                "Omni",
                "AdaptiveDirectionality",
                "SoftSwitching",
                "MicPlusTel",
                "MicPlusDai"
            };

        /// <summary>
        /// With selectedOnly set, RestoreProgramsFeatures keeps only program features whose
        /// FeatureID is in this list but is not "Directionality", so just the three dependent IDs
        /// are reconciled there.
        /// </summary>
        private readonly List<string> _DirectionalFeatures = new List<string>
        {
            "Directionality",
            "BeamWidthLevel",
            "BandsplitLevel",
            "BandsplitBassLevel"
        };

        private readonly List<FuseAccessoryType> _SpouseMicrophoneTypes = new List<FuseAccessoryType>
        {
            FuseAccessoryType.EA_Spouse_Microphone,
            FuseAccessoryType.EA_Enhanced_Spouse_Microphone,
            FuseAccessoryType.EA_Bluetooth_Mic_Hub,
            FuseAccessoryType.EA_Streamer_Pro
        };

        #endregion // Private Fields

        #region Private Properties
        /// <summary>
        /// Each property re-reads FittingFramework and casts with `as`, giving null when the
        /// framework is null or holds a different handler type; callers below that use `?.` fall
        /// back to a default in that case.
        /// </summary>
        private FittingAPISessionPropertiesHandler SessionProperties => FittingFramework?.SessionProperties as FittingAPISessionPropertiesHandler;
        private FittingAPIEarToEarHandler EarToEarHandler => FittingFramework?.EarToEar as FittingAPIEarToEarHandler;
        private FittingAPIProgramsHandler ProgramsHandler => FittingFramework?.Programs as FittingAPIProgramsHandler;
        private FittingAPIGainHandler GainHandler => FittingFramework?.Gain as FittingAPIGainHandler;
        private FittingAPISatisfyHandler SatisfyHandler => FittingFramework?.Satisfy as FittingAPISatisfyHandler;
        private FittingAPIFeaturesHandler FeaturesHandler => FittingFramework?.Features as FittingAPIFeaturesHandler;
        private FittingAPIADLHandler AdlHandler => FittingFramework?.ADL as FittingAPIADLHandler;
        private FittingAPIAccessoriesHandler AccessoriesHandler => FittingFramework?.Accessories as FittingAPIAccessoriesHandler;
        private FittingAPISpeechInNoiseConverterHandler SpeechInNoiseConverterHandler => FittingFramework?.SpeechInNoiseConverterHandler as FittingAPISpeechInNoiseConverterHandler;
        #endregion

        #region Public Properties
        public EarSide RxSide => _RxSide;

        public EarSide TxSide => _TxSide;
        #endregion

        #region Private properties
        /// <summary>
        /// Each flag is queried for EarSide.Both and reads as false when its handler is null,
        /// rather than throwing.
        /// </summary>
        private bool _IsSatisfyEnabled =>
            SatisfyHandler?.IsSatisfyEnabled(EarSide.Both) ?? false;

        private bool _IsLinearGainEnabled =>
            SessionProperties?.IsLinearGainEnabled(EarSide.Both) ?? false;

        private bool _IsFreqLowEnabled =>
            SessionProperties?.IsFreqLowEnabled(EarSide.Both) ?? false;

        #endregion

        #region C'tor

        /// <summary>
        /// FittingAPICrosBiCrosHandler
        /// </summary>
        /// <param name="fittingFrameworkAPI"></param>
        /// <param name="configMan"></param>
        internal FittingAPICrosBiCrosHandler(FittingFrameWorkAPI fittingFrameworkAPI, IConfigMan configMan)
            : base(fittingFrameworkAPI)
        {
            _ConfigMan = configMan;
            // The device-programs service is looked up once here and kept for the life of the
            // handler.
            DevicePrograms = DeviceManager.Get<DeviceAccessLayer.Interfaces.IDevicePrograms>();
        }
        #endregion

        #region Public Methods

        public bool CrosBiCrosAvailable()
        {
            // Both Right and Left must report support; one capable side alone gives false.
            return HasCrosBiCros(EarSide.Right) && HasCrosBiCros(EarSide.Left);
        }

        public bool CrosBiCrosEnabled()
        {
            // Since && binds tighter than ||, this reads FittingType == CROS && (forced-Tx check
            // || (Right enabled && Left enabled)), so the fitting type is required in every case.
            return SessionProperties.FittingType == FittingTypes.CROS
                   && (IsCrosWithForcedTxSide() || CrosBiCrosEnabled(EarSide.Right) && CrosBiCrosEnabled(EarSide.Left));
                   //For one side CROS, we will not have Rx side assigned (This is how Fuse2 works)
        }

        /// <summary>
        /// Prepares the products for exiting CROS by setting Tx to EarSide.None and calling SetTxSide to restore the 
        /// programs back to what they were prior to entering CROS (i.e. remove any extra programs, restore the 
        /// HI features to what they were, etc.).
        /// </summary>
        public async Task DisableCrosBiCros()
        {
            // Captured before SetTxSide(None) clears _TxSide, so the restore step below still
            // knows which side was transmitting.
            EarSide restoreSide = TxSide;
            
            // Clearing TxSide first matters: RemoveAddedByCrosFeatures returns at once unless
            // TxSide is None, so feature restoration inside RestoreToOriginalProduct only happens
            // after this call.
            await SetTxSide(EarSide.None);
            await RestoreToOriginalProduct(restoreSide);
            DisableCrosBiCrosMode();
            // Runs last, after both active products have been switched to CrosBiCrosModes.Off.
            SetCrosValueToDevices();
        }
        
        /// <summary>
        /// Sets Off on every active product present; a side with no active product is skipped
        /// without error.
        /// </summary>
        internal void DisableCrosBiCrosMode()
        {
            IActiveProduct lAp = Session.GetActiveProduct(EarSide.Left);
            IActiveProduct rAp = Session.GetActiveProduct(EarSide.Right);

            if (lAp != null)
            {
                lAp.CrosBiCrosMode = CrosBiCrosModes.Off;
            }

            if (rAp != null)
            {
                rAp.CrosBiCrosMode = CrosBiCrosModes.Off;
            }
        }

        #endregion
        #region Private Methods
        
        /// <summary>
        /// Restores both sides to their original program settings (before turning
        /// CROSBiCROS on).
        /// </summary>
        /// <returns></returns>
        private async Task RestoreToOriginalProduct(EarSide restoreSide = EarSide.Both)
        {
            // Input modes are always rebuilt for both sides, while HI features and program counts
            // use restoreSide; feature visibility is restored last, once programs have their final
            // shape.
            await RestoreInputModes(EarSide.Both);
            await RestoreHIFeatures(restoreSide);
            RestorePrograms(restoreSide);

            await RestoreFeatureVisibilityFromCros();
        }
        
        /// <summary>
        /// Restores the original input modes based on the cros-enabled input mode
        /// </summary>
        private async Task RestoreInputModes(EarSide side = EarSide.Both)
        {
            // Both is split into Left then Right, so the work below only ever handles a single
            // side.
            if (side == EarSide.Both)
            {
                await RestoreInputModes(EarSide.Left);
                await RestoreInputModes(EarSide.Right);
            }
            else
            {
                IActiveProduct activeProduct = Session.GetActiveProduct(side);

                if (activeProduct != null)
                {
                    foreach (Program program in activeProduct.AllPrograms)
                    {
                        // Each program is matched to its environment by EnvironmentID; a program
                        // with no matching environment, or an environment with no feature list, is
                        // skipped entirely.
                        DomainEnvironment env = (DomainEnvironment)activeProduct.SupportedEnvironments.FirstOrDefault(
                                ev => ev.EnvironmentID == program.EnvironmentId);
                        List<Feature> envFeatures = env?.Features;

                        if (envFeatures != null)
                        {
                            Feature inputModeEnvFeature =
                                envFeatures.FirstOrDefault(x => x.RatatoskID == "InputMode");

                            Feature inputModeProgramFeature = program.Features.FirstOrDefault(x => x.RatatoskID == "InputMode");

                            // check for the case when basic fitting is CROS
                            if (inputModeEnvFeature != null && inputModeProgramFeature == null)
                            {
                                inputModeProgramFeature = inputModeEnvFeature.Clone() as Feature;
                                program.Features.Add(inputModeProgramFeature);
                            }
                            else if (inputModeEnvFeature != null)
                            {
                                // Set existing FeatureValues to match the environment
                                foreach (FeatureValue featureValue in inputModeProgramFeature.FeatureValues)
                                {
                                    // Values are paired by FeatureValueId, and only the string ID
                                    // is copied across; the program keeps its own FeatureValue
                                    // objects.
                                    FeatureValue environmentFeatureValue = inputModeEnvFeature.FeatureValues.FirstOrDefault(
                                        fv => fv.FeatureValueId == featureValue.FeatureValueId);

                                    // Sync special Input Mode case of ExpandedDirectionality and ExpandedDirectionalityOmni present on some products
                                    if (environmentFeatureValue != null &&
                                        environmentFeatureValue.FeatureValueStringId !=
                                        featureValue.FeatureValueStringId)
                                    {
                                        featureValue.FeatureValueStringId = environmentFeatureValue.FeatureValueStringId;
                                    }
                                }

                                // Add to the program FeatureValues new values that exist in the environment
                                foreach (FeatureValue featureValue in inputModeEnvFeature.FeatureValues)
                                {
                                    // Values missing from the program are added as the
                                    // environment's own FeatureValue instances, not as copies.
                                    if (!inputModeProgramFeature.HasAvailableFeatureValueId(featureValue.FeatureValueId))
                                    {
                                        inputModeProgramFeature.FeatureValues.Add(featureValue);
                                    }
                                }

                                // identifies which featureValues don't exist in the environment, they need to be removed.
                                List<FeatureValue> featureValuesToRemove = new List<FeatureValue>();
                                foreach (FeatureValue featureValue in inputModeProgramFeature.FeatureValues)
                                {
                                    if (!inputModeEnvFeature.HasAvailableFeatureValueId(featureValue.FeatureValueId))
                                    {
                                        featureValuesToRemove.Add(featureValue);
                                    }
                                }

                                // remove the FeatureValues that don't exist in the environment.
                                foreach (FeatureValue featureValue in featureValuesToRemove)
                                {
                                    inputModeProgramFeature.FeatureValues.Remove(featureValue);
                                }
                            }

                            // Update the DefaultValue and FeatureValue to match the environment
                            if (inputModeEnvFeature != null)
                            {
                                inputModeProgramFeature.DefaultFeatureValue = inputModeEnvFeature.DefaultFeatureValue;
                                // Picks the program value whose ID matches the environment's
                                // current value. For example, environment current ID 3 and program
                                // IDs {1, 3} select ID 3; if there is no match, or the environment
                                // has no current value, the result is null.
                                inputModeProgramFeature.FeatureValue = inputModeProgramFeature.FeatureValues.FirstOrDefault(fv =>
                                    fv.FeatureValueId == (inputModeEnvFeature.FeatureValue as FeatureValue)?.FeatureValueId);
                            }

                            // Directionality related features need to be removed if they are not consistent with the environment
                            await RestoreDirectionalityRelatedFeatures(activeProduct, program);
                            await EarToEarHandler.SetDirectionalityDependedOnSide(program);
                        }
                    }
                }
            }
        }
        
        private async Task RestoreDirectionalityRelatedFeatures(IActiveProduct activeProduct, Program program)
        {
            // A missing product or feature list leaves the program untouched.
            if (activeProduct == null || program?.Features == null)
            {
                return;
            }

            DomainEnvironment programEnv = (DomainEnvironment)activeProduct.SupportedEnvironments.FirstOrDefault(
                                ev => ev.EnvironmentID == program.EnvironmentId);

            List<Feature> environmentFeatures = programEnv?.Features;

            if (environmentFeatures != null)
            {
                // Passing true limits the reconcile to the directional features other than
                // Directionality itself.
                await RestoreProgramsFeatures(program, programEnv, true);
            }
        }

        /// <summary>
        /// Restores programs' features.
        /// </summary>
        /// <param name="program"></param>
        /// <param name="env"></param>
        /// <param name="selectedOnly"></param>
        /// <returns></returns>
        private async Task RestoreProgramsFeatures(Program program, DomainEnvironment env, bool selectedOnly = false)
        {
            List<Feature> featuresToRemove = new List<Feature>();
            // The list is always a copy, so features can be removed from program.Features after
            // the loop without disturbing the iteration.
            List<Feature> programFeatures = selectedOnly ? program.Features.Where(f => f != null && f.FeatureID != "Directionality" && this._DirectionalFeatures.Contains(f.FeatureID)).ToList() : program.Features.ToList();

            foreach (var prgFeature in programFeatures)
            {
                List<FeatureValue> featureValuesToRemove = new List<FeatureValue>();
                string featureId = prgFeature.FeatureID;
                // Null when the environment has no feature with this FeatureID, which marks the
                // program feature for removal below.
                Feature feature = env.Features.FirstOrDefault(f => f.FeatureID == featureId);
                // Example: program values {A, B, C}, environment values {A, C}, current value B. B
                // is removed, the current value is no longer found, and SetFeatureValueToAvailable
                // picks a replacement.
                if (prgFeature?.FeatureValues != null)
                {
                    if (feature?.FeatureValues != null)
                    {
                        // remove values not present in environment feature values
                        foreach (var fv in prgFeature.FeatureValues)
                        {
                            if (feature.FeatureValues.FirstOrDefault(fvv => fvv.FeatureValueId == fv.FeatureValueId) == null)
                            {
                                featureValuesToRemove.Add(fv);
                            }
                        }

                        foreach (var featureValue in featureValuesToRemove)
                        {
                            prgFeature.FeatureValues.Remove(featureValue);
                        }
                        
                        // set present to next available as sensible default
                        if (!(prgFeature.FeatureValue is FeatureValue prgFeatureValue) ||
                            prgFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == prgFeatureValue.FeatureValueId) != null)
                        {
                            continue;
                        }

                        await this.SetFeatureValueToAvailable(program, prgFeature, feature);
                        continue;
                    }
                }

                // Only features absent from the environment are removed; a feature whose value
                // list is null on either side is kept unchanged.
                if (feature == null && prgFeature != null)
                {
                    featuresToRemove.Add(prgFeature);
                }
            }

            // Removal happens after the loop so that program.Features is not changed while
            // features are being processed.
            foreach (Feature featureToRemove in featuresToRemove)
            {
                program.Features.Remove(featureToRemove);
            }
        }

        /// <summary>
        /// Restores the environment's default value when the program still offers a value with the
        /// same ID. That value becomes the program default and is pushed through FeaturesHandler;
        /// otherwise the feature is left as it is.
        /// </summary>
        private async Task SetFeatureValueToAvailable(Program program, Feature prgFeature, Feature orgFeature)
        {
            if (program == null || prgFeature.FeatureValues == null || orgFeature.FeatureValues == null)
            {
                return;
            }

            FeatureValue orgFeatureValue = orgFeature.DefaultFeatureValue as FeatureValue;
            // Matching is by FeatureValueId against the environment feature's DefaultFeatureValue,
            // not against its current value.
            if (prgFeature.FeatureValues.FirstOrDefault(fv => fv.FeatureValueId == orgFeatureValue.FeatureValueId) !=
                null)
            {
                FeatureValue fv = prgFeature.FeatureValues.FirstOrDefault(
                    fv => fv.FeatureValueId == orgFeatureValue.FeatureValueId);
                if (fv != null)
                {
                    prgFeature.DefaultFeatureValue = fv;
                    // The program is addressed by its Side and ProgramIndex, so the value is
                    // applied through the features handler rather than only on the local object.
                    await FeaturesHandler.SetFeatureOnProgram(program.Side, program.ProgramIndex,
                        prgFeature.FeatureID, fv, true);
                }
            }
        }

        private async Task RestoreHIFeatures(EarSide side)
        {
            // The environment is fetched for the requested side before the single-side check.
            DomainEnvironment env = SessionProperties.GetDomainEnvironment(side);

            // Only a single side reaches the active product; Both stops after the environment
            // lookup.
            if (side != EarSide.Both)
            {
                IActiveProduct activeProduct = Session.GetActiveProduct(side);

                if (activeProduct != null)
                {
                    List<IFeature> featuresToRemove = new List<IFeature>();

                    if (featuresToRemove.Count > 0)
                    {
                        // Each collected feature is removed from the active product's instrument
                        // features by its FeatureID.
                        foreach (IFeature feature in featuresToRemove)
                        {
                            activeProduct.RemoveInstrumentFeature(feature.FeatureID);
                        }
                    }
                }
            }
        }

        private async Task RestoreE2EFeatures(Product originalProduct, ActiveProduct activeProduct)
        {
            // Skips when the original product is unknown, does not support E2E, or the active
            // product has no feature list.
            if (originalProduct == null || !originalProduct.IsE2ESupported || activeProduct?.Features == null)
            {
                return;
            }

            EarSide side = activeProduct.EarSide;

            // To support the feature update process prior to the new Cros formatted skins,
            // we need to make sure the E2E features exist before making the calls to
            // restore the program levels, because accessing a feature from the Session looks in
            // the feature list of the currently active product (which will be the right program).
            if (activeProduct.HasFeature("OS.WirelessProgramSync"))
            {
                // The instrument flag is set for the side, and E2E.IsMSVCEnabled is set on every
                // program of that ear.
                FeaturesHandler.SetInstrumentFeature(side, "OS.WirelessProgramSync", true, true);
                await FeaturesHandler.SetFeatureOnAllPrograms(activeProduct.EarSide, "E2E.IsMSVCEnabled", true, true);
            }

            if (activeProduct.HasFeature("E2E.IsMSVCEnabled"))
            {
                FeaturesHandler.SetInstrumentFeature(side, "E2E.IsMSVCEnabled", true, true);
            }

            // Note: SetProcessorType would turn this off, that's why this code needs to be after.
            if (activeProduct.HasFeature("Satisfy.SyncEnabled"))
            {
                FeaturesHandler.SetInstrumentFeature(side, "Satisfy.SyncEnabled", true, true);
            }
        }

        private Product GetOriginalProduct(ActiveProduct activeProduct)
        {
            // The original product is looked up by the store's ProductID and CustomerCode, with 0
            // used when no code is available; the `as` cast yields null for a non-Product result.
            return Session.ConfigMan.GetProduct(activeProduct?.ProductStore?.ProductID, activeProduct?.ProductStore?.CustomerCode ?? 0, false) as Product;
        }

        /// <summary>
        /// Restores programs.
        /// </summary>
        /// <param name="txSide">The transmit side.</param>
        private void RestorePrograms(EarSide txSide)
        {
            // A side that is not monaural is split into Left and Right, each handled on its own.
            if (txSide.IsMonaural())
            {
                ActiveProduct activeProduct = Session.GetActiveProduct(txSide) as ActiveProduct;

                if (activeProduct?.ProductStore != null)
                {
                    Product product = GetOriginalProduct(activeProduct);

                    // The original product's MaxProgramCount is used when it is found; otherwise
                    // the current maximum is kept, which leaves the count unchanged.
                    short origPrograms = product != null ? product.MaxProgramCount : (short)activeProduct.MaximumPrograms;

                    // The count is written to both the product store and the active product so the
                    // two agree.
                    activeProduct.MaximumPrograms = activeProduct.ProductStore.MaxProgramCount = origPrograms;

                    // Example: origPrograms 4 with available program indices 1 to 6 marks indices
                    // 5 and 6; ToList fixes the set before ProgramsHandler removes anything.
                    List<Program> programsToRemove = activeProduct.AvailablePrograms?.Where(
                                       program => program.ProgramIndex > origPrograms).ToList()
                                   ?? new List<Program>();

                    // If there are any programs to remove then remove them
                    if (programsToRemove.Count > 0)
                    {
                        programsToRemove.ForEach(
                            program =>
                            {
                                // Removal goes through the programs handler on the Tx side, one
                                // program index at a time.
                                ProgramsHandler.RemoveProgram(txSide, program.ProgramIndex);
                            });
                    }
                }
            }
            else
            {
                RestorePrograms(EarSide.Left);
                RestorePrograms(EarSide.Right);
            }
        }

        private async Task RestoreFeatureVisibilityFromCros()
        {
            // Full feature reconcile runs first, then ProcessOtherFeaturesForCros(true) handles
            // the remaining features.
            await RemoveAddedByCrosFeatures();
            await ProcessOtherFeaturesForCros(true);
        }

        /// <summary>
        /// Removes added by CROS features.
        /// </summary>
        /// <param name="side">The side. default as Both</param>
        private async Task RemoveAddedByCrosFeatures(EarSide side = EarSide.Both)
        {
            // Does nothing while a Tx side is set; both DisableCrosBiCros and SetTxSide(None)
            // clear TxSide before they reach this point.
            if (TxSide != EarSide.None)
            {
                return;
            }

            if (side == EarSide.Both)
            {
                await RemoveAddedByCrosFeatures(EarSide.Left);
                await RemoveAddedByCrosFeatures(EarSide.Right);
            }
            else
            {
                // Right and Left map to their session products; any other side yields null and
                // returns at the check below.
                ActiveProduct activeProduct = side == EarSide.Right ? 
                    SessionProperties.RightActiveProduct as ActiveProduct : 
                    side == EarSide.Left ? 
                        SessionProperties.LeftActiveProduct as ActiveProduct : 
                        null;

                if (activeProduct?.AvailablePrograms == null)
                {
                    // No programs to process
                    return;
                }

                foreach (Program program in activeProduct.AllPrograms)
                {
                    // Unlike the input-mode pass, this reconcile covers every feature: those
                    // absent from the environment are dropped and value lists are narrowed.
                    DomainEnvironment env = (DomainEnvironment)activeProduct.SupportedEnvironments.FirstOrDefault(ev => ev.EnvironmentID == program.EnvironmentId);

                    if (env?.Features != null)
                    {
                        await RestoreProgramsFeatures(program, env);
                    }
                }
            }
        }
        #endregion
        #region Empty Ordinary Methods
        /// <summary>
        /// Calculate observations
        /// </summary>
        /// <param name="leftProperties"></param>
        /// <param name="rightProperties"></param>
        /// <returns></returns>
        public Dictionary<long, IObservation> CalculateObservations(XPlatform.ADL.ADLPropertiesBase leftProperties, XPlatform.ADL.ADLPropertiesBase rightProperties)
        {
            // When the mode is enabled, the Tx side gets no ADL. For example, with Tx Left,
            // leftADL is null and observations rest on the right side only.
            var leftADL = CrosBiCrosEnabled() && TxSide == EarSide.Left ? null : AdlHandler.CreateADL(leftProperties, EarSide.Left);
            var rightADL = CrosBiCrosEnabled() && TxSide == EarSide.Right ? null : AdlHandler.CreateADL(rightProperties, EarSide.Right);
            return Session.CalculateObservations(leftADL, rightADL);
        }

        public async Task EnableCrosBiCros(EarSide txSide = EarSide.None)
        {
            // None (the default) or Both asks DetermineTxSide for a side; if that also fails, the
            // call returns and nothing changes.
            if (!txSide.IsMonaural())
            {
                txSide = DetermineTxSide();

                if (!txSide.IsMonaural())
                {
                    //We should try again here because the DevicePrograms may not have the the product properly matched
                    //but we don't know device type until we do ADL, so we have to wait.
                    //At least this will work when the session start is DnC
                    return;
                }

                // After this recursive call returns, execution continues below with txSide now
                // monaural.
                await EnableCrosBiCros(txSide);
            }


            // Only update the TxSide if we weren't in CROS or already supported this type of CROS
            IActiveProduct rightActiveProduct =
                Session.GetActiveProduct(EarSide.Right);
            IActiveProduct leftActiveProduct =
                Session.GetActiveProduct(EarSide.Left);

            // SetTxSide runs when at least one present product is Off. If both products are null,
            // both nullable comparisons are false and nothing is set.
            if (rightActiveProduct?.CrosBiCrosMode == CrosBiCrosModes.Off
                || leftActiveProduct?.CrosBiCrosMode == CrosBiCrosModes.Off)
            {
                await SetTxSide(txSide);
            }
        }

        public async Task SetTxSide(EarSide side, bool setActiveProducts = true, bool alwaysPublish = false)
        {
            CyveZoLogger.Instance.Log($"CROS:: In Cros SetTxSide: side = {side}, Original TxSide = {_TxSide}", Category.Info);
            
            // Example: Left to Right gives changed true and fromNonCros false; None to Left gives
            // changed true and fromNonCros true; Left to Both gives changed false.
            bool changed = _TxSide != side && side != EarSide.Both;
            bool fromNonCros = _TxSide == EarSide.None;
                
            if(side.IsMonaural())
            {
                _TxSide = side;
                _RxSide = side.ReturnOppositeSide();

                // With setActiveProducts false, only the Tx and Rx fields are updated and the
                // products are not touched.
                if (setActiveProducts)
                {
                    // The CROS modes are set on both products before the Tx-side gain, TSG and
                    // Satisfy adjustments run.
                    SetCrosModeForRxTxSides();

                    // Wireless and Feature Lock normalization
                    await SetGainsForTxSide();
                    await SetTsgOffForTxSide();
                    SetSatisfyOffForTxSide();

                    // The accessory and gain rebasing runs only when moving from one Tx side to
                    // the other, not when first entering from None.
                    if (changed && !fromNonCros)
                    {
                        // Base corresponding gains on original sides
                        ActiveProduct rightActiveProduct = Session.GetActiveProduct(RxSide) as ActiveProduct;
                        ActiveProduct leftActiveProduct = Session.GetActiveProduct(TxSide) as ActiveProduct;

                        // This is done to set TX accessories to RX side
                        // i.e, Set TX side direct input conditionally on the RX side accessory combination
                        if (rightActiveProduct != null && leftActiveProduct != null)
                        {
                            // The Tx product's Accessories are assigned from the Rx product before
                            // SetAccessoriesFromRxSide applies them.
                            leftActiveProduct.Accessories = rightActiveProduct.Accessories; // Init accessories according to Rx Side.
                        }

                        SetAccessoriesFromRxSide();

                        if (!SessionProperties.IsReadingDevice)
                        {
                            FeaturesHandler.ResetManualControlsToDefaults();
                        }

                        // Initial gains are recomputed from the Rx product.
                        await SetInitialGainsForProduct(rightActiveProduct);
                    }
                }
            }
            else if(side == EarSide.None)
            {
                // The previous Tx side is saved before both fields are cleared, since the restore
                // below needs it and RemoveAddedByCrosFeatures needs TxSide already cleared.
                var sideToResetGains = _TxSide;
                _TxSide = _RxSide = EarSide.None;

                DisableCrosBiCrosMode();

                // Restoring and resetting gains happens only when a monaural Tx side was set; None
                // to None does nothing here.
                if (sideToResetGains.IsMonaural())
                {
                    await RestoreToOriginalProduct(sideToResetGains);
                    await SetInitialGains(sideToResetGains);
                }
            }
            // Both operands are plain bools, so `|` gives the same result as ||. The event carries
            // the requested side, so SetTxSide(Both) with alwaysPublish raises it with Both even
            // though the sides are unchanged.
            if(changed | alwaysPublish)
            {
                EventHandler.RaiseTXSideChanged(this, new EventArgs<EarSide>(side));
            }
        }

        #endregion //Empty Ordinary Methods
    }
}
