using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.ContextClient;

using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.BleIdentifier;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    /// <summary>
    /// View model for Reconfigure Selection screen
    /// </summary>
    public class ReconfigureSelectionViewModel : ReConfigurationSelectionBaseViewModel, IReconfigureSelectionViewModel
    {
        /// <summary>
        /// Runtime Strings for resource usage
        /// </summary>
        private static class RuntimeStrings
        {
            /// <summary>
            /// Main title for Reconfiguration selection page
            /// </summary>
            public const string Header = "7817";

            /// <summary>
            /// Configuration mismatch title for options
            /// </summary>
            public const string ConfigurationMismatch = "7583";
        }
        /// <summary>
        /// Used only to tell whether a fitting session is running, which decides whether Back is
        /// allowed.
        /// </summary>
        private readonly ISystemStateService _SystemStateService;

        private EarSide _InitialFitSide;
        private EarSide _TechnologyLevelUpgradeSide;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReconfigureSelectionViewModel" /> class
        /// </summary>
        public ReconfigureSelectionViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService,
                                             IStateMachineScreenLayout screenLayout, IAudiogramChartAndInstrumentContentProvider sideContentProvider, IFittingAPISessionPropertiesHandler sessionHandler,
                                             IFittingAPIHostHandler hostHandler, IStatemachinePresentationFactory presentationFactory, IFittingAPIReconfigurationHandler reconfigurationHandler, ISystemStateService systemStateService)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, sessionHandler, hostHandler, presentationFactory, reconfigurationHandler)
        {
            _SystemStateService = systemStateService;
        }

        /// <inheritdoc />
        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            // Runs after base initialisation so that products and session products are loaded
            // before the mismatch is checked.
            this.SetConfigurationMismatchStatus();
        }

        protected override void SetConcernedSide()
        {
            // Indexes without a null check, so the workflow must always supply
            // ReconfigureSelectionSide.
            this.ConcernedSide = this.Context.Parameters["ReconfigureSelectionSide"].GetValueAs<EarSide>();
        }

        protected override async Task InitializeParametersAsync()
        {
            await base.InitializeParametersAsync();
            _InitialFitSide = this.Context.Parameters["InitialFitSide"].GetValueAs<EarSide>();

            // A missing parameter becomes Unknown, which leaves Back allowed.
            this._TechnologyLevelUpgradeSide = this.Context.Parameters["TechnologyLevelUpgradeSide"]?.GetValueAs<EarSide>() ?? EarSide.None;
        }

        protected override ObjectName GetHeaderTitle()
        {
            return this.GetString(RuntimeStrings.Header);
        }

        /// <summary>
        /// Null means no thumbnail is shown; a warning appears only on a mismatching side.
        /// </summary>
        protected override ProgressStates? GetOptionsThumbnail(EarSide side)
        {
            ProgressStates? objectThumbnail = null;

            // For Configurations mismatch, thumbnail is warning
            if (this.IsConfigurationMismatch(side))
            {
                objectThumbnail = ProgressStates.Warning;
            }

            return objectThumbnail;
        }

        /// <summary>
        /// Null means no option title is set; one appears only on a mismatch.
        /// </summary>
        protected override ObjectName GetOptionsTitle(EarSide side)
        {
            ObjectName title = null;

            // For Configurations mismatch, a text should be shown
            if (this.IsConfigurationMismatch(side))
            {
                title = this.GetString(RuntimeStrings.ConfigurationMismatch);
            }

            return title;
        }

        protected override async Task OnContinue()
        {
            CyveZoLogger.Instance.Log("Workflow:: Continue from Configuration selection screen", Category.Workflow);
            await base.OnContinue();
            var parameters = new ParameterCollection();

            // Only sides with a selected calibration are written to the parameters, so the
            // collection may be empty.
            if (this.RightSelectedCalibration != null)
            {
                // Match the device configuration of the current connected product to that of the session product
                if (this.IsConfigurationMismatch(EarSide.Right))
                {
                    // The mismatch is checked before the assignment, because after it the configs
                    // are equal and the check would return false.
                    this.GetProduct(EarSide.Right).CurrentDeviceConfig = this.SessionProducts[EarSide.Right].CurrentDeviceConfig;
                }

                parameters.Add("RightDeviceCalibration", this.RightSelectedCalibration);
            }

            if (this.LeftSelectedCalibration != null)
            {
                // Match the device configuration of the current connected product to that of the session product
                if (this.IsConfigurationMismatch(EarSide.Left))
                {
                    this.GetProduct(EarSide.Left).CurrentDeviceConfig = this.SessionProducts[EarSide.Left].CurrentDeviceConfig;
                }

                parameters.Add("LeftDeviceCalibration", this.LeftSelectedCalibration);
            }

            await this.Context.RaiseActionPerformed(parameters);
        }

        protected override bool CanExit()
        {
            // Back also needs base permission; here it is blocked during a fitting session with a
            // technology level upgrade side set, matching the physical properties screen.
            return base.CanExit() && !IsPPChangedInConnectionFromFittingPage();
        }

        protected override Task OnExit()
        {
            CyveZoLogger.Instance.Log("Workflow:: Back from Configuration selection screen", Category.Workflow);
            return this.Context.RaiseActionPerformed(new ParameterCollection { { "Back", true } });
        }

        /// <summary>
        /// To determine whether the given product is configuration mismatch
        /// </summary>
        /// <param name="side">The aid side</param>
        /// <returns><c>true</c> if configuration missmatch</returns>
        private bool IsConfigurationMismatch(EarSide side)
        {
            bool isMismatch = false;

            var newProductStore = this.GetProduct(side);
            // A side missing from the session products gives null, which is compared instead of
            // throwing.
            var oldProductStore = this.SessionProducts.ContainsKey(side) ? this.SessionProducts[side] : null;
            // Same aid type and detectable receiver support, but a different device configuration
            isMismatch = newProductStore?.AidType == oldProductStore?.AidType
                         && newProductStore.IsDetectableReceiverSupported == oldProductStore.IsDetectableReceiverSupported
                         && newProductStore.CurrentDeviceConfig != oldProductStore.CurrentDeviceConfig;

            return isMismatch;
        }

        /// <summary>
        /// Sets the configuration mismatch
        /// </summary>
        private void SetConfigurationMismatchStatus()
        {
            // Only concerned sides are marked as non-matching; a status is never cleared here.
            if (this.ConcernedSide.ContainsSide(EarSide.Left) && this.IsConfigurationMismatch(EarSide.Left))
            {
                this.SessionHandler.SetInstrumentConnectionStatus(EarSide.Left, InstrumentConnectionStatus.ConfigMismatch);
            }

            if (this.ConcernedSide.ContainsSide(EarSide.Right) && this.IsConfigurationMismatch(EarSide.Right))
            {
                this.SessionHandler.SetInstrumentConnectionStatus(EarSide.Right, InstrumentConnectionStatus.ConfigMismatch);
            }
        }

        /// <summary>
        /// Checks this connection flow triggered from PhysicalProperties page from the Fitting workflow.
        /// </summary>
        /// <returns>True if it is triggered from PP page in the fitting flow; Otherwise, false.</returns>
        private bool IsPPChangedInConnectionFromFittingPage()
        {
            return this._SystemStateService.IsInFittingSession && this._TechnologyLevelUpgradeSide != EarSide.None;
        }
    }
}
