namespace CyveZo.Fuse2.HIFirmwareUpdate
{
    using System;
    using System.Threading.Tasks;
    using Prism.Events;
    using Prism.Regions;
    using CyveZo.Fuse2.ContextClient;
    using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
    using CyveZo.Fuse2.HIFirmwareUpdate.States;
    using CyveZo.Fuse2.StateMachineCore;
    using CyveZo.Fuse2.UICommon;
    using CyveZo.Fuse2.UndoRedoService.Interfaces;
    using Fuse3.FittingFrameworkAPI.Interfaces;
    using Fuse3.Logging.Interfaces;
    using CyveZo.XPlatform.Common;
    using CyveZo.XPlatform.Logging.Analytics.Interfaces;

    /// <summary>
    /// Ties everything together for a hearing instrument firmware update session.
    /// </summary>
    /// <seealso cref="FuseContext" />
    /// <seealso cref="IHIFirmwareUpdateContext" />
    public class HIFirmwareUpdateContext : FuseContext, IHIFirmwareUpdateContext
    {
        /// <summary>
        /// The system state
        /// </summary>
        private readonly ISystemStateService _SystemStateService;

        /// <summary>
        /// The region manager
        /// </summary>
        private readonly IRegionManager _RegionManager;

        /// <summary>
        /// The undo/redo service.
        /// </summary>
        private readonly IUndoRedoService _UndoRedoService;

        /// <summary>
        /// The session properties handler
        /// </summary>
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;

        /// <summary>
        /// The connection handler
        /// </summary>
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;

        /// <summary>
        /// The event aggregator
        /// </summary>
        private readonly IEventAggregator _EventAggregator;

        /// <summary>
        /// Initializes a new instance of the <see cref="HIFirmwareUpdateContext" /> class.
        /// </summary>
        /// <param name="logger">The cyveZoLogger.</param>
        /// <param name="analyticsLogger">The analytics logger.</param>
        /// <param name="regionManager">The region manager.</param>
        /// <param name="systemStateService">The system state service.</param>
        /// <param name="undoRedoService">The undo redo service.</param>
        /// <returns></returns>
        public HIFirmwareUpdateContext(ICyveZoLogger logger,
            IAnalyticsLogger analyticsLogger,
            IRegionManager regionManager,
            ISystemStateService systemStateService,
            IUndoRedoService undoRedoService,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPIConnectionHandler connectionHandler,
            IFittingAPISessionPropertiesHandler sessionProperties,
            IEventAggregator eventAggregator) : base(logger, analyticsLogger)
        {
            this._RegionManager = regionManager;
            this._SystemStateService = systemStateService;
            this._UndoRedoService = undoRedoService;
            this._ConnectionHandler = connectionHandler;
            this._SessionHandler = sessionHandler;
            this._EventAggregator = eventAggregator;
        }

        /// <summary>
        /// Initiates the hearing instrument firmware update.
        /// </summary>
        /// <returns></returns>
        public Task InitiateHIFirmwareUpdate()
        {
            // Initialize and SetParameters must run before the transition, because the states read
            // Parameters when they activate.
            Initialize();
            this.SetParameters();

            // suspend undo redo
            this._UndoRedoService.Suspend(true);
            this._EventAggregator.GetEvent<PauseViewModelUpdatesEvent>().Publish(true);

            return this.TransitionToState(new Transition()
            {
                State = typeof(InitiateHIFirmwareUpdateSuperState),
                TrailLog = "Begin HI Firmware Update",
            });
        }

        /// <summary>
        /// Enables the previous transition.
        /// </summary>
        public void EnablePreviousTransition()
        {
            foreach (var transition in this.PreviousState.Transitions)
            {
                // Reactivates previous-state transitions whose order reaches back to the current
                // activating one; for example, activating order 3 enables orders 2 and above.
                if (transition.Order + 1 >= this.CurrentState.ActivatingTransition.Order)
                {
                    transition.IsActive = true;
                }
            }
        }

        /// <summary>
        /// Override to clean up.
        /// </summary>
        /// <returns></returns>
        public override async Task RequestTermination()
        {
            // The base teardown runs first; afterwards undo is resumed and the session is
            // resynchronised with the device, whose firmware may have changed.
            await base.RequestTermination();

            // resume undo redo
            this._UndoRedoService.Resume();
            await this._SessionHandler.SynchronizeWithDevice();

            // This is published only after synchronisation completes, so listeners see the
            // refreshed session.
            this._EventAggregator.GetEvent<ConnectionTerminatedEvent>().Publish();
        }

        /// <summary>
        /// Sets the parameters.
        /// </summary>
        private void SetParameters()
        {
            this.AddProductParametersForSide(EarSide.Left);
            this.AddProductParametersForSide(EarSide.Right);

            // OnlyUpdateAllowed is always true here, and the steps render into
            // HIFirmwareUpdateMainContent.
            this.Parameters.Add("OnlyUpdateAllowed", true);
            this.Parameters.Add("MainRegionName", "HIFirmwareUpdateMainContent");
        }

        /// <summary>
        /// Adds the product parameters for side.
        /// </summary>
        /// <param name="side">The ear side to process parameter additions for.</param>
        private void AddProductParametersForSide(EarSide side)
        {
            var productKeyName = side == EarSide.Left ? "LeftProduct" : "RightProduct";
            var deviceInfoKeyName = side == EarSide.Left ? "LeftDeviceInformation" : "RightDeviceInformation";
            var product = this._SessionHandler.GetActiveProduct(side)?.ProductStore;
            var deviceInformation = this._ConnectionHandler.GetDeviceInformation(side);

            // A side is added only when it has both a product and device information, so a
            // one-sided fitting adds keys for just that ear.
            if (product != null && deviceInformation != null)
            {
                this.Parameters.Add(productKeyName, product);
                this.Parameters.Add(deviceInfoKeyName, deviceInformation);
            }
        }
    }
}
