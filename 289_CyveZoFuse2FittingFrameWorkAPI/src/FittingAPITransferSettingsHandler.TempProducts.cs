/*
 * Builds temporary left or right active products for a settings transfer, then swaps them into the
 * session and writes their settings to the instrument. CreateTempActiveProduct makes an
 * ActiveProduct for one ear. It sets the product's fitting rule, environments, features and
 * programs, and stores the result in _TempRightActiveProduct or _TempLeftActiveProduct.
 * SynchronizeDomainToRatatoskInstrument later copies the connection status, installs the temporary
 * product through SwitchActiveProducts, and pushes features, gains and physical properties to the
 * device. The _TempRight/LeftSessionActiveProduct fields hold the product currently in the session
 * for each ear, and _IsLegacyTransfer changes how programs and accessories are handled. The legacy
 * path loads an active product from cached legacy fitting data, and the accessory helpers choose
 * which product's accessories the session uses.
 */
using DRANOZA.Fitting.Preferences;
using CyveZo;
using CyveZo.Fuse2.Config;
using CyveZo.Fuse2.Connection;
using CyveZo.Fuse2.DeviceAccessLayer;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.HardwareExtensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    internal partial class FittingAPITransferSettingsHandler : FittingAPIBase, IFittingAPITransferSettingsHandler
    {
        #region "Temp ADy"

        /// <summary>
        /// Does nothing for a non-monaural side or a null product. Vent, dome, tube, streamer, LED
        /// and flex settings are copied from the ear's current session product only when that
        /// product exists, the technology level was changed from the fitting, and
        /// technologyLevelUpgradeSide contains this ear; otherwise the new product keeps its own
        /// defaults.
        /// </summary>
        private async Task CreateTempActiveProduct(EarSide side, global::CyveZo.Fuse3.DomainSupport.Product product, bool isTechnologyLevelChangedFromFitting = false, EarSide technologyLevelUpgradeSide = EarSide.None)
        {
            if (!side.IsMonaural())
                return;

            if (product == null)
                return;

            var activeProduct = new ActiveProduct(FittingFramework?.Session, product, side);

            // Gain limits come from the device for this ear and are set before any program is
            // built from the product.
            activeProduct.MaximumGains = DeviceGains.GetMaximumGains(activeProduct.EarSide);
            activeProduct.MinimumGainLimit = DeviceSession.GetMinimumGainLimit(activeProduct.EarSide);

            var oldActiveProduct = _SessionHandler.GetActiveProduct(activeProduct.EarSide) as ActiveProduct;
            if (oldActiveProduct != null && isTechnologyLevelChangedFromFitting && technologyLevelUpgradeSide.ContainsSide(activeProduct.EarSide))
            {
                activeProduct.VentFeatureValue = oldActiveProduct.VentFeatureValue;
                activeProduct.DomeValue = oldActiveProduct.DomeValue;
                activeProduct.TubeFeatureValue = oldActiveProduct.TubeFeatureValue;

                // A vent feature value from the physical properties handler overrides the store's
                // hook and tube attachments; when it is null the store keeps its own attachments.
                var ventFeatureValue = PhysicalPropertiesHandler.GetCurrentVentFeatureValue(activeProduct.EarSide);
                if (ventFeatureValue != null)
                {
                    activeProduct.ProductStore.HookAttachments = ventFeatureValue.HookAttachment;
                    activeProduct.ProductStore.TubeAttachments = ventFeatureValue.TubeAttachment;
                }
                activeProduct.SetStreamersNameArray(oldActiveProduct.GetStreamersNames());
                activeProduct.LedFeatures = oldActiveProduct.LedFeatures;
                activeProduct.IsFlexDevice = oldActiveProduct.IsFlexDevice;
            }
            await SetupTempActiveProduct(activeProduct);

            // Programs created during setup were already initialized with the rule, so every
            // program in AllPrograms is initialized again here with this rule and gets its gains.
            activeProduct.FittingRule = side == EarSide.Right ? FittingRuleRight : FittingRuleLeft;

            foreach (Program p in activeProduct.AllPrograms)
            {
                p.InitializeMembers(this.Session, activeProduct, activeProduct.FittingRule);
                TransferGainsTargets.InitializeGain(activeProduct, p);
            }

            // These flags are only ever switched on, from device options or store support; nothing
            // here turns them off.
            if (activeProduct.HasDeviceOption(DeviceOptions.PushButton))
                activeProduct.PBEnabled = true;

            if (activeProduct.HasDeviceOption(DeviceOptions.VC))
                activeProduct.VCEnabled = true;

            if (activeProduct.ProductStore?.IsHandsFreeSupported == true)
                activeProduct.HandsFreeEnabled = true;

            if (activeProduct.ProductStore?.IsBleAudioSupported == true)
                activeProduct.BleAudioEnabled = true;

            // Setup also assigns Accessories from the store; this later assignment from the passed
            // product is the one that stays.
            activeProduct.Accessories = new FuseAccessoriesCollection(product.SupportedAccessories);
            InitializeBimodalIfNeeded(activeProduct);

            // The finished product is kept aside per ear and is not yet in the session;
            // SwitchActiveProducts installs it later.
            if (side == EarSide.Right)
                _TempRightActiveProduct = activeProduct;
            else if (side == EarSide.Left)
                _TempLeftActiveProduct = activeProduct;
        }

        /// <summary>
        /// Skipped entirely when the product or its store is null. If the store is not a
        /// DomainSupport Product, the frequency set falls back to Basic.
        /// </summary>
        private async Task SetupTempActiveProduct(ActiveProduct ap)
        {
            if (ap?.ProductStore != null)
            {
                var product = ap.ProductStore as global::CyveZo.Fuse3.DomainSupport.Product;

                // The frequency set is registered for this ear on the session's fitting rule
                // manager before CreateFittingRule runs for the same ear.
                this.Session.FittingRuleManager.SetFrequencySet(ap.EarSide, product?.FrequencySet ?? FrequencySet.Basic);
                CreateFittingRule(ap.EarSide);

                ap.FittingRule = ap.EarSide == EarSide.Right ? FittingRuleRight : FittingRuleLeft;

                // An empty CDI name is filled from the store's latest CDI. The major version then
                // selects the configuration; a Version of 5.2 gives 5, and an unparsable name with
                // a null Version gives 0.
                if (string.IsNullOrEmpty(ap.CurrentCDIName))
                    ap.CurrentCDIName = ap.ProductStore.GetLatestCDI()?.ToString();

                StringVersion cdiVersion = new StringVersion(ap.CurrentCDIName);
                int cdiVersionMajor = cdiVersion.Version?.Major ?? 0;

                // SupportedEnvironments must be loaded before the programs are set up, because
                // both the alternate and the accessory environment lookups search this list.
                ap.SupportedEnvironments = this.Session.ConfigMan.LoadEnvironments(product, cdiVersionMajor);
                ap.Features = this.Session.ConfigMan.LoadInstrumentFeatures(product, cdiVersionMajor);
                ap.Accessories = new FuseAccessoriesCollection(product.SupportedAccessories);

                await SetupProgramsToTempActiveProduct(ap);
            }
        }

        /// <summary>
        /// Works in two passes. The first reads FrequentEnvironments[i] for each i below
        /// MaxProgramCount, so that list needs at least that many entries, and it creates program
        /// i+1. With MaxProgramCount 4, this gives programs 1 to 4. Entries with a null id or the
        /// id "None" leave that slot empty. The second pass adds accessory programs 5 to 7 unless
        /// the store supports mix-in streaming.
        /// </summary>
        private async Task SetupProgramsToTempActiveProduct(ActiveProduct ap)
        {
            if (ap == null)
                return;

            if (ap.AvailablePrograms == null)
            {
                ap.AvailablePrograms = new List<Program>();
            }

            for (int i = 0; i < ap.ProductStore.MaxProgramCount; i++)
            {
                var env = this.Session.FrequentEnvironments[i];
                if (env?.Id != null && env.Id != "None")
                {
                    // The preferred environment is tried first; if it resolves to null, the
                    // configured alternate id is looked up among the supported environments.
                    DomainEnvironment domainEnvironment = ProgramsHandler.GetEnvironmentForPref(ap, env);
                    if (domainEnvironment == null)
                        domainEnvironment = GetAlternateEnvironment(ap, env.Id);
                    if (domainEnvironment != null)
                    {
                        Program program = await CreateAndSetUpProgramOnTemp(ap, i + 1, domainEnvironment);
                        program.EnvironmentId = domainEnvironment.EnvironmentID;

                    }
                }
            }
            //If product supports MixInStreaming, AccessoryProgram has no use, Hence skip the further logic
            if (ap.ProductStore?.IsMixInStreamingSupported == true)
                return;

            if (ap.AccessoryPrograms == null)
            {
                ap.AccessoryPrograms = new List<Program>();
            }

            // Index 5 is kept only when the store supports auto phone, and 6 and 7 are reached
            // only for wireless stores. A wireless store without auto phone gets programs 6 and 7;
            // a non-wireless store with auto phone gets only program 5.
            for (int i = 5; i < 8; i++)
            {
                if (!ap.ProductStore.IsWireless && i > 5)
                {
                    break;
                }
                if (i == 5 && !ap.ProductStore.IsAutoPhoneSupported)
                {
                    continue;
                }
                else
                {
                    var env = this.GetAccessoryProgramEnvironment(ap, i);
                    if (env != null)
                    {
                        Program program = await CreateAndSetUpProgramOnTemp(ap, i, env);
                        // Outside a legacy transfer, program 5 is given environment id 0 instead
                        // of the id of its stethoscope environment.
                        if (!_IsLegacyTransfer && i == 5)
                        {
                            program.EnvironmentId = 0;
                        }
                        else
                        {
                            program.EnvironmentId = env.EnvironmentID;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when ConfigMan gives no alternate id; otherwise returns the first supported
        /// environment whose XML_NAME_ID equals that id.
        /// </summary>
        private DomainEnvironment GetAlternateEnvironment(ActiveProduct ap, string envId)
        {
            DomainEnvironment result = null;
            string alternateIDString = string.Empty;
            alternateIDString = ConfigMan.Instance.GetAlternateEnvironmentID(envId);

            if (!string.IsNullOrEmpty(alternateIDString))
            {
                result = ap.SupportedEnvironments.FirstOrDefault(ev => ev.XML_NAME_ID == alternateIDString);
            }
            return result;
        }

        /// <summary>
        /// Maps accessory slots 5, 6 and 7 to stethoscope, remote microphone and manual telecoil
        /// environments. Any other index, or a missing environment type, yields null.
        /// </summary>
        private DomainEnvironment GetAccessoryProgramEnvironment(ActiveProduct ap, int accessoryProgramIndex)
        {
            DomainEnvironment env = null;

            switch (accessoryProgramIndex)
            {
                case 5:
                    env = ap.SupportedEnvironments.FirstOrDefault(ev => ev.Type == EnvironmentType.Stethoscope);
                    break;
                case 6:
                    env = ap.SupportedEnvironments.FirstOrDefault(ev => ev.Type == EnvironmentType.RemoteMicrophone);
                    break;
                case 7:
                    env = ap.SupportedEnvironments.FirstOrDefault(ev => ev.Type == EnvironmentType.TelecoilManualOnTransmitter);
                    break;
            }

            return env;
        }

        /// <summary>
        /// Runs on the thread pool. If AllPrograms already holds a program with this index, that
        /// program is returned without reinitializing its environment. Otherwise a new one is
        /// created, initialized, added to a list and given the environment. Returns null when the
        /// product or environment is null.
        /// </summary>
        private async Task<Program> CreateAndSetUpProgramOnTemp(ActiveProduct ap, int programIndex, DomainEnvironment env)
        {
            Program program = null;

            program = await Task.Run(() =>
            {
                if (ap != null && env != null)
                {
                    program = GetProgramByProgramIndex(ap.AllPrograms, programIndex);

                    if (program == null)
                    {
                        program = new Program(this.Session, ap.EarSide, programIndex);

                        if (program != null)
                        {
                            program.InitializeMembers(this.Session, ap, ap.FittingRule);
                            TransferGainsTargets.InitializeGain(ap, program);

                            // The index decides the list. With MaxProgramCount 4, index 3 goes to
                            // AvailablePrograms and index 6 to AccessoryPrograms; an existing
                            // entry with the same ProgramIndex blocks a duplicate.
                            if (programIndex <= ap.ProductStore.MaxProgramCount)
                            {
                                if (!ap.AvailablePrograms.Any(p => p.ProgramIndex == programIndex))
                                {
                                    ap.AvailablePrograms.Add(program);
                                }
                            }
                            else if (!ap.AccessoryPrograms.Any(p => p.ProgramIndex == programIndex))
                            {
                                ap.AccessoryPrograms.Add(program);
                            }
                        }

                        program.InitializeProgramEnvironment(env, true);

                        // Two feature ids are checked for EVFT gain depths, and each one that is
                        // present is initialized from the environment.
                        var evftPNRDepthesFeature = program.Features.FirstOrDefault(f => f.FeatureID == "EVFT.Volume.GainDepths");

                        if (evftPNRDepthesFeature != null)
                        {
                            ProgramsHandler.InitializeEVFTPNR(evftPNRDepthesFeature, env);
                        }

                        var evftPNRDepthesFeatureNew = program.Features.FirstOrDefault(f => f.FeatureID == "EVFT.PNR.GainDepths");

                        if (evftPNRDepthesFeatureNew != null)
                        {
                            ProgramsHandler.InitializeEVFTPNR(evftPNRDepthesFeatureNew, env);
                        }
                    }
                }
                return program;
            });

            return program;
        }
        #endregion


        #region Synchronize Ratatosk Instrument to Domain

        /// <summary>
        /// Returns early, with a log entry, when no temporary product side was recorded. The DNR
        /// product is chosen by _TempActiveProductSide, while everything else uses the side
        /// argument. The order matters: status copy, then the switch, then gains, then simulation
        /// setup, then instrument sync.
        /// </summary>
        private async Task SynchronizeDomainToRatatoskInstrument(EarSide side)
        {
            if (side == EarSide.None || side == EarSide.None)
                return;

            if (_TempActiveProductSide == EarSide.None)
            {
                CyveZoLogger.Instance.Log("TempActiveProduct is not set in session");
                return;
            }

            // The connection status must be copied before SwitchActiveProducts, which overwrites
            // the session product field this status is read from.
            SetConnectionStatusOnTempProduct(side);

            var tempActiveProduct = _TempActiveProductSide == EarSide.Right ? _TempRightActiveProduct : _TempLeftActiveProduct;

            // The DNR-to-non-DNR transfer is applied only to flex devices, judged against the
            // temporary product's store.
            if (_DNRTransferState == DNRTransfer.DNRtoNonDNRTransfer)
            {
                if (_SessionHandler?.IsFlexDevice(side, tempActiveProduct.ProductStore) == true)
                {
                    await SpeechInNoiseHandler?.SetDNRtoNonDNRTransfer(side);
                }
            }
            SwitchActiveProducts(side);
            // For CROS transmitter transfers, gains are recalculated on the session's active
            // product, which is already the new product after the switch.
            if (IsSrcOrDestCrosTxDevice(side))
            {
                await SetInitialGains(side);
            }
            // After the switch, the temporary session field holds the newly installed product for
            // this ear.
            var activeProduct = side == EarSide.Right ? _TempRightSessionActiveProduct as ActiveProduct : _TempLeftSessionActiveProduct as ActiveProduct;
            if (activeProduct != null)
            {
                await SimulationHandler.InitializeActiveProductinSession(activeProduct, true);

                SetReceiverData(FittingFramework.Connection.GetDeviceInformation(side), activeProduct);

                await SynchronizeDomainToInstrument(activeProduct);
            }

            // Vent, dome and tube values, including any copied in CreateTempActiveProduct, are
            // pushed only when the product has no vent offsets.
            if (activeProduct != null && activeProduct.VentOffsets == null)
            {
                await FittingFramework.PhysicalPropertiesHandler.SetVentFeatureValue(side, activeProduct.VentFeatureValue, true);
                FittingFramework.PhysicalPropertiesHandler.SetCurrentDomeSize(side, activeProduct.DomeValue);
                FittingFramework.PhysicalPropertiesHandler.SetCurrentTubeSize(side, activeProduct.TubeFeatureValue);
            }
            ProgramsHandler.RefreshDisplayTargets(side);
        }

        /// <summary>
        /// Recalculates gains and MPO for every program of the ear's session product with that
        /// product's fitting rule. It does nothing for a non-monaural side or a missing program
        /// list.
        /// </summary>
        private async Task SetInitialGains(EarSide side)
        {
            if (!side.IsMonaural())
                return;

            var activeProduct = _SessionHandler.GetActiveProduct(side);

            if (activeProduct?.AllPrograms == null)
                return;

            foreach (Program program in activeProduct.AllPrograms)
            {
                await ProgramsHandler.PerformRecalculateGainsAndMPOOnProgram(program, activeProduct.FittingRule);
            }
        }

        /// <summary>
        /// Features are written to the instrument before any program. A program with null or empty
        /// gains forces a gain recalculation during its sync. Gains and MPO are then transferred
        /// per program, and the auto phone program is checked last.
        /// </summary>
        private async Task SynchronizeDomainToInstrument(ActiveProduct ap)
        {
            if (ap == null || ProgramsHandler == null)
                return;

            bool isSynchronized = await ProgramsHandler.SetFeaturesToInstrumentAsync(ap, false);

            foreach (Program program in ap.AllPrograms)
            {
                bool forceReCalculateGains = program.Gains == null || !program.Gains.Any();

                bool isDeviceGainsSynchronized = await ProgramsHandler.SynchronizeProgramFromDomainToDeviceAsync(ap, program, forceReCalculateGains);

                await TransferGainsAndMPO(program, ap.IsSatisfyEnabled);
            }

            ProcessAutophoneProgram(ap);
        }

        /// <summary>
        /// Receiver data is replaced only for simulated devices; real devices keep what they
        /// report.
        /// </summary>
        private void SetReceiverData(IDeviceInformation deviceInformation, IActiveProduct activeProduct)
        {
            if (deviceInformation.IsSimulated)
            {
                deviceInformation.ReceiverData = CreateReceiverDataForSimulation(deviceInformation, activeProduct);
            }
        }

        /// <summary>
        /// Builds receiver data from the connected side and the current configuration, using the
        /// product's algorithm package for the receiver type. Returns null when no device
        /// information is given.
        /// </summary>
        private DetectableReceiverData CreateReceiverDataForSimulation(IDeviceInformation deviceInformation, IActiveProduct activeProduct)
        {
            DetectableReceiverData detectableReceiverData = null;

            if (deviceInformation != null)
            {
                ReceiverData receiverData = new ReceiverData(2)
                {
                    Side = deviceInformation.ConnectedSide.ToTransducerSide(),
                    PowerLevel = deviceInformation.CurrentConfiguration.ToPowerLevel(),
                    ReceiverType = deviceInformation.CurrentConfiguration.ToReceiverType(activeProduct.ProductStore.AlgoPackage)
                };

                detectableReceiverData = new DetectableReceiverData(receiverData, null, null);
            }
            return detectableReceiverData;
        }

        /// <summary>
        /// Non-legacy transfers with Satisfy enabled get an extra gain transfer first. The final
        /// transfer's last flag is true only for the PalpatineToDookuType transfer type.
        /// </summary>
        private async Task TransferGainsAndMPO(Program program, bool isSatisfyEnabled)
        {
            if (program == null)
                return;

            PowerBands curveConfiguration = FittingFramework.SessionProperties.GetCurveConfiguration();
            if (!_IsLegacyTransfer && isSatisfyEnabled)
            {
                await TransferGainsTargets.TransferGain(GainHandler, program, curveConfiguration, true);
            }
            await TransferGainsTargets.TransferGainsAndMPO(GainHandler, program, curveConfiguration, _TransferSettingsType == TransferSettingsType.PalpatineToDookuType);
        }

        /// <summary>
        /// Stores with mix-in streaming are skipped. Program 5 is created on the device only when
        /// it is missing and the store supports auto phone or is wireless with an algorithm package
        /// of at least Saphir.
        /// </summary>
        private void ProcessAutophoneProgram(ActiveProduct ap)
        {
            if (ap.ProductStore != null && ap.ProductStore.IsMixInStreamingSupported)
                return;

            var autophoneProgram = ap.AllPrograms.Find(p => p.ProgramIndex == 5);

            if (autophoneProgram == null)
            {
                if (ap.ProductStore.IsAutoPhoneSupported || (ap.ProductStore.IsWireless && ap.ProductStore.AlgoPackage >= AlgoPackage.Saphir))
                {
                    if (!ap.AllPrograms.Any(p => p.ProgramIndex == 5))
                    {
                        //AutoPhone Program is not available in the domain
                        DevicePrograms.CreateProgram(ap.EarSide, 5);
                    }
                }
            }
        }

        /// <summary>
        /// If the product has frequency lowering and InitFreeOffOnFrequencyLowering reports
        /// success, nothing else happens. Otherwise, the first program with a non-null
        /// AfxdfsInitFree value sets the shared init-free value for the ear, and the search stops.
        /// The cast requires that value to be a boxed bool.
        /// </summary>
        private async Task ResetDFSFeature(ActiveProduct ap)
        {
            if (ap != null)
            {
                if (ProgramsHandler.HasFreqLoweringFeature(ap))
                {
                    bool isFLSet = await ProgramsHandler.InitFreeOffOnFrequencyLowering(ap);
                    if (isFLSet)
                        return;
                }
                foreach (var prog in ap.AllPrograms)
                {
                    if (prog.Features != null)
                    {
                        if (prog.Features.Any(f => f.FeatureID == "AfxdfsInitFree"))
                        {
                            var dfsFeature = prog.Features.FirstOrDefault(f => f.FeatureID == "AfxdfsInitFree");
                            if (dfsFeature != null && dfsFeature.FeatureValue != null)
                            {
                                await FeaturesHandler.SetInitFreeSharedValue(ap.EarSide, (bool)dfsFeature.FeatureValue);
                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only Left or Right is handled. The ear's session products are cleared first, and then
        /// the temporary product becomes both the session product and the tracked temporary session
        /// product.
        /// </summary>
        private void SwitchActiveProducts(EarSide side)
        {
            if (!(side == EarSide.Right || side == EarSide.Left))
                return;

            this.Session.ClearActiveProducts(side, false);

            if (side == EarSide.Right)
            {
                _TempRightSessionActiveProduct = _TempRightActiveProduct;
                this.Session.RightActiveProduct = _TempRightActiveProduct;
            }
            else
            {
                _TempLeftSessionActiveProduct = _TempLeftActiveProduct;
                this.Session.LeftActiveProduct = _TempLeftActiveProduct;
            }
        }

        /// <summary>
        /// Copies the state of the product currently in the session onto the waiting temporary
        /// product. Nothing happens if either one is missing.
        /// </summary>
        private void SetConnectionStatusOnTempProduct(EarSide side)
        {
            if (!side.IsMonaural())
                return;

            var sessionProduct = side == EarSide.Right ? _TempRightSessionActiveProduct : _TempLeftSessionActiveProduct;
            var activeProduct = side == EarSide.Right ? _TempRightActiveProduct : _TempLeftActiveProduct;

            if (sessionProduct == null || activeProduct == null)
            {
                return;
            }
            activeProduct.SetConnectionStatus(sessionProduct.State);
        }

        /// <summary>
        /// True only for a monaural side with a non-empty product id when the ear already has a
        /// session product that differs from the detected device.
        /// </summary>
        private bool ShouldCreateTempProduct(EarSide side, string productId, IDeviceInformation deviceInformation)
        {
            bool ret = false;

            if (side.IsMonaural() && !string.IsNullOrEmpty(productId) && !IsFittedSameAsDetected(productId, side, deviceInformation))
            {
                if (side == EarSide.Right && _TempRightSessionActiveProduct != null
                    || side == EarSide.Left && _TempLeftSessionActiveProduct != null)
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// A match needs the same product id, a customer code equal to the device's private label,
        /// and the same device configuration. A missing fitted product counts as no match.
        /// </summary>
        private bool IsFittedSameAsDetected(string productId, EarSide side, IDeviceInformation deviceInformation)
        {
            bool ret = false;

            IActiveProduct fittedProduct = side == EarSide.Right ? _TempRightSessionActiveProduct : _TempLeftSessionActiveProduct;

            if (fittedProduct != null && !string.IsNullOrEmpty(productId))
            {
                if (fittedProduct.ProductStore?.ProductID == productId &&
                    fittedProduct.ProductStore.CustomerCode == deviceInformation.PrivateLabel &&
                   fittedProduct.ProductStore.CurrentDeviceConfig == deviceInformation.CurrentConfiguration)
                {
                    ret = true;
                }
            }
            return ret;
        }
        #endregion

        #region LegacyTransfer
        /// <summary>
        /// Legacy fitting data is loaded once and cached; if loading yields null, null is returned
        /// and the next call tries again. The product built from it is recorded as the temporary
        /// session product for its ear.
        /// </summary>
        private IActiveProduct GetLegacyActiveProductFromAPE(EarSide side, AlgoPackage algoPackage)
        {
            if (!side.IsMonaural())
                return null;

            if (_LegacyFittingData == null)
            {
                _LegacyFittingData = GetLegacyFittingData();
            }

            if (_LegacyFittingData == null)
            {
                return null;
            }

            IActiveProduct activeProduct = TransferLegacy.GetLegacyActiveProduct(_LegacyFittingData, this.Session, side, algoPackage);

            SetTempSessionToActiveProduct(activeProduct as ActiveProduct);

            return activeProduct;
        }

        /// <summary>
        /// A null product, or one whose ear is neither Right nor Left, leaves both fields
        /// unchanged.
        /// </summary>
        private void SetTempSessionToActiveProduct(ActiveProduct activeproduct)
        {
            if (activeproduct?.EarSide == EarSide.Right)
            {
                _TempRightSessionActiveProduct = activeproduct;
            }
            else if (activeproduct?.EarSide == EarSide.Left)
            {
                _TempLeftSessionActiveProduct = activeproduct;
            }
        }


        #endregion

        #region UpdateAccessory
        /// <summary>
        /// Accessories are refreshed from connected devices first; the session accessory list is
        /// rebuilt from the product stores only outside a legacy transfer.
        /// </summary>
        private async Task UpdateAccessoriesAfterTransfer()
        {
            await RefreshAccessoriesIfNeeded().ConfigureAwait(true);
            if (!_IsLegacyTransfer)
            {
                UpdateAccessories();
            }
        }
        /// <summary>
        /// The refresh runs only when at least one ear's session product reports as connected.
        /// </summary>
        private async Task RefreshAccessoriesIfNeeded()
        {
            if ((this.Session.RightActiveProduct?.IsConnected ?? false) || (this.Session.LeftActiveProduct?.IsConnected ?? false))
            {
                await AccessoriesHandler.RefreshAccessories().ConfigureAwait(true);
            }
        }
        /// <summary>
        /// The right product's accessories are preferred; the left product's are used only when the
        /// right product or its accessories are null.
        /// </summary>
        private void SetSessionAccessories()
        {
            if (this.Session.RightActiveProduct != null && (this.Session.RightActiveProduct as ActiveProduct).Accessories != null)
            {
                this.Session.Accessories = (this.Session.RightActiveProduct as ActiveProduct).Accessories;
            }
            else if (this.Session.LeftActiveProduct != null && (this.Session.LeftActiveProduct as ActiveProduct).Accessories != null)
            {
                this.Session.Accessories = (this.Session.LeftActiveProduct as ActiveProduct).Accessories;
            }
        }

        /// <summary>
        /// The left store's accessories are used whenever a left product exists, whether or not
        /// both stores share the same accessories. The right store's accessories are used only when
        /// there is no left product.
        /// </summary>
        private void UpdateAccessories()
        {
            if (this.Session.LeftActiveProduct != null && this.Session.RightActiveProduct != null && this.Session.ConfigMan.HasSameAccessories(this.Session.LeftActiveProduct.ProductStore, this.Session.RightActiveProduct.ProductStore))
            {
                this.Session.Accessories = new FuseAccessoriesCollection(this.Session.LeftActiveProduct.ProductStore.SupportedAccessories);
            }
            else if (this.Session.LeftActiveProduct != null)
            {
                this.Session.Accessories = new FuseAccessoriesCollection(this.Session.LeftActiveProduct.ProductStore.SupportedAccessories);
            }
            else
            {
                this.Session.Accessories = new FuseAccessoriesCollection(this.Session.RightActiveProduct.ProductStore.SupportedAccessories);
            }
        }
        #endregion
    }
}
