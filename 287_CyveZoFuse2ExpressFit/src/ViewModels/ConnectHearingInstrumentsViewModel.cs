/*
 * Shows a connecting progress panel and, during initialization, verifies and connects the hearing
 * instruments, then hands the outcome to the state machine. Continue, cancel and exit are all
 * disabled, so the screen is left only through the RaiseActionPerformed call at the end of
 * InitializeAsync. Failures are reported as entries in _Parameters: "VerifyDevicesFailed" when
 * verification fails, or "ConnectionResult" with the status when connecting does not succeed. On
 * full success the collection is passed empty.
 */
using System;
using System.Threading.Tasks;
using CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    public class ConnectHearingInstrumentsViewModel : ExpressFitBaseViewModel, IConnectHearingInstrumentsViewModel
    {
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPIConnectionValidation _ConnectionValidation;

        /// <summary>
        /// Created once in the constructor and filled at most once, since InitializeAsync runs its
        /// body only on the first call.
        /// </summary>
        private ParameterCollection _Parameters;

        public ConnectHearingInstrumentsViewModel(IStringServiceManager stringService, 
            ICyveZoDialogService cyvezoDialogService,
            IStateMachineScreenLayout screenLayout,
            IInstrumentSideContentProvider sideContentProvider,
            IStatemachinePresentationFactory presentationFactory,
            IFittingAPIConnectionHandler connectionHandler,
            IFittingAPIConnectionValidation connectionValidation)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, connectionHandler)
        {
            _ConnectionHandler = connectionHandler;
            _ConnectionValidation = connectionValidation;
            _Parameters = new ParameterCollection();
        }

        #region Legacy runtime strings

        private static class RuntimeStrings
        {
            public const string Connecting = "2180";
            public const string DbSplTitle = "7602";
            public const string DbSplSupportingText = "11412";
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Returning false here and in CanCancel and CanExit gives the user no way to move on;
        /// navigation is driven by InitializeAsync.
        /// </summary>
        protected override bool CanContinue()
        {
            return false;
        }

        protected override bool CanCancel()
        {
            return false;
        }

        protected override bool CanExit()
        {
            return false;
        }

        protected override string GetConcernedSideParameter()
        {
            return "ConnectSide";
        }

        /// <summary>
        /// Builds one vertical list shared by both ears and registers it under EarSide.None. The
        /// list is built even when mainContentsPerSide is null, but it is then not registered.
        /// </summary>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide mainContentsPerSide)
        {
            // item 1
            IObjectItemsViewModel itemsViewModel1 = PresentationFactory.CreateObjectItemsViewModel();
            itemsViewModel1.Orientation = ItemOrientation.Vertical;
            var item1 = PresentationFactory.CreateProgressViewModelContentViewModel();
            item1.Content = PresentationFactory.CreateProgressViewModel(GetString(RuntimeStrings.Connecting), true, 100, "");
            itemsViewModel1.AddContent(item1);

            // Either calibration is passed as null when its product information is missing. The
            // MPO notice is added below the progress item only when the check reports the maximum
            // MPO is exceeded.
            if (_ConnectionValidation.ProductExceedsMaxMPO(LeftProductInformation?.DeviceCalibration, RightProductInformation?.DeviceCalibration))
            {
                AddMPOInteractionContents(itemsViewModel1);
            }

            if (mainContentsPerSide != null)
            {
                mainContentsPerSide.Add(EarSide.None, itemsViewModel1);
            }

            return Task.CompletedTask;
        }

        private void AddMPOInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel == null)
                return;

            // item 2
            ILayoutContentViewModel<ITextViewModel> item2 = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Information);
            item2.Title.Text = GetString(RuntimeStrings.DbSplTitle);
            item2.Thumbnail.Content = ProgressStates.Information;

            ITextViewModel item2Content = PresentationFactory.CreateTextViewModel(LayoutTypes.Information);

            item2Content.Text = GetString(RuntimeStrings.DbSplSupportingText);
            item2.Content = item2Content;
            var item2ParentContent = PresentationFactory.CreateBindableContentControlViewModel(item2);

            itemsViewModel.AddContent(item2ParentContent);
        }

        /// <summary>
        /// The IsInitializedAsync guard makes the verify-and-connect sequence run once. The flag is
        /// set only after RaiseActionPerformed completes, so an exception from any step leaves it
        /// false. Because of ConfigureAwait(false), the code after these awaits may continue off
        /// the calling context.
        /// </summary>
        public override async Task InitializeAsync()
        {
            if (IsInitializedAsync == false)
            {
                await base.InitializeAsync();

                bool verified = await _ConnectionHandler.VerifyConnectingDevices().ConfigureAwait(false);
                // Connecting is attempted only after verification passes; otherwise the failure
                // flag is recorded instead.
                if (verified)
                {
                    await ConnectHearingInstruments().ConfigureAwait(false);
                }
                else
                {
                    _Parameters.Add("VerifyDevicesFailed", true);
                }

                await Context.RaiseActionPerformed(_Parameters);

                IsInitializedAsync = true;
            }
        }

        /// <summary>
        /// A Success status adds nothing. Any other status is stored under "ConnectionResult" for
        /// the next state to read.
        /// </summary>
        private async Task ConnectHearingInstruments()
        {
            CommunicationStatusMessage result = await _ConnectionHandler.ConnectHearingInstrumentsAsync().ConfigureAwait(false);
            if (result != CommunicationStatusMessage.Success)
            {
                _Parameters.Add("ConnectionResult", result);
            }
        }

        #endregion
    }
}
