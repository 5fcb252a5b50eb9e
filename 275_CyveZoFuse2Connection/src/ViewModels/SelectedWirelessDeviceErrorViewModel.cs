/*
 * Shows a single discovery error for the selected wireless device and offers Try Again in place of
 * Continue. InitializeParametersAsync reads three possible errors from the context parameters, and
 * the content builder shows one of them. Try Again removes those errors from the context
 * parameters before raising RetryRequested, so a retry starts without them.
 */
using CyveZo.Fuse2.Connection.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Commands;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Domain;
using CyveZo.Fuse2.StatemachinePresentation;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;


namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class SelectedWirelessDeviceErrorViewModel : ConnectionBaseViewModel, ISelectedWirelessDeviceErrorViewModel
    {
        public SelectedWirelessDeviceErrorViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IStateMachineScreenLayout screenLayout, IInstrumentSideContentProvider sideContentProvider, ISystemStateService systemStateService, IStatemachinePresentationFactory presentationFactory) : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)
        {
        }

        public override async Task InitializeAsync()
        {
            await base.InitializeAsync();
            AddTryAgainButtonToFooter();
        }

        private void AddTryAgainButtonToFooter()
        {
            // Removes the footer item named "Continue" first, so this screen offers Try Again and
            // not Continue.
            ScreenLayout.FooterViewModel.RemoveFooterItem("Continue");
            var footerItem = PresentationFactory.CreateFooterItem(new DelegateCommand(() => OnTryAgainRequested()), GetString(RuntimeStrings.TryAgain));
            ScreenLayout.FooterViewModel.AddFooterItem(footerItem);
        }

        /// <summary>
        /// The errors are cleared before the action is raised, so whatever handles RetryRequested
        /// already sees the parameters without them.
        /// </summary>
        private Task OnTryAgainRequested()
        {
            ClearDiscoveryErrors();
            return Context.RaiseActionPerformed(new() { { "RetryRequested", true } });
        }

        private void AddInteractionContents(IObjectItemsViewModel itemsViewModel)
        {
            if (itemsViewModel is not null)
            {
                // Priority is no-receiver, then left, then right. Example: with left and right
                // errors and no receiver error, the left error is shown. If all three are null,
                // nothing is added.
                DiscoveredItemError summarizedError = _NoReceiverError ?? (_LeftDiscoveredItemError ?? _RightDiscoveredItemError);

                if (summarizedError is not null)
                {
                    var titlePart = PresentationFactory.CreateLayoutContentViewModel<ITextViewModel>(LayoutTypes.Footnote);
                    titlePart!.Title.Text = summarizedError.ErrorMessage;
                    titlePart.Thumbnail.Content = ProgressStates.Error;

                    var textPart = PresentationFactory.CreateTextViewModel();
                    textPart.Text = summarizedError.ErrorToolTip;
                    titlePart.Content = textPart;

                    var item = PresentationFactory.CreateBindableContentControlViewModel(titlePart);
                    itemsViewModel.AddContent(item);
                }
            }
        }

        /// <summary>
        /// Each key is removed only if present, so missing errors are skipped.
        /// </summary>
        private void ClearDiscoveryErrors()
        {
            if (Context.Parameters.Has(ConnectionParameter.LeftDiscoveredItemError))
            {
                Context.Parameters.Remove(ConnectionParameter.LeftDiscoveredItemError);
            }

            if (Context.Parameters.Has(ConnectionParameter.RightDiscoveredItemError))
            {
                Context.Parameters.Remove(ConnectionParameter.RightDiscoveredItemError);
            }

            if (Context.Parameters.Has(ConnectionParameter.NoReceiverError))
            {
                Context.Parameters.Remove(ConnectionParameter.NoReceiverError);
            }
        }

        protected override async Task InitializeParametersAsync()
        {
            await base.InitializeParametersAsync();

            // Each field may end up null when its error is absent. The content builder relies on
            // that to choose which error to show.
            _LeftDiscoveredItemError = Context.Parameters[ConnectionParameter.LeftDiscoveredItemError].GetValueAs<DiscoveredItemError>();
            _RightDiscoveredItemError = Context.Parameters[ConnectionParameter.RightDiscoveredItemError].GetValueAs<DiscoveredItemError>();
            _NoReceiverError = Context.Parameters[ConnectionParameter.NoReceiverError].GetValueAs<DiscoveredItemError>();
        }

        private DiscoveredItemError _LeftDiscoveredItemError;
        private DiscoveredItemError _RightDiscoveredItemError;
        private DiscoveredItemError _NoReceiverError;

        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (interactionContentsPerSide is not null)
            {
                var errorItemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                errorItemsViewModel.Orientation = ItemOrientation.Vertical;

                AddInteractionContents(errorItemsViewModel);
                interactionContentsPerSide.Add(EarSide.Both, errorItemsViewModel);
            }

            return Task.CompletedTask;
        }

        #region RuntimeString
        private class RuntimeStrings
        {
            public const string TryAgain = "7610";
        }
        #endregion
    }
}
