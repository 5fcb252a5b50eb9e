/*
 * Implements the wizard screen shown when an attached receiver is incompatible, built on
 * ReceiverBaseViewModel. SetConcernedSide narrows the screen to the side with the incompatible
 * receiver. Each receiver status change removes a side from that set once its earlier receiver is
 * back, and the screen moves on when the set is empty or when a valid receiver replaces the
 * incompatible one. The UI is a single warning panel and one Troubleshoot footer button. That
 * button clears detected data for sides that are not connected before leaving.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.ReceiverConnectionLost.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.ReceiverConnectionLost.ViewModels
{
    /// <summary>
    /// Screen state for an incompatible receiver. ConcernedSide, Context and the presentation
    /// factories all come from the base class.
    /// </summary>
    public class ReceiverNonCompatibleViewModel : ReceiverBaseViewModel, IReceiverNonCompatibleViewModel
    {
        #region Private Fields

        /// <summary>
        /// Kept separately from the base copy so that detected device information can be cleared
        /// per side.
        /// </summary>
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPIReconfigurationHandler _ReconfigurationHandler;

        #endregion Private Fields

        #region Public Constructors

        public ReceiverNonCompatibleViewModel(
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
            _ConnectionHandler = connectionHandler;
            _ReconfigurationHandler = reconfigurationHandler;
        }

        #endregion Public Constructors

        #region Protected Methods

        /// <summary>
        /// Runs the async handler from the synchronous override through the Await extension.
        /// </summary>
        protected override void OnReceiverStatusChanged(EarSide side)
        {
            OnReceiverStatusChangedAsync(side).Await();
        }

        /// <summary>
        /// Picks one of two exits. A cleared ConcernedSide leads to "ReceiversConnected". A valid
        /// receiver, while the "NotCompatibleReceiver" flag is set, leads to a plain continue. In
        /// any other case the screen stays.
        /// </summary>
        private async Task OnReceiverStatusChangedAsync(EarSide side)
        {
            // Example: if ConcernedSide is Both and the left receiver is reattached, ConcernedSide
            // becomes Right.
            if (IsSameReceiverReattached(side))
            {
                ConcernedSide = ConcernedSide.ReturnExcluding(side);
            }

            // With no concerned side left, the detected receiver data is accepted on the device
            // before moving on, so the next state sees it as accepted. The method returns here, so
            // the valid-receiver check below does not run afterwards.
            if (ConcernedSide == EarSide.None)
            {
                await _ReconfigurationHandler.SetAcceptedDetectableReceiverDataOnDevice(side);
                await ContinueWith("ReceiversConnected");
                return;
            }

            // Reached only while some side is still concerned.
            if (IsValidReceiverAttached(side))
            {
                // Has yields a nullable bool when Context or Parameters is missing, and
                // GetValueOrDefault turns that into false.
                bool? isNotCompatible = Context?.Parameters?.Has("NotCompatibleReceiver");
                if (isNotCompatible.GetValueOrDefault())
                {
                    // The flag is removed before leaving so that a later state does not see a
                    // stale incompatibility marker.
                    Context.Parameters.Remove("NotCompatibleReceiver");
                    await ContinueWith(null);
                    return;
                }
            }
        }

        /// <summary>
        /// Adds one full-width panel after the base contents. The panel is keyed to EarSide.Both,
        /// so the warning is shown once and not per ear.
        /// </summary>
        protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
        {
            IList<IInteractionContentPerSide> collection = await base.CreateUserIteractionContentsCollection();

            // Padding is turned off so the horizontal item row fills the panel.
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
        /// Clears whatever footer the base set up, so Troubleshoot is the only button.
        /// </summary>
        protected override void SetUpFooter()
        {
            ScreenLayout.FooterViewModel.RemoveAll();

            // The command runs OnTroubleshootRequested and not OnContinue.
            var continueFooterItem = PresentationFactory.CreateFooterItem(new DelegateCommand(() => OnTroubleshootRequested().Await()),
                GetString(RuntimeStrings.Troubleshoot), footerButtonType: FooterButtonType.Primary);
            ScreenLayout.FooterViewModel.AddFooterItem(continueFooterItem, false);
        }

        /// <summary>
        /// Marks the action as a troubleshoot request on the context before the base continue logic
        /// runs.
        /// </summary>
        protected override async Task OnContinue()
        {
            await Context.RaiseActionPerformed(new ParameterCollection() { { "TroubleshootRequested", true } });
            await base.OnContinue();
        }

        /// <summary>
        /// The base value is overwritten, so only the incompatible side stays concerned.
        /// </summary>
        protected override void SetConcernedSide()
        {
            base.SetConcernedSide();
            ConcernedSide = GetAnyReceiverIncompatibleSide();
        }

        /// <summary>
        /// Both sides are cleaned up first. RemoveDetectedDevicesForSide skips any side that is
        /// still connected.
        /// </summary>
        private Task OnTroubleshootRequested()
        {
            // Remove potentially recovered receiver data
            RemoveDetectedDevicesForSide(EarSide.Left);
            RemoveDetectedDevicesForSide(EarSide.Right);
            
            
            return ContinueWith("TroubleshootRequested");
        }

        /// <summary>
        /// Drops cached product and device data for a side, so that recovered data from a
        /// disconnected receiver is not carried forward.
        /// </summary>
        private void RemoveDetectedDevicesForSide(EarSide side)
        {
            // Skips sides that are currently connected. It also skips anything that is not a
            // single side, such as Both or None.
            if (_ConnectionHandler.ConnectedSide.ContainsSide(side) || !side.IsMonaural())
            {
                return;
            }

            // Example: for Left, the keys "LeftProduct" and "LeftDeviceInformation" are removed.
            string productKey = side == EarSide.Right ? "RightProduct" : "LeftProduct";
            string deviceInformationKey = side == EarSide.Right ? "RightDeviceInformation" : "LeftDeviceInformation";

            Context.Parameters.Remove(productKey);
            Context.Parameters.Remove(deviceInformationKey);

            // Clears the handler's copy as well as the context keys, so both sources agree.
            _ConnectionHandler.ClearDetectedDeviceInformation(side);
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Builds the warning card: a title, a warning thumbnail and the incompatibility text. A
        /// null items view model is ignored.
        /// </summary>
        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel is not null)
            {
                ILayoutContentViewModel<ITextViewModel> monauralLayoutViewModel = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(Fuse2.StatemachinePresentation.LayoutTypes.ImportantInformation);
                monauralLayoutViewModel.Title.Text = GetString(RuntimeStrings.IncompatableReceiverAttached);
                // The warning thumbnail marks this card as a problem and not as information only.
                monauralLayoutViewModel.Thumbnail.Content = ProgressStates.Warning;

                ITextViewModel monauralTextViewModel = PresentationFactory.CreateTextViewModel(Fuse2.StatemachinePresentation.LayoutTypes.Information);
                monauralTextViewModel.Text = GetNonCompatibleReceiverText();

                monauralLayoutViewModel.Content = monauralTextViewModel;

                IBindableContentControlViewModel<ILayoutContentViewModel<ITextViewModel>> monauralBindableContentControlViewModel = PresentationFactory.CreateBindableContentControlViewModel(monauralLayoutViewModel);
                itemsViewModel.AddContent(monauralBindableContentControlViewModel);
            }
        }

        #endregion Private Methods

        /// <summary>
        /// String IDs passed to GetString for localized text.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string RightInstrument = "7560";
            public const string LeftInstrument = "7561";
            public const string DetectReceiver = "10478";
            public const string Continue = "4135";
            public const string TryAgain = "7610";
            public const string IncompatableReceiverAttached = "10590";
            public const string Troubleshoot = "10564";
        }
    }
}
