using System.Linq;
using System.Threading.Tasks;
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.FittingFrameWorkAPI
{
    /// <summary>
    /// FittingAPISimulationHandler: builds the session's active products from simulated products or
    /// from products already active, and keeps the domain and the instruments in step.
    /// </summary>
    internal class FittingAPISimulationHandler : FittingAPIBase, IFittingAPISimulationHandler
    {
        #region Private Fields
        private readonly IPreferenceService _PreferenceService;
        #endregion

        #region Private Properties
        private FittingAPIProgramsHandler ProgramsHandler => FittingFramework?.Programs as FittingAPIProgramsHandler;
        private FittingAPIEarToEarHandler EarToEarHandler => FittingFramework?.EarToEar as FittingAPIEarToEarHandler;
        private FittingAPIConnectionHandler ConnectionHandler => FittingFramework?.Connection as FittingAPIConnectionHandler;
        private FittingAPISatisfyHandler SatisfyHandler => FittingFramework?.Satisfy as FittingAPISatisfyHandler;
        private IDeviceSession DeviceSession => DeviceManager?.Get<IDeviceSession>();
        private IDeviceDetect DeviceDetect => DeviceManager?.Get<IDeviceDetect>();
        private IDeviceGains DeviceGains => DeviceManager?.Get<IDeviceGains>();
        private IDevicePrograms DevicePrograms => DeviceManager?.Get<IDevicePrograms>();
        #endregion

        #region Public Properties
        public Task<CommunicationStatusMessage> ActiveProductsInitialized { get; set; }
        #endregion

        #region C'tor
        internal FittingAPISimulationHandler(FittingFrameWorkAPI fittingFrameworkAPI, IPreferenceService preferenceService)
            : base(fittingFrameworkAPI)
        {
            _PreferenceService = preferenceService;
        }
        #endregion

        #region Public Methods

        public async Task<CommunicationStatusMessage> Simulate(IProduct rightProduct, IProduct leftProduct)
        {
            var apRight = await CreateSimulatedActiveProduct(EarSide.Right, rightProduct);
            var apLeft = await CreateSimulatedActiveProduct(EarSide.Left, leftProduct);
            return await InitializeSessionFromActiveProducts(apRight, apLeft);
        }

        public async Task<CommunicationStatusMessage> InitializeSessionFromActiveProducts(IActiveProduct rightProduct, IActiveProduct leftProduct, EarSide satisfyUseSessionSide = EarSide.None)
        {
            if (rightProduct != null)
                Session.RightActiveProduct = rightProduct;
            if (leftProduct != null)
                Session.LeftActiveProduct = leftProduct;

            foreach (var ap in new[] { rightProduct, leftProduct }.OfType<ActiveProduct>())
            {
                await InitializeActiveProductinSession(ap, true);
                if (SatisfyHandler?.IsSatisfyEnabled(ap.EarSide) == true)
                {
                    await SatisfyHandler.RefreshGainsAsync(ap.EarSide, false, satisfyUseSessionSide);
                }
            }

            if (rightProduct != null && leftProduct != null)
            {
                await ReconcileBinauralData(EarSide.Both);
            }

            return CommunicationStatusMessage.Success;
        }

        /// <summary>
        /// The side goes on with a simulated instrument: the device information rebuilt from its
        /// active product.
        /// </summary>
        public void SimulateDeviceInformation(EarSide side)
        {
            foreach (EarSide monauralSide in new[] { EarSide.Right, EarSide.Left }.Where(s => side.ContainsSide(s)))
            {
                var deviceInformation = ConnectionHandler?.GetDeviceInfoFromActiveProduct(Session?.GetActiveProduct(monauralSide));
                if (deviceInformation != null)
                {
                    DeviceDetect?.SetDeviceInformation(monauralSide, deviceInformation);
                }
            }
        }

        public async Task ReconcileBinauralData(EarSide side, bool refreshDirectionality = true)
        {
            if (Session == null || !Session.IsBinaural || ProgramsHandler == null)
                return;

            // The given side is the source (the right one unless Left is given); the other side
            // takes its programs.
            var source = Session.GetActiveProduct(side == EarSide.Left ? EarSide.Left : EarSide.Right) as ActiveProduct;
            var target = Session.GetActiveProduct(side == EarSide.Left ? EarSide.Right : EarSide.Left) as ActiveProduct;
            await ProgramsHandler.SynchronizeAvailablePrograms(source, target);

            if (refreshDirectionality && EarToEarHandler != null)
            {
                foreach (var ap in new[] { source, target }.Where(p => p?.AllPrograms != null))
                {
                    foreach (var program in ap.AllPrograms.ToList())
                    {
                        await EarToEarHandler.UpdateDirectionalityFeaturesVisibility(ap, program.ProgramIndex);
                    }
                }
            }
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// With keepGains the programs keep the gains they hold and only a program without gains
        /// gets the initial gains of the fitting rule.
        /// </summary>
        internal async Task InitializeActiveProductinSession(ActiveProduct ap, bool keepGains)
        {
            if (ap == null)
                return;

            CreateFittingRule(ap.EarSide);
            ap.FittingRule = ap.EarSide == EarSide.Right ? FittingRuleRight : FittingRuleLeft;
            PopulateCouplerCorrectionforThirdPartyFittingRule(ap);

            foreach (Program program in ap.AllPrograms.ToList())
            {
                program.InitializeMembers(Session, ap, ap.FittingRule);
                if (!keepGains || program.Gains == null || !program.Gains.Any())
                {
                    TransferGainsTargets.InitializeGain(ap, program);
                }
            }

            await Task.CompletedTask;
        }

        internal async Task SynchronizeDomainToInstrument(ActiveProduct ap, bool forceRecalculateGains = false)
        {
            if (ap == null || ProgramsHandler == null)
                return;

            await ProgramsHandler.SetFeaturesToInstrumentAsync(ap, false);
            foreach (Program program in ap.AllPrograms.ToList())
            {
                await ProgramsHandler.SynchronizeProgramFromDomainToDeviceAsync(ap, program, forceRecalculateGains || program.Gains == null || !program.Gains.Any());
            }
        }

        /// <summary>
        /// Reading an instrument, the session's programs take the gains the instrument holds.
        /// </summary>
        internal async Task SynchronizeInstrumentToDomainAsync(EarSide side, global::CyveZo.Fuse3.DomainSupport.Product product, bool isReading)
        {
            var ap = Session?.GetActiveProduct(side) as ActiveProduct;
            if (ap == null || product == null)
                return;

            if (isReading && DevicePrograms != null && DeviceGains != null)
            {
                foreach (Program program in ap.AllPrograms.ToList())
                {
                    var deviceProgram = DevicePrograms.GetProgram(side, program.ProgramIndex);
                    if (deviceProgram != null)
                    {
                        program.Gains = DeviceGains.GetInstrumentGains(deviceProgram);
                    }
                }
            }

            await InitializeActiveProductinSession(ap, true);
            if (Session.IsBinaural)
            {
                await ReconcileBinauralData(side);
            }
        }

        /// <summary>
        /// The first-fit gain offsets the instrument holds become the program's, and the program
        /// takes the instrument's gains they were applied to.
        /// </summary>
        internal Task ApplyFirstFitGainOffsetsFromInstrumentAsync(IProgramWrapper deviceProgram, Program program, bool isSatisfyEnabled)
        {
            if (deviceProgram == null || program == null || DeviceGains == null)
                return Task.CompletedTask;

            var offsets = program.TRVProperties[TRV_CurveType.ProgramFirstFitGainOffsets] as CurveCollection;
            if (offsets != null && offsets.Count > 0)
            {
                program.FirstFitGainOffsets = offsets;
                var instrumentGains = DeviceGains.GetInstrumentGains(deviceProgram);
                if (isSatisfyEnabled)
                    program.SatisfyCurrentGains = instrumentGains;
                else
                    program.Gains = instrumentGains;
            }

            return Task.CompletedTask;
        }

        internal void PopulateCouplerCorrectionforThirdPartyFittingRule(ActiveProduct ap)
        {
            if (ap?.FittingRule != null && ap.FittingRule.ShouldApply3rdPartyCORFIGOffset())
            {
                ProgramsHandler?.PopulateCouplerCorfigs(ap.EarSide, false);
            }
        }

        /// <summary>
        /// An instrument with switchable power level is calibrated with the setup of the other power
        /// level of the same coupling.
        /// </summary>
        internal string SwitchCalibrationPowerLevel(DeviceConfiguration deviceConfiguration)
        {
            DeviceConfiguration switched = deviceConfiguration switch
            {
                DeviceConfiguration.NormalPowerClosed => DeviceConfiguration.HighPowerClosed,
                DeviceConfiguration.HighPowerClosed => DeviceConfiguration.NormalPowerClosed,
                DeviceConfiguration.NormalPowerOpen => DeviceConfiguration.HighPowerOpen,
                DeviceConfiguration.HighPowerOpen => DeviceConfiguration.NormalPowerOpen,
                _ => deviceConfiguration
            };
            return DeviceSession.DeviceConfigurationMap[switched];
        }

        #endregion

        #region Private Methods

        private async Task<ActiveProduct> CreateSimulatedActiveProduct(EarSide side, IProduct product)
        {
            if (product == null)
                return null;

            // The frequency set comes before the fitting rule, which is built for it; environments
            // and features are those of the product's latest CDI, ready for the initial fit.
            var domainProduct = product as global::CyveZo.Fuse3.DomainSupport.Product;
            Session.FittingRuleManager.SetFrequencySet(side, domainProduct?.FrequencySet ?? FrequencySet.Basic);

            var activeProduct = new ActiveProduct(Session, product, side);
            if (string.IsNullOrEmpty(activeProduct.CurrentCDIName))
                activeProduct.CurrentCDIName = product.GetLatestCDI()?.ToString();

            int cdiVersionMajor = new StringVersion(activeProduct.CurrentCDIName).Version?.Major ?? 0;
            activeProduct.SupportedEnvironments = Session.ConfigMan.LoadEnvironments(domainProduct, cdiVersionMajor);
            activeProduct.Features = Session.ConfigMan.LoadInstrumentFeatures(domainProduct, cdiVersionMajor);
            activeProduct.Accessories = new FuseAccessoriesCollection(product.SupportedAccessories);

            await (DeviceSession?.CreateHearingInstrument(side, product.ProductID) ?? Task.CompletedTask);
            return activeProduct;
        }

        #endregion
    }
}
