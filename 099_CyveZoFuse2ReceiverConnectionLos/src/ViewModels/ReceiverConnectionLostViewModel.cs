/*
 * A screen view model for a lost receiver connection. It builds one extra interaction panel,
 * shared by both ears, whose title, icon and status message are rewritten through the captured
 * _LayoutContentViewModel whenever the receiver state changes. The footer holds a single button,
 * swapped between Continue and Troubleshoot depending on whether a different receiver is attached
 * and whether the session may be modified. Continue is gated by IsContinueAllowed, which is
 * recomputed on Initialize and on every receiver status change. Both buttons hide when a TA is in
 * session or a "TestDeviceInitiated" parameter is present.
 */
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.ReceiverConnectionLost.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.ReceiverConnectionLost.ViewModels
{
    public class ReceiverConnectionLostViewModel : ReceiverBaseViewModel, IReceiverConnectionLostViewModel
    {
        /// <summary>
        /// Read for CanModifySession and IsTAInSession, which decide the footer button shown, its
        /// visibility and the continue rule.
        /// </summary>
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        /// <summary>
        /// Set only in AddReceiverInteractionContent; SetReceiverMessage writes through it, so it
        /// must have been set before any message update.
        /// </summary>
        private ILayoutContentViewModel<IObjectItemsViewModel> _LayoutContentViewModel;
        private bool _IsContinueAllowed;

        /// <summary>
        /// SetProperty raises a change notification, which the Continue command observes to
        /// re-query whether it can execute.
        /// </summary>
        public bool IsContinueAllowed
        {
            get { return _IsContinueAllowed; }
            private set { SetProperty(ref _IsContinueAllowed, value); }
        }

        #region Non-Lazy Members

        public ReceiverConnectionLostViewModel(IStringServiceManager stringService,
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
                                                IConfigMan configMan
                                                ) : base(stringService,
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
                                                         configMan
                                                        )
        {
            _SessionHandler = sessionHandler;
        }

        #endregion

        #region Overrides

        public override void Initialize()
        {
            base.Initialize();
            // The base runs first, then the continue flag is computed so the Continue button
            // starts out enabled or disabled correctly.
            EvaluateCanContinue();
        }

        protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
        {
            // The base list is kept and one more entry is appended to its end.
            IList<IInteractionContentPerSide> interacrionContentPerSides = await base.CreateUserIteractionContentsCollection();

            var interacrionContentPerSide = PresentationFactory.CreateInteractionContentsPerSide();
            interacrionContentPerSide.HasPadding = false;

            var itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel.Orientation = ItemOrientation.Horizontal;

            this.AddInteractionContents(itemsViewModel);

            // Assigned under EarSide.Both, so a single unpadded, horizontal panel serves both ears
            // instead of one per side.
            interacrionContentPerSide[EarSide.Both] = itemsViewModel;
            interacrionContentPerSides.Add(interacrionContentPerSide);

            return interacrionContentPerSides;
        }
        /// <summary>
        /// With a null argument nothing is built; otherwise the title layout is wrapped in a
        /// bindable content control and added to the items.
        /// </summary>
        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel is not null)
            {
                var layoutContentViewModel = PresentationFactory.CreateLayoutContentViewModel<IObjectItemsViewModel>(LayoutTypes.Title); //Sends an object to the UserInteractionContentView and defines the Orientation Type for the user instructions part of this view - StateMachineView 
                // This also captures the layout in _LayoutContentViewModel and fills it with the
                // not-detected message.
                AddReceiverInteractionContent(layoutContentViewModel);

                var bindableContentControlViewModel = PresentationFactory.CreateBindableContentControlViewModel<ILayoutContentViewModel<IObjectItemsViewModel>>(layoutContentViewModel, true);
                itemsViewModel.AddContent(bindableContentControlViewModel);
            }
        }
        private void AddReceiverInteractionContent(ILayoutContentViewModel<IObjectItemsViewModel> layoutContentViewModel)
        {
            if (layoutContentViewModel is not null)
            {
                _LayoutContentViewModel = layoutContentViewModel;
                SetReceiverMessage(RuntimeStrings.ReceiverNotDetectedMessage);
            }
        }

        /// <summary>
        /// A fresh items view is built on every call and replaces Content as a whole, so repeated
        /// calls swap the message instead of stacking texts. The title and icon do not depend on
        /// messageId.
        /// </summary>
        private void SetReceiverMessage(string messageId)
        {
            var layoutContent = PresentationFactory.CreateObjectItemsViewModel();
            layoutContent.Orientation = ItemOrientation.Horizontal;

            _LayoutContentViewModel.Title.Text = GetString(RuntimeStrings.Detecting);
            _LayoutContentViewModel.Thumbnail.Content = IconTypes.HiFilled;

            var receiverStatusTextViewModel = PresentationFactory.CreateTextViewModel(LayoutTypes.Information);
            receiverStatusTextViewModel.Text = GetString(messageId);


            layoutContent.AddContent(receiverStatusTextViewModel);
            // The inherited ReceiverTypeMismatch content is appended after the status text each
            // time, so it follows the message.
            layoutContent.AddContent(ReceiverTypeMismatch);
            _LayoutContentViewModel.Content = layoutContent;
        }

        protected override async Task OnContinue()
        {
            // ContinueWith gets null on this path and "TroubleshootRequested" on the troubleshoot
            // path; it is awaited before the base continue logic runs.
            await ContinueWith(null);
            await base.OnContinue();
        }

        private Task OnTroubleshootRequested()
        {
            return ContinueWith("TroubleshootRequested");
        }

        /// <summary>
        /// After the base handling, the message switches to the test-device mismatch text only when
        /// "TestDeviceInitiated" is present. The footer switches to Continue in every case,
        /// whatever the session state.
        /// </summary>
        protected override void HandleDifferentReceiverAttached(IObjectItemsViewModel receiverInfoContent, EarSide side)
        {
            base.HandleDifferentReceiverAttached(receiverInfoContent, side);
            bool isTestDeviceConnection = Context.Parameters?.Has("TestDeviceInitiated") == true;
            if (isTestDeviceConnection)
            {
                SetReceiverMessage(RuntimeStrings.ReceiverTestDeviceMismatchedMessage);
            }
            ChangeFooterToContinue();
        }

        protected override void HandleNoReceiverAttached(IObjectItemsViewModel receiverInfoContent, EarSide side)
        {
            base.HandleNoReceiverAttached(receiverInfoContent, side);
            // Restores the default not-detected text, replacing any mismatch message shown before.
            SetReceiverMessage(RuntimeStrings.ReceiverNotDetectedMessage);
        }

        protected override void SetUpFooter()
        {
            //Ask to troubleshoot if receiver is missing
            //When receiver is replaced by another receiver continue session without troubleshooting
            EarSide sideToContinue = this.GetDifferentReceiverAttachedSide();
            // Example: Left receiver replaced gives Left, so Continue is shown. Nothing replaced
            // but session not modifiable also shows Continue. Troubleshoot appears only when no
            // side differs and the session can be modified.
            if (sideToContinue != EarSide.None || !_SessionHandler.CanModifySession)
            {
                ChangeFooterToContinue();
            }
            else
            {
                ChangeFooterToTroubleShoot();
            }
        }
        
        protected override void OnReceiverStatusChanged(EarSide side)
        {
            base.OnReceiverStatusChanged(side);
           
            // Re-run on every status change so Continue enables once the same receivers are back.
            this.EvaluateCanContinue();
        }
        private void ChangeFooterToTroubleShoot()
        {
            // Clearing first keeps exactly one button in the footer after each switch.
            this.ScreenLayout.FooterViewModel.RemoveAll();

            var troubleShootButton = PresentationFactory.CreateFooterItem(new DelegateCommand(async () => await OnTroubleshootRequested()), GetString(RuntimeStrings.Troubleshoot));
            // A null Parameters makes the comparison with true succeed, so a missing parameter
            // collection counts as not test-device initiated.
            troubleShootButton.IsVisible = !_SessionHandler.IsTAInSession && Context.Parameters?.Has("TestDeviceInitiated") != true;
            this.ScreenLayout.FooterViewModel.AddFooterItem(troubleShootButton);
        }

        private void ChangeFooterToContinue()
        {
            this.ScreenLayout.FooterViewModel.RemoveAll();

            // CanExecute reads IsContinueAllowed, and ObservesProperty makes the command re-query
            // it whenever that property changes.
            var continueButton = PresentationFactory.CreateFooterItem(new DelegateCommand(async () => await OnContinue(), () => IsContinueAllowed).ObservesProperty(() => IsContinueAllowed), GetString(RuntimeStrings.Continue));
            continueButton.IsVisible = !_SessionHandler.IsTAInSession && Context.Parameters?.Has("TestDeviceInitiated") != true;
            this.ScreenLayout.FooterViewModel.AddFooterItem(continueButton);
        }
        /// <summary>
        /// When the session can be modified, continuing is always allowed. Otherwise every
        /// connected ear must have its same receiver back. Example: both ears connected, left same
        /// and right different gives true, then true AND false, so false. With only Right
        /// connected, the start value true is ANDed with Right's result. With no ear connected, it
        /// stays true.
        /// </summary>
        private void EvaluateCanContinue()
        {
            IsContinueAllowed = true;

            if (!_SessionHandler.CanModifySession)
            {
                if (ConnectionHandler.ConnectedSide.ContainsSide(EarSide.Left))
                {
                    IsContinueAllowed = this.IsSameReceiverReattached(EarSide.Left);
                }

                if (ConnectionHandler.ConnectedSide.ContainsSide(EarSide.Right))
                {
                    IsContinueAllowed &= this.IsSameReceiverReattached(EarSide.Right);
                }
            }
        }

        #endregion

        #region RuntimeStrings
        /// <summary>
        /// String IDs passed to GetString to look up the displayed text.
        /// </summary>
        private class RuntimeStrings
        {
            public const string RightInstrument = "7560";
            public const string LeftInstrument = "7561";
            public const string DetectReceiver = "10478";
            public const string ReceiverNotDetected = "10385";
            public const string ReceiverNotDetectedMessage = "10386";
            public const string LastDetectedReceiver = "10494";
            public const string SN = "7632";
            public const string Detecting = "9741";
            public const string ReceiverChanged = "10482";
            public const string Continue = "4135";
            public const string Troubleshoot = "10564";
            public const string ReceiverReplacingMessage = "10386";
            public const string ReceiverTestDeviceMismatchedMessage = "10718";
        }
        #endregion
    }
}
