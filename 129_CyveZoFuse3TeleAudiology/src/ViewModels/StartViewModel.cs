/*
 * Builds the tele-audiology start button. The button wraps a content control holding an action
 * item whose text comes from a runtime string and whose thumbnail holds an indeterminate progress
 * bar. Clicking it resolves ITeleAudiologyContext from the container and calls
 * InitiateTeleAudiology. SetStartButtonProgressVisibility switches the thumbnail and the progress
 * bar together; derived views use it for their busy state. HasInternetConnection checks
 * connectivity and removes "HasInternet" from the context parameters when offline.
 */
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine;
using CyveZo.XPlatform.Common;
using Prism.Ioc;
using Prism.Events;
using System.Threading.Tasks;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Automation.TeleAudiology;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public class StartViewModel : BaseTeleAudiologyViewModel, IStartViewModel
    {
        private readonly IBindableFactory _BindableFactory;
        private readonly IComponentFactory _ComponentFactory;

        /// <summary>
        /// Created before StartButton because CreateStartButton places this bar in the action
        /// item's thumbnail.
        /// </summary>
        private IBindableProgressBarViewModel _StartButtonProgress;

        public IBindableButtonViewModel<IBindableContentControlViewModel<IActionItemViewModel<IBindableContentControlViewModel<ObjectName>>>> StartButton { get; }

        public StartViewModel(
            IStringServiceViewModel stringServiceViewModel,
            ICyveZoDialogService cyvezoDialogService,
            IEventAggregator eventAggregator,
            IComponentFactory componentFactory,
            IBindableFactory bindableFactory
            ) : base(stringServiceViewModel, cyvezoDialogService, eventAggregator)
        {
            this._ComponentFactory = componentFactory;
            this._BindableFactory = bindableFactory;

            // This order is required: if StartButton were created first, its thumbnail would
            // receive a null progress bar.
            _StartButtonProgress = CreateStartButtonProgress();
            StartButton = CreateStartButton();
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public void SetStartButtonProgressVisibility(bool isVisible)
        {
            // Both flags are set together: the thumbnail slot and the bar inside it must both be
            // visible for the indicator to appear, and both hidden to remove it.
            this.StartButton.Content.Content.IsContentThumbnailVisible = isVisible;
            this._StartButtonProgress.IsVisible = isVisible;
        }

        public async Task<bool> HasInternetConnection()
        {
            // Uses Context, so it needs OnNavigatedTo to have set a non-null context.
            var hasInternet = await InternetConnectionHelper.CheckInternetConnection();

            if (!hasInternet)
            {
                // Only the offline case changes the parameters; a successful check does not add
                // the key.
                this.Context.Parameters.Remove("HasInternet");
            }

            return hasInternet;
        }

        private IBindableProgressBarViewModel CreateStartButtonProgress()
        {
            var startButtonProgress = this._BindableFactory.CreateBindableProgressBarViewModel();
            // Indeterminate because no progress value is ever set. Hidden until
            // SetStartButtonProgressVisibility(true) is called.
            startButtonProgress.IsIndeterminate = true;
            startButtonProgress.IsVisible = false;

            return startButtonProgress;
        }

        private IBindableButtonViewModel<IBindableContentControlViewModel<IActionItemViewModel<IBindableContentControlViewModel<ObjectName>>>> CreateStartButton()
        {
            var startButtonContentViewModel = this._BindableFactory.CreateBindableContentControlViewModel<ObjectName>();
            startButtonContentViewModel.Content = GetString(RunTimeStringIDs.StartTA);
            startButtonContentViewModel.VerticalAlignment = Fuse3.Bindable.Interfaces.VerticalAlignment.Center;

            var startButtonActionViewModel = this._ComponentFactory.CreateActionItemViewModel<IBindableContentControlViewModel<ObjectName>>();
            startButtonActionViewModel.Content = startButtonContentViewModel;
            startButtonActionViewModel.UseContentThumbnailMargins = false;
            startButtonActionViewModel.ContentThumbnail.Content = _StartButtonProgress;
            // Starts hidden to match the hidden progress bar.
            startButtonActionViewModel.IsContentThumbnailVisible = false;

            var contentControlViewModel = this._BindableFactory.CreateBindableContentControlViewModel<IActionItemViewModel<IBindableContentControlViewModel<ObjectName>>>();
            contentControlViewModel.Content = startButtonActionViewModel;

            var startButtonViewModel = this._BindableFactory.CreateBindableButtonViewModel<IBindableContentControlViewModel<IActionItemViewModel<IBindableContentControlViewModel<ObjectName>>>>();
            startButtonViewModel.Content = contentControlViewModel;
            // The same automation ID is given to the analytics command and to the button. The
            // delegate is synchronous, so the async connect runs through Await.
            startButtonViewModel.Command = new AnalyticsDelegateCommand(() => OnConnectAsync().Await(), TeleAudiologyAutomationIds.StartAction);
            startButtonViewModel.AutomationId = TeleAudiologyAutomationIds.StartAction;

            return startButtonViewModel;
        }

        private Task OnConnectAsync()
        {
            // Resolved from the Prism container rather than read from the Context property, so a
            // click does not depend on OnNavigatedTo having set Context.
            var context = ContainerLocator.Container.Resolve<ITeleAudiologyContext>();
            return context.InitiateTeleAudiology();
        }

        /// <summary>
        /// Runtime string ID passed to GetString for the button caption in CreateStartButton.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string StartTA = "10195";
        }
    }
}
