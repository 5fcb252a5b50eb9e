/*
 * Coordinates ear-to-ear (E2E) synchronization between the right and left hearing instruments of a
 * fitting session. It decides whether a feature or directionality mode counts as binaural, meaning
 * present on both sides. It builds the list of E2E status entries that the UI displays. It also
 * pushes sync-related feature values to the instruments during CROS setup, final programming and
 * transfer. Most queries read the session's right and left ActiveProduct and return false when
 * either is missing. The sibling handlers are resolved lazily through FittingFramework rather than
 * stored, so they reflect whatever the framework currently holds.
 */
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Domain.Interfaces;
using FeatureDataType = CyveZo.XPlatform.Common.FeatureDataType;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal partial class FittingAPIEarToEarHandler : FittingAPIBase, IFittingAPIEarToEarHandler
    {
        /// <summary>
        /// Each handler property casts the framework's handler to its concrete type with 'as', so
        /// it yields null when FittingFramework is null or holds a different implementation;
        /// callers that dereference these must run after the framework is populated.
        /// </summary>
        private FittingAPIProgramsHandler ProgramsHandler => FittingFramework?.Programs as FittingAPIProgramsHandler;

        private FittingAPIFeaturesHandler FeaturesHandler => FittingFramework?.Features as FittingAPIFeaturesHandler;

        private FittingAPISessionPropertiesHandler SessionPropertiesHandler => FittingFramework?.SessionProperties as FittingAPISessionPropertiesHandler;

        private FittingAPITransferSettingsHandler TransferSettings => FittingFramework?.TransferSettings as FittingAPITransferSettingsHandler;

        private FittingAPISpeechInNoiseConverterHandler SpeechInNoiseHandler => FittingFramework?.SpeechInNoiseConverterHandler as FittingAPISpeechInNoiseConverterHandler;


        private IDeviceMonitor DeviceMonitor { get; set; }

        // ReSharper disable once InconsistentNaming
        private readonly IPreferenceService _PreferenceService;
        private bool _Synchronizing;

        /// <summary>
        /// Fixed feature IDs at instrument level; the TSG list below holds the matching IDs for TSG
        /// features.
        /// </summary>
        private readonly string[] _LinkableInstrumentFeatures = {
            "MaxVolDecreaseHI",
            "MaxVolIncreaseHI"
        };   
        private readonly string[] _LinkableTSGFeatures = {
            "TSG.NoiseLevel",
            "TSG.MaxVolDecrease",
            "TSG.MaxVolIncrease",
            "TSG.ModulationLevel",
            "TSG.ModulationSpeed",
            "TSG.Steering"
        };

        /// <summary>
        /// The device monitor is fetched from DeviceManager once, at construction, so it must
        /// already be registered when this handler is created.
        /// </summary>
        internal FittingAPIEarToEarHandler(FittingFrameWorkAPI fittingFrameworkAPI, IPreferenceService preferenceService)
            : base(fittingFrameworkAPI)
        {
            DeviceMonitor = DeviceManager.Get<IDeviceMonitor>();

            _PreferenceService = preferenceService;
        }

        /// <summary>
        /// The base initialization runs before listeners are attached, so any handler reacting to
        /// events sees an initialized base.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            AttachListeners();
        }

        /// <summary>
        /// Order matters: program sync is switched on at instrument level and on the HI programs
        /// before the session flag is raised, and auto-steering is enabled only after E2E is marked
        /// on.
        /// </summary>
        internal async Task EnableE2EForCros()
        {
            await SetFeature("OS.WirelessProgramSync", true);
            await SetHIProgramsE2EProperty(true);
            Session.IsEarToEarEnabled = true;
            await EnableAutoSteering();
        }

        /// <summary>
        /// Only a single ear (Right or Left) can be restricted; a binaural or other non-monaural
        /// side value returns false without looking at any product.
        /// </summary>
        private bool IsDirectionalityRestricted(EarSide side)
        {
            if (side.IsMonaural() == false) { return false; }

            ActiveProduct ap = Session.GetActiveProduct(side) as ActiveProduct;
            return HasDirectionalityRestrictions(ap);
        }

        /// <summary>
        /// A missing product or product store counts as unrestricted; restriction applies only when
        /// the store reports it is not a dual-microphone device.
        /// </summary>
        internal bool HasDirectionalityRestrictions(ActiveProduct ap)
        {
            return ap != null && ap.ProductStore != null && ap.ProductStore.IsDualMicroPhoneDevices == false;
        }

        /// <summary>
        /// Copies the instrument-level WirelessProgramSync feature from the CDI into both active
        /// products when it is absent from them, then writes its value on both ears. The value is
        /// taken from the sync state of E2E.IsMSPBEnabled. Nothing happens unless both products,
        /// both feature lists and the feature on both sides are all found.
        /// </summary>
        internal void ReconcileProgramLevelProgramSyncToInstrumentLevel()
        {
            // Only needed when:
            //   1. The CDI has IsMSPBEnabled.
            //   2. The instruments do not have program-level syncing (OS.WirelessProgramSync).
            //   3. There is a binaural Session.
            if (Session.IsBinaural &&
                IsFeatureAvailable("E2E.IsMSPBEnabled") && IsFeatureAvailable("OS.WirelessProgramSync") == false)
            {
                // Get each instrument
                ActiveProduct apR = Session.GetActiveProduct(EarSide.Right) as ActiveProduct;
                ActiveProduct apL = Session.GetActiveProduct(EarSide.Left) as ActiveProduct;
                if (apR != null && apL != null)
                {
                    // Get the instrument-level features from the CDI.
                    List<Feature> iFeatsR = LoadInstrumentFeatures(apR);
                    List<Feature> iFeatsL = LoadInstrumentFeatures(apL);

                    if (iFeatsR != null && iFeatsL != null)
                    {
                        // Get WirelessProgramSync
                        Feature wlpsR = iFeatsR.FirstOrDefault(f => f.FeatureID == "OS.WirelessProgramSync");
                        Feature wlpsL = iFeatsL.FirstOrDefault(f => f.FeatureID == "OS.WirelessProgramSync");

                        if (wlpsR != null && wlpsL != null)
                        {
                            // Add the instrument-level features to each ActiveProduct.
                            apR.Features.Add(wlpsR);
                            apL.Features.Add(wlpsL);
                            
                            // Now that the feature is available, set it on both instruments, using the
                            // E2E.IsMSPBEnabled value for WirelessProgramSync
                            bool setValue = IsFeatureSynced("E2E.IsMSPBEnabled");
                            // The trailing false is passed identically to both ears, so right and
                            // left receive the same call apart from the side.
                            FeaturesHandler.SetInstrumentFeature(EarSide.Right, "OS.WirelessProgramSync", setValue, false);
                            FeaturesHandler.SetInstrumentFeature(EarSide.Left, "OS.WirelessProgramSync", setValue, false);
                        }
                    }
                }
            }
        }

        private List<Feature> LoadInstrumentFeatures(IActiveProduct activeProduct)
        {
            StringVersion cdiVer = new StringVersion(activeProduct.CurrentCDIName);         // e.g., "GalvaniUSA_14.8.0.e7a2507281" => "14.8.0.e7a2507281"
            int cdiMajorVersion = cdiVer.Version?.Major ?? 0;           // Version object ignores the letter... "Alpha", "Beta" or version build hash, so we still just get "14". If there's a version we don't understand, use a default cdiVer of 0.

            var features = Session.ConfigMan.LoadInstrumentFeatures(activeProduct.ProductStore as Product, cdiMajorVersion);

            return features;
        }

        /// <summary>
        /// Returns null when no EVFT string ID is found, which GetE2EUIFeatures treats as "do not
        /// show this entry".
        /// </summary>
        public E2EUIFeatureStatus GetEVFTSynchronizationStatus()
        {
            string evftSynchronizationStringId = GetEVFTSynchronizationStringId();

            if (string.IsNullOrEmpty(evftSynchronizationStringId))
            {
                return null;
            }

            return GetE2EFeatureStatus("EVFTSynchronization", evftSynchronizationStringId, "6952", "6961");
        }

        /// <summary>
        /// Builds the E2E entries in a fixed display order: program sync, EVFT, binaural
        /// directionality, front/ultra focus, spatial hearing lite, volume, TSG, soft switching,
        /// acoustic phone and acceptance manager. For CROS fittings, EVFT, directionality, focus,
        /// spatial hearing and acceptance manager are skipped. Any exception is logged and the
        /// entries gathered so far are still returned, so a failure yields a shortened list rather
        /// than an error.
        /// </summary>
        public List<E2EUIFeatureStatus> GetE2EUIFeatures()
        {
            List<E2EUIFeatureStatus> e2EUIFeatures = new List<E2EUIFeatureStatus>();

            try
            {
                var programSynchronizationStatus = GetE2EFeatureStatus("ProgramSynchronization", "6945", "6951", "6960");
                // The other getters are only called for non-CROS fittings, and their null results
                // are filtered out; program sync, volume, soft switching and acoustic phone are
                // added unconditionally.
                var eVFTSynchronizationStatus = SessionPropertiesHandler.FittingType == FittingTypes.CROS ? null : GetEVFTSynchronizationStatus();
                e2EUIFeatures.Add(programSynchronizationStatus);

                if (eVFTSynchronizationStatus != null)
                {
                    e2EUIFeatures.Add(eVFTSynchronizationStatus);
                }

                var binauralDirectionalityStatus = SessionPropertiesHandler.FittingType == FittingTypes.CROS ? null : GetBinauralDirectionalityStatus();

                if (binauralDirectionalityStatus != null)
                {
                    e2EUIFeatures.Add(binauralDirectionalityStatus);
                }

                var frontOrUltraFocusStatus = SessionPropertiesHandler.FittingType == FittingTypes.CROS ? null : GetFrontOrUltraFocusStatus();

                if (frontOrUltraFocusStatus != null)
                {
                    e2EUIFeatures.Add(frontOrUltraFocusStatus);
                }

                var spatialHearingLiteStatus = SessionPropertiesHandler.FittingType == FittingTypes.CROS ? null : GetSpatialHearingLiteStatus();

                if (spatialHearingLiteStatus != null)
                {
                    e2EUIFeatures.Add(spatialHearingLiteStatus);
                }

                var volumeStateStatus = GetE2EFeatureStatus("VolumeState", "6947", "6954", "6963");
                e2EUIFeatures.Add(volumeStateStatus);

                // The TSG entry needs all four conditions: TSG not restricted, a non-CROS fitting,
                // at least one ear's product reporting HasTsg, and the ShowTSGControls preference
                // set to true.
                bool showTSGControls = _PreferenceService.GetValue<bool>("ShowTSGControls");
                if (SessionPropertiesHandler.IsTsgRestricted(null, null) == false && SessionPropertiesHandler.FittingType != FittingTypes.CROS &&
                    (SessionPropertiesHandler.LeftActiveProduct?.HasTsg == true || SessionPropertiesHandler.RightActiveProduct?.HasTsg == true) && showTSGControls == true)
                {
                    var tsgStateStatus = GetE2EFeatureStatus("TSGState", "6950", "6951", "6966");
                    e2EUIFeatures.Add(tsgStateStatus);
                }

                var softSwitchingStatus = GetSoftSwitchingStatus();
                e2EUIFeatures.Add(softSwitchingStatus);

                var acousticPhoneStatus = GetAcousticPhoneStatus();
                e2EUIFeatures.Add(acousticPhoneStatus);

                var acceptanceManagerStatus = SessionPropertiesHandler.FittingType == FittingTypes.CROS ? null : GetSatisfyFeatureStatus("AcceptanceManagerState", "8049", "8050", "8051");
                if (acceptanceManagerStatus != null)
                {
                    e2EUIFeatures.Add(acceptanceManagerStatus);
                }
            }
            catch (Exception ex)
            {
                CyveZoLogger.Instance.LogException(ex);
            }

            return e2EUIFeatures;
        }

        /// <summary>
        /// Available requires Satisfy support plus Satisfy.SyncEnabled present on both ears.
        /// Enabled requires Satisfy enabled plus that feature synced. The two flags are computed
        /// independently, so an entry can be enabled-but-unavailable if the underlying checks
        /// disagree.
        /// </summary>
        public E2EUIFeatureStatus GetSatisfyFeatureStatus(string earToEarFeatureName, string displayNameId, string tooltipId, string msgId)
        {
            var featureIdForE2E = GetFeatureIdForE2E(earToEarFeatureName);
            bool isFeatureAvailable = IsSatisfyAvailable() && IsFeatureAvailable("Satisfy.SyncEnabled");
            bool isFeatureEnabled = IsSatisfyEnabled() && IsFeatureSynced("Satisfy.SyncEnabled");

            return BuiltE2EUIFeatureStatus(earToEarFeatureName, displayNameId, tooltipId, msgId, isFeatureAvailable, isFeatureEnabled);
        }

        /// <summary>
        /// Resolves the three string IDs to localized text and packs them with the two flags into
        /// one UI entry.
        /// </summary>
        private E2EUIFeatureStatus BuiltE2EUIFeatureStatus(string earToEarFeatureName, string displayNameId, string tooltipId, string msgId, bool isFeatureAvailable, bool isFeatureEnabled)
        {
            var displayName = GetString(displayNameId);
            var tooltip = GetString(tooltipId);
            var warningMsg = GetString(msgId);

            E2EUIFeatureStatus e2EUIFeatureStatus = new E2EUIFeatureStatus
            {
                EarToEarFeatureName = earToEarFeatureName,
                DisplayName = displayName,
                Tooltip = tooltip,
                DisableWarningMsg = GetString(msgId),
                IsFeatureAvailable = isFeatureAvailable,
                IsFeatureEnabled = isFeatureEnabled
            };

            return e2EUIFeatureStatus;
        }

        /// <summary>
        /// Skips entirely unless the session properties handler exists and either E2E is enabled or
        /// the fitting is CROS.
        /// </summary>
        internal async Task FinalProgrammingSynchronization()
        {
            bool isCrosFittingEnabled = this.Session.FittingType == FittingTypes.CROS;
            if (SessionPropertiesHandler == null || (!SessionPropertiesHandler.IsEarToEarEnabled && !isCrosFittingEnabled)) { return; }

            if (IsE2EOn() || isCrosFittingEnabled)
            {
                // Program sync is forced on only when E2E is already on or the fitting is CROS, so
                // a non-CROS session with E2E off keeps its current value.
                await SetFeature("OS.WirelessProgramSync", true);
            }

            // The value written is true for every non-CROS fitting and false for CROS; for
            // example, a CROS session ends with E2E.EVFT.Synchronized set to false.
            var isE2EOff = !isCrosFittingEnabled;
            await SetFeature("E2E.EVFT.Synchronized", isE2EOff);
            await EnableAutoSteering();
            UpdateOtherNetworkAddress();
        }

        public bool IsEarToEarAvailable()
        {
            return IsFeatureAvailable("OS.WirelessProgramSync");
        }

        /// <summary>
        /// True when both products carry WirelessProgramSync but at least one ear has it off or
        /// unavailable; false if either product is null or either lacks the feature.
        /// </summary>
        internal bool IsEarToEarAvailableButOffOnProducts(ActiveProduct apRight, ActiveProduct apLeft)
        {
            if (apRight == null || apLeft == null) { return false; }

            return apLeft.HasFeature("OS.WirelessProgramSync") && apRight.HasFeature("OS.WirelessProgramSync") &&
                (apLeft.IsFeatureAvailableAndOn("OS.WirelessProgramSync") == false || apRight.IsFeatureAvailableAndOn("OS.WirelessProgramSync") == false);
        }

        /// <summary>
        /// Acts only when E2E is on, writing E2E.EVFT.Synchronized across every program of the
        /// given side; the value is true unless the fitting is CROS.
        /// </summary>
        internal async Task SynchronizeClassifiers(EarSide side)
        {
            if (IsE2EOn())
            {
                var isE2EOff = !(SessionPropertiesHandler.FittingType == FittingTypes.CROS);
                await SetE2EFeatureOnAllPrograms(side, "E2E.EVFT.Synchronized", isE2EOff, false);
            }
        }

        /// <summary>
        /// E2E counts as on only when program sync exists on both ears and IsFeatureSynced also
        /// reports it.
        /// </summary>
        internal bool IsE2EOn()
        {
            return IsFeatureAvailable("OS.WirelessProgramSync") && IsFeatureSynced("OS.WirelessProgramSync");
        }

        /// <summary>
        /// Both ears need a product and a product store, and both stores must report EVFT support.
        /// </summary>
        public bool IsEVFTSupported()
        {
            ActiveProduct apR = Session.RightActiveProduct as ActiveProduct;
            ActiveProduct apL = Session.LeftActiveProduct as ActiveProduct;
            if ((apR == null) || (apL == null) || (apR.ProductStore == null) || (apL.ProductStore == null))
            {
                return false;
            }

            return apR.ProductStore.IsEVFTSupported && apL.ProductStore.IsEVFTSupported;
        }

        public bool IsFeatureAvailable(string featureId)
        {
            ActiveProduct apRight = Session.RightActiveProduct as ActiveProduct;
            ActiveProduct apLeft = Session.LeftActiveProduct as ActiveProduct;

            return IsFeatureAvailableOnProducts(apRight, apLeft, featureId);
        }

        /// <summary>
        /// A feature is binaural-available when it sits on a matching program on both ears or at
        /// instrument level on both ears. Null products or an empty ID give false, so a monaural
        /// session never reports availability.
        /// </summary>
        internal bool IsFeatureAvailableOnProducts(ActiveProduct apRight, ActiveProduct apLeft, string featureId)
        {
            if (apRight == null || apLeft == null || string.IsNullOrEmpty(featureId)) { return false; }
            return IsFeatureAvailableOnAnyProgram(apRight, apLeft, featureId) || IsFeatureAvailableOnHi(apRight, apLeft, featureId);
        }

        /// <summary>
        /// Walks right programs by position up to the binaural count, then finds the left partner
        /// by ProgramIndex rather than by position. For example, right program at position 0 with
        /// index 3 is matched against the left program whose index is 3.
        /// </summary>
        private bool IsFeatureAvailableOnAnyProgram(ActiveProduct apRight, ActiveProduct apLeft, string featureId)
        {
            int numPrograms = GetBinauralProgramsCount(apRight, apLeft);

            for (int i = 0; i < numPrograms; i++)
            {
                Program rightProgram = apRight.AllPrograms[i] as Program;
                if (rightProgram.HasFeature(featureId))
                {
                    Program leftProgram = apLeft.AllPrograms.FirstOrDefault(a => a.ProgramIndex == rightProgram.ProgramIndex) as Program;
                    if (leftProgram != null)
                    {
                        if (leftProgram.HasFeature(featureId))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Checks the feature list of each instrument itself rather than its programs; both ears
        /// must have it.
        /// </summary>
        private bool IsFeatureAvailableOnHi(ActiveProduct apRight, ActiveProduct apLeft, string featureId)
        {
            bool isRightFeatureThere = apRight.HasFeature(featureId);
            bool isLeftFeatureThere = apLeft.HasFeature(featureId);
            return isRightFeatureThere && isLeftFeatureThere;
        }

        /// <summary>
        /// Requires the same variant on both ears: both SpatialHearingLite or both
        /// SpatialHearingLiteMie. Right SpatialHearingLite with left SpatialHearingLiteMie gives
        /// false, because &amp;&amp; binds tighter than ||.
        /// </summary>
        public bool IsSpatialHearingLiteSupported()
        {
            return IsSpatialHearingLiteSupported(EarSide.Right) && IsSpatialHearingLiteSupported(EarSide.Left) ||
                   IsSpatialHearingLiteMieSupported(EarSide.Right) && IsSpatialHearingLiteMieSupported(EarSide.Left);
        }

        private bool IsSpatialHearingLiteSupported(EarSide side)
        {
            return ProductDirectionalitySupportsFeatureValue(side, "SpatialHearingLite");
        }

        private bool IsSpatialHearingLiteMieSupported(EarSide side)
        {
            return ProductDirectionalitySupportsFeatureValue(side, "SpatialHearingLiteMie");
        }


        /// <summary>
        /// Looks only in the Restaurant environment's Directionality feature for a value with the
        /// given ID. Any missing link in that chain (product, environment, feature, values) yields
        /// false through the null-conditional operators, as does a non-monaural side.
        /// </summary>
        private bool ProductDirectionalitySupportsFeatureValue(EarSide side, string featureValueId)
        {
            if (side.IsMonaural() == false) { return false; }

            ActiveProduct ap = Session.GetActiveProduct(side) as ActiveProduct;
            DomainEnvironment ev = ap?.SupportedEnvironments?.FirstOrDefault(ev => ev.EnvironmentID == (short)Environments.Restaurant);
            Feature directionalityFeature = ev?.Features?.FirstOrDefault(f => f.FeatureID == "Directionality");
            var fv = directionalityFeature?.FeatureValues?.FirstOrDefault(fv => fv != null && fv.FeatureValueId == featureValueId);
            return fv != null;
        }

        /// <summary>
        /// Aligns binaural features of each right program with its left counterpart, always using
        /// the right program as the source. Features present only on the left are never visited.
        /// </summary>
        internal void UpdateTempProgramsFeatures(ActiveProduct apRight, ActiveProduct apLeft)
        {
            if (apRight == null || apLeft == null)
            {
                return;
            }
            
            foreach (Program rightProgram in apRight.AllPrograms)
            {
                if (rightProgram != null)
                {
                    // Get the same program for left.
                    Program leftProgram = GetRegularOrAutoPhoneProgram(apLeft, rightProgram.ProgramIndex);

                    if ((leftProgram != null))
                    {
                        // First off, synchronize the boolean binaural features,
                        // so long as matching features exist in left and right programs.
                        foreach (Feature tempFeature in rightProgram.Features.Where(f =>
                            f.NeedsBinaural &&
                            f.DataType == FeatureDataType.Boolean))
                        {                            
                            // Boolean binaural features present on both sides get the right value
                            // copied to the left. For example, right true and left false leaves
                            // both true.
                            if (leftProgram.HasFeature(tempFeature.FeatureID))
                            {
                                Feature leftFeature = leftProgram.Features.FirstOrDefault(f => f.FeatureID == tempFeature.FeatureID);
                                // Just make the left feature have the same value as the right.
                                leftFeature.FeatureValue = tempFeature.FeatureValue;
                            }
                            else
                            {
                                // Left feature doesn't exist, so right feature should be turned off.
                                tempFeature.FeatureValue = false;
                            }
                        }
                        // Now the non-boolean binaural features.
                        foreach (Feature tempFeature in rightProgram.Features.Where(f =>
                            f.NeedsBinaural &&
                            f.DataType != FeatureDataType.Boolean))
                        {
                            // Non-boolean binaural features are not copied; both sides are reset
                            // to their own defaults, and only when the left program also has the
                            // feature.
                            if (leftProgram.HasFeature(tempFeature.FeatureID))
                            {
                                // Feature shows up in both programs, so make it default on both sides.
                                tempFeature.FeatureValue = tempFeature.DefaultFeatureValue;
                                Feature leftFeature = leftProgram.Features.FirstOrDefault(f => f.FeatureID == tempFeature.FeatureID);
                                leftFeature.FeatureValue = leftFeature.DefaultFeatureValue;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs SetBinauralBoolFeaturesOff in both directions for each right/left program pair with
        /// the same ProgramIndex. The second pass reaches boolean binaural features that exist only
        /// on the left program.
        /// </summary>
        internal async Task SetBinauralSyncOffAfterTransfer()
        {
            ActiveProduct apRight = Session.RightActiveProduct as ActiveProduct;
            ActiveProduct apLeft = Session.LeftActiveProduct as ActiveProduct;
            if (apLeft == null || apRight == null)
            {
                return;
            }
            foreach (Program programRight in apRight.AllPrograms)
            {
                if (programRight != null)
                {
                    Program programLeft = GetProgramByIndex(apLeft, programRight.ProgramIndex);
                    if (programLeft != null)
                    {
                        await SetBinauralBoolFeaturesOff(programRight, programLeft);
                        await SetBinauralBoolFeaturesOff(programLeft, programRight);
                    }
                }
            }
        }

        /// <summary>
        /// Every boolean binaural feature of the source program is written false on its own side.
        /// It is also written false on the destination program when that program has the same
        /// feature ID.
        /// </summary>
        private async Task SetBinauralBoolFeaturesOff(Program program, Program destProgram)
        {
            if (program == null || destProgram == null) { return; }

            foreach (Feature feature in program.Features.Where(f =>
                f.NeedsBinaural &&
                f.DataType == FeatureDataType.Boolean))
            {
                if (destProgram.HasFeature(feature.FeatureID))
                {
                    Feature destFeature = destProgram.Features.FirstOrDefault(f => f.FeatureID == feature.FeatureID);
                    await SetFeatureOnProgram(program.Side, program.ProgramIndex, feature.FeatureID, false);
                    await SetFeatureOnProgram(destProgram.Side, destProgram.ProgramIndex, destFeature.FeatureID, false);
                }
                else
                {
                    await SetFeatureOnProgram(program.Side, program.ProgramIndex, feature.FeatureID, false);
                }
            }
        }

        /// <summary>
        /// Returns true at once when AnySupportsBass7AndE2EOn holds. Otherwise the first focus tier
        /// the right ear supports decides the answer, and only that tier is checked on the left.
        /// For example, right FocusEar3 with left only FocusEar4 gives false, because the FocusEar4
        /// tier is never reached.
        /// </summary>
        public bool IsBinauralDirectionalitySupported()
        {
            if (AnySupportsBass7AndE2EOn())
            {
                return true;
            }
            if (ProductDirectionalitySupportsFeatureValue(EarSide.Right, "FocusEar3") == true)
            {
                return ProductDirectionalitySupportsFeatureValue(EarSide.Left, "FocusEar3");
            }

            if (ProductDirectionalitySupportsFeatureValue(EarSide.Right, "FocusEar4") == true)
            {
                return ProductDirectionalitySupportsFeatureValue(EarSide.Left, "FocusEar4");
            }

            if (ProductDirectionalitySupportsFeatureValue(EarSide.Right, "FocusEar45") == true)
            {
                return ProductDirectionalitySupportsFeatureValue(EarSide.Left, "FocusEar45");
            }

            // From this tier on, the plain and Mie variants are interchangeable per ear, so right
            // FocusEar5 with left FocusEar5Mie gives true.
            if (ProductDirectionalitySupportsFeatureValue(EarSide.Right, "FocusEar5") == true || ProductDirectionalitySupportsFeatureValue(EarSide.Right, "FocusEar5Mie") == true)
            {
                return ProductDirectionalitySupportsFeatureValue(EarSide.Left, "FocusEar5") || ProductDirectionalitySupportsFeatureValue(EarSide.Left, "FocusEar5Mie");
            }

            return (ProductDirectionalitySupportsFeatureValue(EarSide.Right, "FocusEar6") == true || ProductDirectionalitySupportsFeatureValue(EarSide.Right, "FocusEar6Mie") == true) &&
                   (ProductDirectionalitySupportsFeatureValue(EarSide.Left, "FocusEar6") == true || ProductDirectionalitySupportsFeatureValue(EarSide.Left, "FocusEar6Mie") == true);
        }

        /// <summary>
        /// Uses the same first-match rule as binaural directionality: the first beamformer type the
        /// right ear supports must also be supported on the left, checked in order WLBeamformer,
        /// Bass6, Bass7.
        /// </summary>
        private bool IsFrontOrUltraFocusSupported()
        {
            if (ProductDirectionalitySupportsFeatureValueForHearInNoise(EarSide.Right, "WLBeamformer") == true)
            {
                return ProductDirectionalitySupportsFeatureValueForHearInNoise(EarSide.Left, "WLBeamformer");
            }
            else if (ProductDirectionalitySupportsFeatureValueForHearInNoise(EarSide.Right, "Bass6BilateralBeamformer") == true)
            {
                return ProductDirectionalitySupportsFeatureValueForHearInNoise(EarSide.Left, "Bass6BilateralBeamformer");
            }
            else
            {
                return ProductDirectionalitySupportsFeatureValueForHearInNoise(EarSide.Right, "Bass7BilateralBeamformer") == true &&
                        ProductDirectionalitySupportsFeatureValueForHearInNoise(EarSide.Left, "Bass7BilateralBeamformer") == true;
            }
        }
    }
}
