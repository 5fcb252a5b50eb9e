/*
 * Checks for an internet connection when the step is initialized and passes the result to the
 * state machine context. Initialize disables the start button and shows progress, then calls
 * InternetConnectionHelper.CheckInternetConnection. Its callback raises the action with a
 * HasInternet entry holding true or false.
 */
using Prism.Events;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public sealed class VerifyInternetConnectionViewModel : StartViewModel, IVerifyInternetConnectionViewModel
    {
        public VerifyInternetConnectionViewModel(IStringServiceViewModel stringServiceViewModel, ICyveZoDialogService cyvezoDialogService, IEventAggregator eventAggregator, IComponentFactory componentFactory, IBindableFactory bindableFactory)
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
            InternetConnectionHelper.CheckInternetConnection().Await(isConnected =>
            {
                // Unlike the sign-in and session steps, the flag is sent for both outcomes, so
                // when offline the receiver gets an explicit false instead of null parameters.
                parameters = new ParameterCollection { { "HasInternet", isConnected } };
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
