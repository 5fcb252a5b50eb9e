/*
 * Abstract base for the Express Fit screens. On initialization it adds a Cancel footer button and
 * stores its own cancel delegates in the shared region context, so the host's Exit button cancels
 * whichever screen set them last. Subclasses fill the interaction contents for the concerned side,
 * which is read from the context parameter "DetectedSide". If they add exactly one monaural entry,
 * a display-only entry for the opposite side is added. Exiting disconnects both ears before the
 * state machine is told to go back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.ExpressFit.ViewModels
{
    public abstract class ExpressFitBaseViewModel : StateMachineBaseViewModel, IRegionContextAware<IExpressFitRegionContext>
    {
        /// <summary>
        /// Used both to disconnect on exit and to query whether any device is in DFU mode.
        /// </summary>
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        /// <summary>
        /// Identifier handed to CreateFooterItem together with the localized caption for the Cancel
        /// footer button.
        /// </summary>
        protected const string Cancel = "Cancel";

        /// <summary>
        /// Shared with the host view model, which calls the exit delegates stored here by
        /// InitializeAsync.
        /// </summary>
        public IExpressFitRegionContext RegionContext { get; set; }

        protected ExpressFitBaseViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IStateMachineScreenLayout screenLayout, 
            ISideContentProvider sideContentProvider, IStatemachinePresentationFactory presentationFactory, IFittingAPIConnectionHandler connectionHandler) : 
            base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory)
        {
            _ConnectionHandler = connectionHandler;
        }

        public override async Task InitializeAsync()
        {
            // Base initialization runs first. RegionContext must already be assigned, otherwise
            // the two assignments below throw NullReferenceException.
            await base.InitializeAsync();
            ScreenLayout.InitializeSecondaryFooter(GetSecondaryFooterItems());
            // Plain assignment, so each screen that initializes replaces the delegates left by the
            // previous one.
            RegionContext.ExitExpressFitAction = OnCancel;
            RegionContext.CanExitExpressFitFunction = CanCancel;
        }

        protected override ObjectName GetHeaderTitle()
        {
            return null;
        }

        protected override async Task OnExit()
        {
            // Keeps IsBusy set for the whole disconnect; the Cancel footer command observes it, so
            // its CanExecute is re-queried on both changes.
            IsBusy = true;
            await HandleExit();
            // Raised only after the disconnect has completed, carrying Back = true.
            await Context.RaiseActionPerformed(new ParameterCollection { { "Back", true } });
            IsBusy = false;
        }

        private Task HandleExit()
        {
            return _ConnectionHandler.DisconnectAsync(EarSide.Both, true, true, true, false);
        }

        protected override string GetConcernedSideParameter()
        {
            return "DetectedSide";
        }

        protected abstract Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide mainContentsPerSide);

        /// <summary>
        /// Example: the subclass adds only a Left entry, so the count is 1 and the key is monaural,
        /// and a display entry for the opposite side is added to the same container. If the
        /// subclass adds two entries, or no monaural key, nothing is added.
        /// </summary>
        protected override async Task<IList<IInteractionContentPerSide>> CreateUserIteractionContentsCollection()
        {
            IList<IInteractionContentPerSide> userIteractionContentsCollection = new List<IInteractionContentPerSide>();

            IInteractionContentPerSide mainContentsPerSide = PresentationFactory.CreateInteractionContentsPerSide();
            await AddInteractionContentsForConcernedSide(mainContentsPerSide);
            userIteractionContentsCollection.Add(mainContentsPerSide);

            if (userIteractionContentsCollection.Count >= 1 && userIteractionContentsCollection[0].Count == 1)
            {
                if (userIteractionContentsCollection[0].Keys.Any(x => x.IsMonaural()))
                {
                    await AddDisplayContentForOtherSide(userIteractionContentsCollection[0]);
                }
            }
            return userIteractionContentsCollection;
        }

        private async Task AddDisplayContentForOtherSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            // The opposite of ConcernedSide is used, not the opposite of the key found above. It
            // is added only when that opposite side is itself monaural.
            EarSide otherSide = ConcernedSide.ReturnOppositeSide();
            if (otherSide.IsMonaural())
            {
                IObjectItemsViewModel itemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                itemsViewModel.Orientation = ItemOrientation.Vertical;
                itemsViewModel.AddContent(await GetDisplayContentForOtherSide(otherSide));
                interactionContentsPerSide.Add(otherSide, itemsViewModel);
            }
        }

        private IList<IBindableUIElementViewModel> GetSecondaryFooterItems()
        {
            IList<IBindableUIElementViewModel> footerItems = new List<IBindableUIElementViewModel>();
            // ObservesProperty raises CanExecuteChanged whenever IsBusy changes, so CanCancel is
            // evaluated again.
            var footerCommand = new DelegateCommand(async () => await OnCancel(), CanCancel).
                ObservesProperty(() => IsBusy);
            footerItems.Add(PresentationFactory.CreateFooterItem(footerCommand, GetString(RuntimeStrings.Cancel), null, Cancel, "", FooterButtonType.Secondary));
            return footerItems;
        }

        /// <summary>
        /// Also reached through RegionContext.CanExitExpressFitFunction by the host's Exit button;
        /// subclasses override it to block cancelling.
        /// </summary>
        protected virtual bool CanCancel()
        {
            return true;
        }

        /// <summary>
        /// Shared by the footer Cancel button and the host's Exit button. By default it asks the
        /// state machine to terminate.
        /// </summary>
        protected virtual Task OnCancel()
        {
            return Context.RequestTermination();
        }

        protected override void SetConcernedSide()
        {
            string value = GetConcernedSideParameter();
            // The key comes from GetConcernedSideParameter, so a subclass that overrides it reads
            // a different parameter.
            ConcernedSide = Context.Parameters[value].GetValueAs<EarSide>();
        }

        protected bool IsInDFUMode()
        {
            // A device in DFU mode on any side makes this true.
            var DFUSide = _ConnectionHandler.GetConnectedDeviceInDFUModeSide();
            return DFUSide != EarSide.None;
        }

        /// <summary>
        /// String keys that are passed to GetString for localized text.
        /// </summary>
        private static class RuntimeStrings
        {
            public const string RightInstrument = "3760";
            public const string LeftInstrument = "3761";
            public const string Continue = "4135";
            public const string Back = "7617";
            public const string Exit = "2937";
            public const string Cancel = "2190";
        }
    }
}
