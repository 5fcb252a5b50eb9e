/*
 * Asks OpenTokService to validate the create-session request when the step begins and passes the
 * result to the state machine context. Initialize disables the start button and shows its progress
 * indicator while the request runs. InitializeAsync then raises the action with IsSessionCreated
 * set to true on success, or with null parameters otherwise.
 */
using Prism.Events;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public sealed class CreateSessionViewModel : StartViewModel, ICreateSessionViewModel
    {
        public CreateSessionViewModel(IStringServiceViewModel stringServiceViewModel, ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator, IComponentFactory componentFactory, IBindableFactory bindableFactory)
            : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, bindableFactory)
        {
        }

        public override void Initialize()
        {
            // 1. base call
            base.Initialize();

            // 2. initialize start button: disables the start button and add a progress indicator
            InitializeStartButton();
        }

        public async override System.Threading.Tasks.Task InitializeAsync()
        {
            ParameterCollection parameters = null;
            // ConfigureAwait(false) means the rest of the method, including RaiseActionPerformed,
            // may resume on a thread-pool thread rather than the caller's context.
            bool isSessionCreated = await OpenTokService.ValidateCreateSessionRequest().ConfigureAwait(false);
            if(isSessionCreated)
            {
                parameters = new ParameterCollection { { "IsSessionCreated", true } };
            }

            await Context.RaiseActionPerformed(parameters);
        }

        private void InitializeStartButton()
        {
            StartButton.IsEnabled = false;
            SetStartButtonProgressVisibility(true);
        }
    }
}
