/*
 * Hosts a call screen in an embedded browser and owns three child view models (call actions, chat
 * and stats), each wrapped in a bindable content control. OnNavigatedTo holds incoming toggle
 * states and volume in nullable fields, and Initialize pushes them into the call actions.
 * CacheCallActions reads the current states back into a parameter collection under the same key
 * names. Once the browser is set up, the base's OpenTok wrapper is handed to every child. A
 * save-in-progress flag, driven by save start and completion events, blocks ending the call while
 * a save runs.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Prism.Events;
using Prism.Regions;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CefSharp;
using CyveZo.Fuse3.OpenTok.Events;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public class CallBaseViewModel : CefSharpBaseViewModel, ICallBaseViewModel
    {
        #region Fields

        /// <summary>
        /// Each restored setting stays null when its navigation parameter is absent, and Initialize
        /// then leaves that control at its default.
        /// </summary>
        private bool? _IsMicChecked;
        private bool? _IsCameraChecked;
        private bool? _IsChatChecked;
        private bool? _IsVolumeChecked;
        private int? _Volume;

        #endregion

        #region Properties

        /// <summary>
        /// True only between a SaveStartedEvent and the next SaveCompletedEvent, and reset to false
        /// by Initialize.
        /// </summary>
        protected bool IsInSave { get; private set; }
        public IBindableContentControlViewModel<ICallActionsViewModel> CallActionsViewModel { get; }
        public IBindableContentControlViewModel<IChatViewModel> ChatViewModel { get; }
        public IBindableContentControlViewModel<IStatsViewModel> StatsViewModel { get; }

        #endregion

        #region Constructor

        public CallBaseViewModel(
            IStringServiceViewModel stringServiceViewModel,
            ICyveZoDialogService cyvezoDialogService,
            IEventAggregator eventAggregator,
            IComponentFactory componentFactory,
            IPresentationFactory presentationFactory,
            IBindableFactory bindableFactory,
            IBindableKeyBoard bindableKeyBoard,
            IStartViewModel startViewModel,
            ICallActionsViewModel callActionsViewModel,
            ICallVolumeViewModel callVolumeViewModel,
            IChatViewModel chatViewModel,
            IStatsViewModel statsViewModel)
            : base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, presentationFactory, bindableFactory, bindableKeyBoard, startViewModel)
        {
            // The wrappers and their content are set only when the base supplies a factory; the
            // three properties are get-only, so this constructor is the only place they can be
            // assigned.
            if (BindableFactory != null)
            {
                CallActionsViewModel = BindableFactory.CreateBindableContentControlViewModel<ICallActionsViewModel>();
                CallActionsViewModel.Content = callActionsViewModel;
                ChatViewModel = BindableFactory.CreateBindableContentControlViewModel<IChatViewModel>();
                ChatViewModel.Content = chatViewModel;
                StatsViewModel = BindableFactory.CreateBindableContentControlViewModel<IStatsViewModel>();
                StatsViewModel.Content = statsViewModel;
            }
        }

        #endregion

        #region Methods

        public override void Initialize()
        {
            // Children are initialized before the restored states are applied, so the values land
            // on controls that are already set up.
            base.Initialize();
            CallActionsViewModel.Content.Initialize();
            ChatViewModel.Content.Initialize();
            StatsViewModel.Content.Initialize();

            // Mic and camera get the stored state and then have their command run when it can
            // execute, whereas the chat and volume toggles only get IsChecked set.
            if (_IsMicChecked.HasValue)
            {
                CallActionsViewModel.Content.SetMicState(_IsMicChecked);

                if (CallActionsViewModel.Content.MicAction.Command.CanExecute(null))
                {
                    CallActionsViewModel.Content.MicAction.Command.Execute(null);
                }
            }

            if (_IsCameraChecked.HasValue)
            {
                CallActionsViewModel.Content.SetCameraState(_IsCameraChecked);

                if (CallActionsViewModel.Content.CameraAction.Command.CanExecute(null))
                {
                    CallActionsViewModel.Content.CameraAction.Command.Execute(null);
                }
            }

            if(_IsChatChecked.HasValue)
            {
                CallActionsViewModel.Content.ChatAction.IsChecked = _IsChatChecked;
            }

            if(_IsVolumeChecked.HasValue)
            {
                CallActionsViewModel.Content.VolumeAction.IsChecked = _IsVolumeChecked;
            }

            if(_Volume.HasValue)
            {
                // The slider value is written directly, so a Volume parameter of 40 sets the
                // slider to 40.
                CallActionsViewModel.Content.CallVolumeViewModel.Content.VolumeAction.Value = _Volume.Value;
            }

            // Save events are subscribed here rather than in the constructor, so they are handled
            // only once the screen has been initialized.
            IsInSave = false;
            SubscribeToEvents();
        }

        /// <summary>
        /// Reads .Value on each toggle's nullable IsChecked, so each of the three toggles must hold
        /// a value when this is called; the key names match those OnNavigatedTo reads.
        /// </summary>
        public ParameterCollection CacheCallActions()
        {
            var parameter = new ParameterCollection();
            parameter.Add("IsMicChecked", CallActionsViewModel.Content.MicAction.IsChecked.Value);
            parameter.Add("IsCameraChecked", CallActionsViewModel.Content.CameraAction.IsChecked.Value);
            parameter.Add("IsChatChecked", CallActionsViewModel.Content.ChatAction.IsChecked.Value);
            parameter.Add("Volume", CallActionsViewModel.Content.CallVolumeViewModel.Content.VolumeAction.Value);

            return parameter;
        }

        public override async Task InitializeWebBrowser(IWebBrowser webBrowser)
        {
            // Base browser setup is awaited before OpenTokJSWrapperViewModel is handed to the four
            // consumers, including the volume view model nested in the call actions.
            await base.InitializeWebBrowser(webBrowser);
            CallActionsViewModel.Content.InitializeWrapper(OpenTokJSWrapperViewModel);
            CallActionsViewModel.Content.CallVolumeViewModel.Content.InitializeWrapper(OpenTokJSWrapperViewModel);
            ChatViewModel.Content.InitializeWrapper(OpenTokJSWrapperViewModel);
            StatsViewModel.Content.InitializeWrapper(OpenTokJSWrapperViewModel);
        }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            base.OnNavigatedTo(navigationContext);

            // The null-conditional leaves the field null when the entry is missing; Volume is read
            // as int? so it can stay null as well.
            _IsMicChecked = Context.Parameters["IsMicChecked"]?.GetValueAs<bool>();
            _IsCameraChecked = Context.Parameters["IsCameraChecked"]?.GetValueAs<bool>();
            _IsChatChecked = Context.Parameters["IsChatChecked"]?.GetValueAs<bool>();
            _IsVolumeChecked = Context.Parameters["IsVolumeChecked"]?.GetValueAs<bool>();
            _Volume = Context.Parameters["Volume"]?.GetValueAs<int?>();
        }

        public override void OnKeyDownCommand(KeyCommandParameter parameter)
        {
            base.OnKeyDownCommand(parameter);

            // HasFlag only tests that Alt and Shift are present, so Ctrl+Alt+Shift+T also toggles
            // the stats; a null parameter is ignored.
            if (parameter != null && parameter.ModifierKeys.HasFlag(ModifierKeys.Alt) && parameter.ModifierKeys.HasFlag(ModifierKeys.Shift) && parameter.Key == Key.T)
            {
                StatsViewModel.Content.ToggleStats();
            }
        }

        /// <summary>
        /// Docked stats use smaller text, with an Element header and Body rows; undocked stats use
        /// a bold H3 header and Element rows.
        /// </summary>
        public void SetStatsRuns(bool isDocked)
        {
            SetHeaderRun(isDocked);
            SetRun(isDocked);
        }

        #endregion
        #region Dispose method

        [ExcludeFromCodeCoverage]
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Handlers are removed before the children are disposed, so the save handlers no
            // longer touch the call actions once they are torn down.
            UnsubscribeToEvents();
            CallActionsViewModel.Content.Dispose();
            ChatViewModel.Content.Dispose();
            StatsViewModel.Content.Dispose();
        }

        #endregion

        #region Events

        private void SubscribeToEvents()
        {
            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<SaveStartedEvent>().Subscribe(OnSaveStartedEvent);
                EventAggregator.GetEvent<SaveCompletedEvent>().Subscribe(OnSaveCompleted);
            }
        }

        private void UnsubscribeToEvents()
        {
            if (EventAggregator != null)
            {
                EventAggregator.GetEvent<SaveStartedEvent>().Unsubscribe(OnSaveStartedEvent);
                EventAggregator.GetEvent<SaveCompletedEvent>().Unsubscribe(OnSaveCompleted);
            }
        }

        private void OnSaveStartedEvent(EventArgs obj)
        {
            IsInSave = true;

            // CanEndCall is changed only when the content exists and already holds a value, so a
            // null CanEndCall stays null through the save.
            if (CallActionsViewModel?.Content?.CanEndCall != null)
            {
                CallActionsViewModel.Content.CanEndCall = false;
            }
        }

        private void OnSaveCompleted(EventArgs obj)
        {
            // Mirrors OnSaveStartedEvent: the flag clears and ending the call is allowed again.
            IsInSave = false;

            if (CallActionsViewModel?.Content?.CanEndCall != null)
            {
                CallActionsViewModel.Content.CanEndCall = true;
            }
        }

        private void SetHeaderRun(bool isDocked)
        {
            // A new run is created on each call and replaces the stats template rather than
            // changing the old one.
            IRunViewModel run = PresentationFactory.CreateRunViewModel();

            if (isDocked)
            {
                run.FontSize = FontSize.Element;
            }
            else
            {
                run.FontSize = FontSize.H3;
                run.FontWeight = FontWeight.Bold;
            }

            StatsViewModel.Content.HeaderRunTemplate = run;
        }

        private void SetRun(bool isDocked)
        {
            IRunViewModel run = PresentationFactory.CreateRunViewModel();

            if (isDocked)
            {
                run.FontSize = FontSize.Body;
            }
            else
            {
                run.FontSize = FontSize.Element;
            }

            StatsViewModel.Content.RunTemplate = run;
        }

        #endregion
    }
}
