/*
 * Implements the wizard screen shown when receivers are attached to the wrong ear, built on
 * ReceiverBaseViewModel. The screen closes with "ReceiversConnected" once every concerned side has
 * its earlier receiver back. Otherwise the user can try again, which clears detected data for
 * sides that are not connected and raises a troubleshoot action. When the context allows it, the
 * user can instead swap sides after a confirmation dialog. A confirmed swap builds parameters with
 * each side's product, device information and calibration taken from the opposite side. It then
 * re-targets the connection selection, removes fittings for sides left empty, accepts the receiver
 * data and raises the collected parameters as the action result.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.ReceiverConnectionLost.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Domain.Interfaces;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.HardwareExtensions;
using Unity;
using LayoutTypes = CyveZo.Fuse2.StatemachinePresentation.LayoutTypes;

namespace CyveZo.Fuse2.ReceiverConnectionLost.ViewModels
{
    /// <summary>
    /// Screen state for receivers attached to the wrong side. It adds a confirmed side swap on top
    /// of the base flow.
    /// </summary>
    public class ReceiverSideMismatchViewModel : ReceiverBaseViewModel, IReceiverSideMismatchViewModel
    {
        #region Private Fields

        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        /// <summary>
        /// Read from context parameters in InitializeParametersAsync. It decides whether
        /// SetUpFooter offers the swap button.
        /// </summary>
        private bool _IsSideSwappingAllowed;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        #endregion Private Fields

        #region Public Constructors

        public ReceiverSideMismatchViewModel(
            IStringServiceManager stringService,
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout,
            IInstrumentSideContentProvider sideContentProvider,
            IStatemachinePresentationFactory statemachinePresentationFactory,
            IFittingAPIConnectionHandler connectionHandler,
            IEventAggregator eventAggregator,
            IPresentationFactory presentationFactory,
            IComponentFactory componentFactory,
            IBindableFactory bindableFactory,
            IFittingAPISessionPropertiesHandler sessionHandler,
            IFittingAPIPhysicalPropertiesHandler physicalProperties,
            IFittingAPIReconfigurationHandler reconfigurationHandler,
            IConfigMan configMan)
            : base(
                  stringService,
                  cyvezoDialogService,
                  screenLayout,
                  sideContentProvider,
                  statemachinePresentationFactory,
                  connectionHandler,
                  eventAggregator,
                  presentationFactory,
                  componentFactory,
                  bindableFactory,
                  physicalProperties,
                  reconfigurationHandler,
                  configMan)
        {
            _SessionHandler = sessionHandler;
            _ConnectionHandler = connectionHandler;
        }

        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// Unlike the incompatible-receiver screen, this handler has only one exit: an empty
        /// ConcernedSide.
        /// </summary>
        protected override void OnReceiverStatusChanged(EarSide side)
        {
            // Example: if ConcernedSide is Left and the left receiver is reattached, ConcernedSide
            // becomes None and the screen continues.
            if (IsSameReceiverReattached(side))
            {
                ConcernedSide = ConcernedSide.ReturnExcluding(side);
            }

            if (ConcernedSide == EarSide.None)
            {
                ContinueWith("ReceiversConnected").Await();
            }
        }

        /// <summary>
        /// Appends one EarSide.Both panel that holds the wrong-side warning card after the base
        /// contents.
        /// </summary>
        protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
        {
            IList<IInteractionContentPerSide> collection = await base.CreateUserIteractionContentsCollection();

            IInteractionContentPerSide monauralContentPerSides = PresentationFactory.CreateInteractionContentsPerSide();
            monauralContentPerSides.HasPadding = false;

            var monauralItemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
            monauralItemsViewModel.Orientation = ItemOrientation.Horizontal;

            AddInteractionContents(monauralItemsViewModel);

            monauralContentPerSides.Add(EarSide.Both, monauralItemsViewModel);
            collection.Add(monauralContentPerSides);

            return collection;
        }

        /// <summary>
        /// Rebuilds the footer from scratch. The result is the swap button, when allowed, followed
        /// by Try Again.
        /// </summary>
        protected override void SetUpFooter()
        {
            ScreenLayout.FooterViewModel.RemoveAll();

            // This depends on InitializeParametersAsync having run. Until then the field stays
            // false and no swap button appears.
            if (_IsSideSwappingAllowed)
            {
                var swapSides = PresentationFactory.CreateFooterItem(new DelegateCommand(() => OnSwapSides().Await()),
                    GetString(RuntimeStrings.SwapDeviceSides), footerButtonType: FooterButtonType.Primary);
                ScreenLayout.FooterViewModel.AddFooterItem(swapSides, false);
            }

            // Both buttons are primary, and the order in which they are added decides their order
            // in the footer.
            var continueFooterItem = PresentationFactory.CreateFooterItem(new DelegateCommand(() => OnContinue().Await()),
                GetString(RuntimeStrings.TryAgain), footerButtonType: FooterButtonType.Primary);
            ScreenLayout.FooterViewModel.AddFooterItem(continueFooterItem, false);
        }

        /// <summary>
        /// Used by the Try Again button, and also by the dialog's No answer and its close action.
        /// </summary>
        protected override async Task OnContinue()
        {
            // Remove potentially recovered device information
            RemoveDetectedDevicesForSide(EarSide.Left);
            RemoveDetectedDevicesForSide(EarSide.Right);

            // The action carries "TroubleshootRequested" before the base continue logic runs.
            await Context.RaiseActionPerformed(new ParameterCollection() { { "TroubleshootRequested", true } });
            await base.OnContinue();
        }


        /// <summary>
        /// Removes cached product and device data for a single side that is not connected. Example:
        /// for Right, "RightProduct" and "RightDeviceInformation" are removed and the handler's
        /// detected data for Right is cleared.
        /// </summary>
        private void RemoveDetectedDevicesForSide(EarSide side)
        {
            if (_ConnectionHandler.ConnectedSide.ContainsSide(side) || !side.IsMonaural())
            {
                return;
            }

            var productKey = side == EarSide.Right ? "RightProduct" : "LeftProduct";
            var deviceInformationKey = side == EarSide.Right ? "RightDeviceInformation" : "LeftDeviceInformation";

            Context.Parameters.Remove(productKey);
            Context.Parameters.Remove(deviceInformationKey);

            _ConnectionHandler.ClearDetectedDeviceInformation(side);
        }

        /// <summary>
        /// Asks for confirmation before swapping. Yes runs ConfirmSideSwapping, while No or closing
        /// the dialog falls back to OnContinue.
        /// </summary>
        protected Task OnSwapSides()
        {
            var messageViewParameter = new MessageViewParameter()
            {
                Message = GetString(RuntimeStrings.SwapDeviceInteractionDialogMessage),
                Thumbnail = ProgressStates.Question,
                PositiveLabel = GetString(RuntimeStrings.Yes),
                PositiveAction = ConfirmSideSwapping,
                NegativeLabel = GetString(RuntimeStrings.No),
                NegativeAction = () => OnContinue(),
                IsNegativeActionTriggeredOnCloseAction = true,
            };

            // The dialog title reuses the swap button's label.
            IDialogParameters dialogParameter = new DialogParameters
            {
                { "Title", GetString(RuntimeStrings.SwapDeviceSides) },
                { "MessageViewParameter", messageViewParameter },
            };

            // Returns a completed task when no dialog service is available, so callers can always
            // await the result.
            return CyveZoDialogService?.ShowDialogAsync("MessageView", dialogParameter, true) ?? Task.CompletedTask;
        }

        /// <summary>
        /// The order matters. Parameters are collected first, then the connection selection is
        /// re-targeted, then fittings for empty sides are removed, and the action is raised last
        /// with everything gathered.
        /// </summary>
        private async Task ConfirmSideSwapping()
        {
            // The flag lets the next state tell a swap result apart from a troubleshoot request.
            var parameters = new ParameterCollection() { { "SwapSidesRequested", true } };

            // Each side's keys are filled from the opposite side's data, before any device
            // information is cleared below.
            AddParameters(EarSide.Left, parameters);
            AddParameters(EarSide.Right, parameters);

            // Only sides in ConcernedSide add initial receiver data and update the calibration.
            SwapConfigurationInformation(EarSide.Left, parameters);
            SwapConfigurationInformation(EarSide.Right, parameters);


            // Each side is pointed at the device information detected on the opposite side.
            SetSelectedDeviceForConnection(EarSide.Left);
            SetSelectedDeviceForConnection(EarSide.Right);

            // Runs on the captured context, so the steps after the await continue in the same
            // context.
            await RemoveSwappedOutSide(EarSide.Left).ConfigureAwait(true);
            await RemoveSwappedOutSide(EarSide.Right).ConfigureAwait(true);

            // Accepts the receiver data held for each side once the swap has been arranged.
            AcceptReceiverData(EarSide.Left);
            AcceptReceiverData(EarSide.Right);

            await Context.RaiseActionPerformed(parameters);
        }

        /// <summary>
        /// Fills the parameters for one side from the opposite side. Example: for Left,
        /// "LeftProduct", "LeftDeviceInformation" and "LeftDeviceCalibration" take values from the
        /// right side.
        /// </summary>
        private void AddParameters(EarSide side, ParameterCollection parameters)
        {
            IDeviceInformation? informationSelected = GetDeviceInformation(side.ReturnOppositeSide());
            string productKey = side == EarSide.Left ? "LeftProduct" : "RightProduct";
            string deviceInformationKey = side == EarSide.Left ? "LeftDeviceInformation" : "RightDeviceInformation";
            string deviceCalibrationKey = side == EarSide.Left ? "LeftDeviceCalibration" : "RightDeviceCalibration";

            // For Left this is the right product, and for Right it is the left product.
            Product? productOnCorrectSide = side == EarSide.Left ? RightProductInformation?.Product : LeftProductInformation?.Product;
            parameters.Add(productKey, GetProduct(side.ReturnOppositeSide()));
            parameters.Add(deviceInformationKey, informationSelected);
            // Picks the power-level entry whose DeviceConfig matches the product's current config.
            // It is null if the product is missing or no entry matches.
            parameters.Add(deviceCalibrationKey, productOnCorrectSide?.DevicePowerLevels?.FirstOrDefault(x => x.DeviceConfig == productOnCorrectSide?.CurrentDeviceConfig));
        }

        /// <summary>
        /// For a concerned side, stores the initial receiver data read on that side under the
        /// opposite side's key. It also recalculates the calibration on that side's product.
        /// </summary>
        private void SwapConfigurationInformation(EarSide side, ParameterCollection parameters)
        {
            if (ConcernedSide.ContainsSide(side))
            {
                var initialReceiverDataKey = side == EarSide.Left ? "RightInitialReceiverData" : "LeftInitialReceiverData";
                IProduct? productOnCorrectSide = side == EarSide.Left ? LeftProductInformation?.Product : RightProductInformation?.Product;
                // Add intial receiver data on CORRECT side, to status prepare or diagnostics
                parameters.Add(initialReceiverDataKey, ConnectionHandler.GetDeviceInformation(side)?.ReceiverData?.InitialReceiverData);
                // Set the calibration values for correct side.
                SetCurrentProductCalibration(productOnCorrectSide, ConnectionHandler.GetDeviceInformation(side)?.ReceiverData?.InitialReceiverData);
            }
        }

        /// <summary>
        /// Called after the parameters are collected, so they still reflect the selection from
        /// before the swap.
        /// </summary>
        private void SetSelectedDeviceForConnection(EarSide side)
        {
            // prepare correct informationSelected for **later** connection
            // opposite side get information of the opposite side, to attach that information to opposite big triangle (side)
            IDeviceInformation? informationSelected = GetDeviceInformation(side.ReturnOppositeSide());
            ConnectionHandler.SetSelectedDeviceForConnection(informationSelected, side);
        }

        /// <summary>
        /// A side ends up empty after the swap if the opposite side has no device information.
        /// </summary>
        private async Task RemoveSwappedOutSide(EarSide side)
        {
            // Check if side is intended to connect or not.
            IDeviceInformation? informationSelected = GetDeviceInformation(side.ReturnOppositeSide());
            // Example: if only a left receiver was detected, the right side's information is null.
            // The left side is cleared here, because nothing will move onto it.
            if (informationSelected == null)
            {
                // clean device information
                ConnectionHandler.ClearDetectedDeviceInformation(side);
                // The three true flags are passed through unchanged to the session handler's
                // removal of the fitting for this side.
                await _SessionHandler.RemoveFittingForSideAsync(side, true, true, true).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reads the device information for the same side, not the opposite one. The call does
        /// nothing if the information or its receiver data is null.
        /// </summary>
        private void AcceptReceiverData(EarSide side)
        {
            IDeviceInformation? oppositeInformation = GetDeviceInformation(side);
            oppositeInformation?.ReceiverData?.AcceptReceiverData();
        }

        /// <summary>
        /// The base initialization runs first so that Context.Parameters is ready before the swap
        /// flag is read.
        /// </summary>
        protected override async Task InitializeParametersAsync()
        {
            await base.InitializeParametersAsync();
            // Read from the "IsSideSwappingAllowed" context parameter and converted to bool by
            // GetValueAs.
            _IsSideSwappingAllowed = Context.Parameters["IsSideSwappingAllowed"].GetValueAs<bool>();
        }

        /// <summary>
        /// Builds the wrong-side warning card with a title, a warning thumbnail and a support text.
        /// A null items view model is ignored.
        /// </summary>
        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel is not null)
            {
                ILayoutContentViewModel<ITextViewModel> monauralLayoutViewModel = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.ImportantInformation);
                monauralLayoutViewModel.Title.Text = GetString(RuntimeStrings.WrongSideReceiverAttached);
                monauralLayoutViewModel.Thumbnail.Content = ProgressStates.Warning;

                ITextViewModel monauralTextViewModel = PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
                monauralTextViewModel.Text = GetString(RuntimeStrings.WrongSideReceiverSupport);

                monauralLayoutViewModel.Content = monauralTextViewModel;

                IBindableContentControlViewModel<ILayoutContentViewModel<ITextViewModel>> monauralBindableContentControlViewModel = PresentationFactory.CreateBindableContentControlViewModel(monauralLayoutViewModel);
                itemsViewModel.AddContent(monauralBindableContentControlViewModel);
            }
        }

        /// <summary>
        /// Since a bond has been made set product current calibration, according to model and new configuration.
        /// </summary>
        private void SetCurrentProductCalibration(IProduct product, ReceiverData receiverData)
        {
            // With a null product or null receiver data, the current device config is left
            // unchanged.
            if (product != null && receiverData != null)
            {
                // MaRIE receivers map the same power level to a different device
                // configuration than other receiver types.
                product.CurrentDeviceConfig = receiverData.PowerLevel.ToDeviceConfiguration(receiverData.ReceiverType == XPlatform.HardwareExtensions.ReceiverType.MaRIE);
            }
        }

        #endregion Protected Methods

        /// <summary>
        /// String IDs passed to GetString for localized labels and dialog text.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string RightInstrument = "7560";
            public const string LeftInstrument = "7561";
            public const string DetectReceiver = "10478";
            public const string ReceiverNotDetected = "10385";
            public const string ReceiverNotDetectedMessage = "10386";
            public const string WrongSideReceiverAttached = "10547";
            public const string WrongSideReceiverSupport = "10600";
            public const string Continue = "4135";
            public const string TryAgain = "10601";
            public const string SwapDeviceSides = "10597";
            public const string SwapDeviceInteractionDialogMessage = "10598";
            public const string Yes = "840";
            public const string No = "841";
        }
    }
}
