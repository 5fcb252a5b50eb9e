/*
 * Drives the screen that reads the hearing instruments for the sides named by the state-machine
 * context. InitializeParametersAsync copies the ReadSide and UseSessionSide parameters into fields
 * that InitializeAsync then uses. InitializeAsync fetches the product for each requested side,
 * runs and awaits the simulation handler, reads the devices and raises the context action.
 * AddInteractionContentsForConcernedSide builds a vertical list holding a progress item and, when
 * the calibration check reports that the maximum MPO is exceeded, a warning. Continue and exit are
 * both disabled, so the raised action is what moves the flow on.
 */
using System.Threading.Tasks;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class ReadHearingInstrumentViewModel : ConnectionBaseViewModel, IReadHearingInstrumentViewModel
    {
        private readonly IFittingAPIDeviceReadHandler _DeviceReadHandler;
        private readonly IFittingAPISimulationHandler _SimulationHandler;
        private readonly IFittingAPIConnectionValidation _ConnectionValidation;
        /// <summary>
        /// Starts as None and is only replaced by InitializeParametersAsync, so InitializeAsync
        /// requests no product for a side until that parameter has been loaded.
        /// </summary>
        EarSide _ReadSide = EarSide.None;
        EarSide _UseSessionSide;

        protected override ObjectName GetHeaderTitle()
        {
            return GetString(RuntimeStrings.Title);
        }

        public ReadHearingInstrumentViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout,
            IInstrumentSideContentProvider sideContentProvider,
            IStatemachinePresentationFactory presentationFactory,
            IFittingAPIDeviceReadHandler deviceReadHandler,
            IFittingAPISimulationHandler simulationHandler,
            IFittingAPIConnectionValidation connectionValidation,
            ISystemStateService systemStateService)
            : base(
            stringService,
            cyvezoDialogService,
            screenLayout,
            sideContentProvider,
            presentationFactory, systemStateService)
        {
            _DeviceReadHandler = deviceReadHandler;
            _SimulationHandler = simulationHandler;
            _ConnectionValidation = connectionValidation;
        }

        public override async Task InitializeAsync()
        {
            // Without this guard a repeated call would simulate and read the devices a second
            // time.
            if (!IsInitializedAsync)
            {
                await base.InitializeAsync().ConfigureAwait(false);

                var leftProduct = default(Fuse3.DomainSupport.Interfaces.IProduct);
                var rightProduct = default(Fuse3.DomainSupport.Interfaces.IProduct);
                // A side left out of _ReadSide keeps a null product, and that null is what
                // Simulate receives for it.
                if (_ReadSide.ContainsSide(EarSide.Left))
                {
                    leftProduct = Context.Parameters["LeftProduct"].GetValueAs<Fuse3.DomainSupport.Interfaces.IProduct>();
                }
                if (_ReadSide.ContainsSide(EarSide.Right))
                {
                    rightProduct = Context.Parameters["RightProduct"].GetValueAs<Fuse3.DomainSupport.Interfaces.IProduct>();
                }

                // The task is stored on the shared handler as ActiveProductsInitialized so other
                // holders of the handler can await the same simulation; Simulate takes the right
                // product first.
                _SimulationHandler.ActiveProductsInitialized = Task.Run(async () =>
                {
                    return await _SimulationHandler.Simulate(rightProduct, leftProduct);
                });
                // The device read below starts only after the simulation has finished.
                await _SimulationHandler.ActiveProductsInitialized;

                await _DeviceReadHandler.ReadHearingInstrumentsAsync(_ReadSide, _UseSessionSide, false, true, false);

                // Signals the state machine with no payload. Since CanContinue and CanExit return
                // false, this is the screen's only way forward.
                await Context.RaiseActionPerformed(null);
            }
        }

        private void AddMPOInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel != null)
            {
                // Builds a warning tile: a title, a warning thumbnail and a supporting text nested
                // as its content, then wraps it in a bindable control before it is added to the
                // list.
                var ctrl = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.ImportantInformation);
                ctrl.Title.Text = GetString(RuntimeStrings.DbSplTitle);
                ctrl.Thumbnail.Content = ProgressStates.Warning;
                var text = PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
                text.Text = GetString(RuntimeStrings.DbSplSupportingText);
                ctrl.Content = text;
                var controlVm2 = PresentationFactory.CreateBindableContentControlViewModel(ctrl, true);
                itemsViewModel.AddContent(controlVm2);
            }
        }

        protected override async Task InitializeParametersAsync()
        {
            await base.InitializeParametersAsync();
            _ReadSide = Context.Parameters["ReadSide"].GetValueAs<EarSide>();
            _UseSessionSide = Context.Parameters["UseSessionSide"].GetValueAs<EarSide>();
        }

        /// <summary>
        /// The user cannot continue or leave this screen manually while the read is running.
        /// </summary>
        protected override bool CanContinue()
        {
            return false;
        }

        protected override bool CanExit()
        {
            return false;
        }

        /// <summary>
        /// Tells the base class which context parameter holds the side this screen concerns.
        /// </summary>
        protected override string GetConcernedSideParameter()
        {
            return "ReadSide";
        }

        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Vertical;
            var controlVm = PresentationFactory.CreateProgressViewModelContentViewModel();
            // The progress text is looked up from the Initializing key.
            controlVm.Content = PresentationFactory.CreateProgressViewModel(GetString(RuntimeStrings.Initializing), true, 100, "");
            itemsViewModel.AddContent(controlVm);

            // A missing product information object passes a null calibration for that side instead
            // of throwing.
            if (_ConnectionValidation.ProductExceedsMaxMPO(LeftProductInformation?.DeviceCalibration, RightProductInformation?.DeviceCalibration))
            {
                AddMPOInteractionContents(itemsViewModel);
            }

            if (interactionContentsPerSide != null)
            {
                // The list is registered under Both whatever _ReadSide holds; a null container
                // gets nothing.
                interactionContentsPerSide.Add(EarSide.Both, itemsViewModel);
            }


            return Task.CompletedTask;
        }

        #region Runtime Strings

        /// <summary>
        /// Keys passed to GetString to look up display text for the header, progress and MPO
        /// warning.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string Initializing = "2174";
            public const string DbSplTitle = "7602";
            public const string DbSplSupportingText = "11412";
            public const string Title = "2960";
        }

        #endregion
    }
}
