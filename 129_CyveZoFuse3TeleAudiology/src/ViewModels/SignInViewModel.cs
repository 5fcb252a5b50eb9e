/*
 * Signs in through OpenTokService as soon as the step is initialized and reports the result to the
 * state machine context. Initialize disables the start button and shows progress, then starts the
 * sign-in and hands its result to a callback. The callback raises the action with IsSignedIn set
 * to true on success, or with null parameters on failure.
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
    public sealed class SignInViewModel : StartViewModel, ISignInViewModel
    {
        public SignInViewModel(IStringServiceViewModel stringServiceViewModel, ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator, IComponentFactory componentFactory, IBindableFactory bindableFactory)
            : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, bindableFactory)
        {
        }

        public override void Initialize()
        {
            // 1. base call
            base.Initialize();

            // 2. initialize start button: disables the start button and add a progress indicator
            InitializeStartButton();

            ParameterCollection parameters = null;
            // The parameters local is captured by the callback and stays null unless sign-in
            // succeeds, which is how failure reaches the context.
            OpenTokService.SignIn().Await(isSignedIn =>
            {
                if (isSignedIn)
                {
                    parameters = new ParameterCollection { { "IsSignedIn", true } };
                }

                Context.RaiseActionPerformed(parameters).Await();
            });
        }

        private void InitializeStartButton()
        {
            StartButton.IsEnabled = false;
            SetStartButtonProgressVisibility(true);
        }
    }
}
