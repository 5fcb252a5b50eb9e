/*
 * Runs the session-creation step of a call. Initialize shows a keep-open "authenticating"
 * snackbar, publishes the session event and then starts stats. Once the web browser is
 * initialized, the view model asks the OpenTok service to create a session. It then raises a
 * single action on the context, carrying the cached call actions plus "IsOpenTokSessionCreated"
 * only when creation succeeded. Ending the call instead raises an action carrying just
 * "IsCallCanceled". Unlike the publisher step, this view model sets no timeout and subscribes to
 * no events.
 */
using System.Threading.Tasks;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine;
using CefSharp;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Material;
using Prism.Events;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public sealed class SessionViewModel : CallBaseViewModel, ISessionViewModel
    {
        internal static class RunTimeStringIDs
        {
            public const string Authenticating = "10604";
        }

        public object DockView { get; set; }
        public bool IsSessionDocked { get => true; }
        public bool IsSessionInitializing { get => false; }
        /// <summary>
        /// This returns true here, while the publisher view returns false. Every getter in this
        /// group is a constant.
        /// </summary>
        public bool IsSessionConnecting { get => true; }
        public bool IsSessionInProgress { get => false; }
        public bool IsSessionConnected { get => false; }
        public bool IsPatientVideoOn { get => false; }
        public bool IsPatientAudioOn { get => false; }
        public bool CanReadFromDataBase { get => false; }
        public WeblinkStatus WeblinkStatus { get => WeblinkStatus.NotActivated; }
        public bool SimulateRequested { get => false; }

        public SessionViewModel(IStringServiceViewModel stringServiceViewModel, ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator, IComponentFactory componentFactory, IPresentationFactory presentationFactory, IBindableFactory bindableFactory, IBindableKeyBoard bindableKeyBoard, IStartViewModel startViewModel, ICallActionsViewModel callActionsViewModel, ICallVolumeViewModel callVolumeViewModel, IChatViewModel chatViewModel, IStatsViewModel statsViewModel)
            : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, presentationFactory, bindableFactory, bindableKeyBoard, startViewModel, callActionsViewModel, callVolumeViewModel, chatViewModel, statsViewModel)
        {
            // End call raises an action on a fresh collection holding only "IsCallCanceled",
            // independent of Context.Parameters.
            CallActionsViewModel.Content.EndCallCompletedAction = () =>
            {
                var callParameters = new ParameterCollection();
                callParameters.Add("IsCallCanceled", true);
                return (Context as ITeleAudiologyContext).RaiseActionPerformed(callParameters);
            };
        }

        public override void Initialize()
        {
            base.Initialize();

            IsFallbackViewVisible = true;

            // The snackbar stays open, because of KeepOpen, until something else replaces it.
            ShowMaterialSnackbarItem(GetString(RunTimeStringIDs.Authenticating), SnackbarTypes.KeepOpen, IsSessionDocked);
            PublishTeleAudiologySessionEvent().Await(() =>
            {
                SetStatsRuns(IsSessionDocked);
            });
        }

        public override async Task InitializeWebBrowser(IWebBrowser webBrowser)
        {
            await base.InitializeWebBrowser(webBrowser);
            // A fresh collection is used, so the outcome is not added to Context.Parameters.
            var parameters = new ParameterCollection();
            
            // The result is awaited before any action is raised, so the action always reflects the
            // creation result.
            var sessionCreated = await OpenTokService.CreateSession().ConfigureAwait(false);

            // On failure the key is simply absent. The action is still raised, and it carries no
            // "IsOpenTokSessionCreated".
            if (sessionCreated)
            {
                parameters.Add("IsOpenTokSessionCreated", true);
            }

            // The cached call actions are merged into the same collection, so one action carries
            // both the outcome and the call state.
            parameters.Merge(CacheCallActions());
            await Context.RaiseActionPerformed(parameters);
        }
    }
}
