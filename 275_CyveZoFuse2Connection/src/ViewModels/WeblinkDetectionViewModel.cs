/*
 * Screen for waiting until a tele-audiologist connection is set up. After base initialization it
 * hands its Context to the live-assistance initializer, which moves the flow on once the weblink
 * connects. It shows one vertical item holding a progress view with a wait message for both ears.
 * It never allows continuing on its own and disposes the initializer with itself.
 */
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StatemachinePresentation.ViewModels;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class WeblinkDetectionViewModel : ConnectionBaseViewModel, IWeblinkDetectionViewModel
    {
        private ILiveAssistanceInitializer _LiveAssistanceInitializer;

        public WeblinkDetectionViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, IStateMachineScreenLayout screenLayout,
        IInstrumentSideContentProvider sideContentProvider, ISystemStateService systemStateService, IStatemachinePresentationFactory presentationFactory
        , ILiveAssistanceInitializer liveAssistanceInitializer)
            : base(stringService, cyvezoDialogService, screenLayout, sideContentProvider, presentationFactory, systemStateService)
        {
            _LiveAssistanceInitializer = liveAssistanceInitializer;
        }

        public override async Task InitializeAsync()
        {
            // The guard keeps a repeated call from running Initialize again, which would subscribe
            // a second time and republish the handover command.
            if (IsInitializedAsync is false)
            {
                // ConfigureAwait(false) lets the following Initialize call continue off the
                // captured synchronization context.
                await base.InitializeAsync().ConfigureAwait(false);
                _LiveAssistanceInitializer.Initialize(Context);
            }
        }

        /// <summary>
        /// Always false; advancing comes from the initializer's RaiseActionPerformed call when the
        /// weblink reports Connected.
        /// </summary>
        protected override bool CanContinue()
        {
            return false;
        }

        /// <summary>
        /// Supplies the parameter name that identifies the concerned side for this screen.
        /// </summary>
        protected override string GetConcernedSideParameter()
        {
            return "LiveAssistanceSide";
        }

        /// <summary>
        /// The initializer is disposed after the base, which removes its teleaudiology session
        /// subscription.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            _LiveAssistanceInitializer.Dispose();
        }

        /// <summary>
        /// A null collection adds nothing, and a completed task is returned either way. The content
        /// is registered under EarSide.Both rather than for a single ear.
        /// </summary>
        protected override Task AddInteractionContentsForConcernedSide(IInteractionContentPerSide interactionContentsPerSide)
        {
            if (interactionContentsPerSide is not null)
            {
                var objectItemsViewModel = PresentationFactory.CreateObjectItemsViewModel();
                objectItemsViewModel.Orientation = ItemOrientation.Vertical;

                var priorityViewModel = PresentationFactory.CreateProgressViewModelContentViewModel();
                priorityViewModel.Content = PresentationFactory.CreateProgressViewModel(GetString(RuntimeStrings.NotifyInstruction), true, 100);

                objectItemsViewModel.AddContent(priorityViewModel);

                interactionContentsPerSide.Add(EarSide.Both, objectItemsViewModel);
            }
            return Task.CompletedTask;
        }

        private static class RuntimeStrings
        {
            public const string NotifyInstruction = "10394"; //  "Wait to establish a connection with the tele-audiologist|WeblinkDetectionView|Message"
        }
    }
}
