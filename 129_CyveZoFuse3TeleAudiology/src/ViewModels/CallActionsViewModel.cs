/*
 * Drives the button bar of a video call by building buttons for chat, a new-message notice,
 * microphone, camera, volume and hanging up, each tied to a command whose enable check reads
 * connection flags kept on this view model. Those flags are copied from a call wrapper passed in
 * later through InitializeWrapper, which also hooks the wrapper's change events and the session's
 * incoming signals. Microphone and camera presses refresh their icon and tooltip, then ask the
 * publisher to send or stop audio or video. Hanging up may first show a confirmation dialog whose
 * do-not-show choice is stored, and otherwise runs EndCallCompletedAction directly.
 */
using System;
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.OpenTok.Events;
using CyveZo.XPlatform.OpenTok.Signals;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common.Validation;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse3.Automation.TeleAudiology;
using System.Threading.Tasks;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.UICommon;
using BaseViewModel = CyveZo.Fuse3.Presentation.BaseViewModel;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public sealed class CallActionsViewModel : BaseViewModel, ICallActionsViewModel
    {
        /// <summary>
        /// Used by every Create helper and for the volume panel holder, so it must be assigned
        /// before those helpers run; the constructor checks it is non-null.
        /// </summary>
        private readonly IBindableFactory _BindableFactory;
        /// <summary>
        /// Read only when hanging up; when null, the confirmation dialog is skipped because the
        /// null-conditional read falls back to false.
        /// </summary>
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        /// <summary>
        /// Null until InitializeWrapper runs; the mute and video commands read it without a null
        /// check, so the wrapper must be supplied before they execute.
        /// </summary>
        private IOpenTokJSWrapperViewModel _OpenTokJSWrapperViewModel;
        /// <summary>
        /// Keeps the cleanup in Dispose from running more than once.
        /// </summary>
        private bool _IsDisposed;
        private bool _IsPublisherConnected;
        private bool _IsSubscriberConnected;
        private bool _CanEndCall;
        /// <summary>
        /// Set when a chat message from the other side arrives while the chat panel is closed, and
        /// cleared when chat is opened.
        /// </summary>
        private bool _HasNewMessaged;

        public IBindableSimpleToggleButtonViewModel<IconTypes> ChatAction { get; }

        /// <summary>
        /// Starts hidden and is shown only by the signal handler.
        /// </summary>
        public IBindableSimpleButtonViewModel<IconTypes> NewMessageAction { get; }

        public IBindableSimpleToggleButtonViewModel<IconTypes> MicAction { get; }

        public IBindableSimpleToggleButtonViewModel<IconTypes> CameraAction { get; }

        public IBindableSimpleToggleButtonViewModel<IconTypes> VolumeAction { get; }

        public IBindableSimpleButtonViewModel<IconTypes> EndCallAction { get; }

        /// <summary>
        /// Holds the volume panel; VolumeAction toggles its visibility, and its content is
        /// initialized, wired to the wrapper and disposed together with this view model.
        /// </summary>
        public IBindableContentControlViewModel<ICallVolumeViewModel> CallVolumeViewModel { get; }

        /// <summary>
        /// Has no change notification, so SetIsPublisherConnecting refreshes the dependent commands
        /// by hand.
        /// </summary>
        public bool IsPublisherConnecting { get; private set; }

        public bool IsPublisherConnected
        {
            get { return _IsPublisherConnected; }
            private set { SetProperty(ref _IsPublisherConnected, value); }
        }

        public bool IsSubscriberConnected
        {
            get { return _IsSubscriberConnected; }
            private set { SetProperty(ref _IsSubscriberConnected, value); }
        }

        /// <summary>
        /// Public setter lets outside code block hanging up even while connected; the end-call
        /// command observes this property.
        /// </summary>
        public bool CanEndCall
        {
            get { return _CanEndCall; }

            set { SetProperty(ref _CanEndCall, value); }
        }

        public bool HasNewMessaged
        {
            get { return _HasNewMessaged; }
            private set { SetProperty(ref _HasNewMessaged, value); }
        }

        /// <summary>
        /// Finishes the call; it is either awaited directly or handed to the dialog as its positive
        /// action, and when null, hanging up does nothing further.
        /// </summary>
        public Func<Task> EndCallCompletedAction { get; set; }

        /// <summary>
        /// Keys passed to GetString for tooltips and dialog text.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string EndCall = "10367";
            public const string PauseAudio = "10364";
            public const string PauseVideo = "10366";
            public const string ShowChat = "10377";
            public const string StartAudio = "10363";
            public const string StartVideo = "10365";
            public const string Volume = "1755";
            public const string DoNotShowAgain = "8892";
            public const string Yes = "843"; 
            public const string No = "841"; 
            public const string LiveAssistEndSessionTitle = "10594";
            public const string LiveAssistEndSessionMessage = "10595";
        }

        /// <summary>
        /// Builds every button first, then the volume holder; only bindableFactory is checked for
        /// null.
        /// </summary>
        public CallActionsViewModel(IStringServiceViewModel stringServiceViewModel, ICyveZoDialogService cyvezoDialogService, IBindableFactory bindableFactory, ICallVolumeViewModel callVolumeViewModel,
                                    IFittingAPIConnectionHandler connectionHandler)
            : base(stringServiceViewModel, cyvezoDialogService)
        {
            ArgumentValidator.VerifyParamsNonNull(bindableFactory);

            _BindableFactory = bindableFactory;
            _ConnectionHandler = connectionHandler;
            // The Create helpers read _BindableFactory, so this order must keep the assignment
            // above them.
            ChatAction = CreateChatAction();
            NewMessageAction = CreateNewMessageAction();
            MicAction = CreateMicAction();
            CameraAction = CreateCameraAction();
            VolumeAction = CreateVolumeAction();
            EndCallAction = CreateEndCallAction();
            CallVolumeViewModel = _BindableFactory?.CreateBindableContentControlViewModel<ICallVolumeViewModel>();
            CallVolumeViewModel.Content = callVolumeViewModel;
            // The volume panel starts hidden; OnShowVolume flips this flag.
            CallVolumeViewModel.IsVisible = false;
            // Starting true means hang-up is gated only by the connection flags until outside code
            // clears it.
            CanEndCall = true;
        }

        public override void Initialize()
        {
            base.Initialize();
            CallVolumeViewModel.Content.Initialize();
        }

        /// <summary>
        /// Detaches from the previous wrapper before storing the new one, so handlers never stay on
        /// an old wrapper and are not attached twice when the same wrapper is passed again.
        /// </summary>
        public void InitializeWrapper(IOpenTokJSWrapperViewModel openTokJSWrapperViewModel)
        {
            UnsubscribeToEvents();
            _OpenTokJSWrapperViewModel = openTokJSWrapperViewModel;
            SubscribeToEvents();
            CallVolumeViewModel.Content.InitializeWrapper(openTokJSWrapperViewModel);
            // Copies the current state because the change events only report changes that happen
            // after subscribing.
            IsPublisherConnected = _OpenTokJSWrapperViewModel.IsPublisherConnected;
            IsSubscriberConnected = _OpenTokJSWrapperViewModel.IsSubscriberConnected;
        }

        /// <summary>
        /// The null-conditional casts skip any command that is not a DelegateCommand, leaving its
        /// enabled state stale.
        /// </summary>
        public void SetIsPublisherConnecting(bool isPublisherConnecting)
        {
            IsPublisherConnecting = isPublisherConnecting;
            (MicAction.Command as Prism.Commands.DelegateCommand)?.RaiseCanExecuteChanged();
            (CameraAction.Command as Prism.Commands.DelegateCommand)?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Passing no value keeps the current checked state and only refreshes icon and tooltip;
        /// checked means muted, so SetMicState(true) shows MicrophoneOff with the start-audio
        /// tooltip.
        /// </summary>
        public void SetMicState(bool? isChecked = null)
        {
            if (isChecked.HasValue)
            {
                MicAction.IsChecked = isChecked;
            }

            if (MicAction.IsChecked.Value)
            {
                MicAction.Content.Content = IconTypes.MicrophoneOff;
                MicAction.ToolTip = GetString(RunTimeStringIDs.StartAudio);
            }
            else
            {
                MicAction.Content.Content = IconTypes.MicrophoneOn;
                MicAction.ToolTip = GetString(RunTimeStringIDs.PauseAudio);
            }
        }

        /// <summary>
        /// Mirrors SetMicState: checked means video is paused, so the icon becomes CameraOff and
        /// the tooltip offers to start video.
        /// </summary>
        public void SetCameraState(bool? isChecked = null)
        {
            if (isChecked.HasValue)
            {
                CameraAction.IsChecked = isChecked;
            }

            if (CameraAction.IsChecked.Value)
            {
                CameraAction.Content.Content = IconTypes.CameraOff;
                CameraAction.ToolTip = GetString(RunTimeStringIDs.StartVideo);
            }
            else
            {
                CameraAction.Content.Content = IconTypes.CameraOn;
                CameraAction.ToolTip = GetString(RunTimeStringIDs.PauseVideo);
            }
        }

        /// <summary>
        /// The flag check makes repeated calls harmless, and managed cleanup (volume content and
        /// event handlers) runs only when disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (!_IsDisposed)
            {
                if (disposing)
                {
                    CallVolumeViewModel.Content.Dispose();
                    UnsubscribeToEvents();
                }

                _IsDisposed = true;
            }
        }

        /// <summary>
        /// SignalReceived is attached only if the session exists at this moment; a session created
        /// later is not hooked until InitializeWrapper runs again.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (_OpenTokJSWrapperViewModel != null)
            {
                _OpenTokJSWrapperViewModel.IsPublisherConnectedChanged += OpenTokJSWrapperViewModel_IsPublisherConnectedChanged;
                _OpenTokJSWrapperViewModel.IsSubscriberConnectedChanged += OpenTokJSWrapperViewModel_IsSubscriberConnectedChanged;
                if (_OpenTokJSWrapperViewModel.OpenTokSession != null)
                {
                    _OpenTokJSWrapperViewModel.OpenTokSession.SignalReceived += OpenTokSession_SignalReceived;
                }
            }
        }

        private void UnsubscribeToEvents()
        {
            if (_OpenTokJSWrapperViewModel != null)
            {
                _OpenTokJSWrapperViewModel.IsPublisherConnectedChanged -= OpenTokJSWrapperViewModel_IsPublisherConnectedChanged;
                _OpenTokJSWrapperViewModel.IsSubscriberConnectedChanged -= OpenTokJSWrapperViewModel_IsSubscriberConnectedChanged;
                if (_OpenTokJSWrapperViewModel.OpenTokSession != null)
                {
                    _OpenTokJSWrapperViewModel.OpenTokSession.SignalReceived -= OpenTokSession_SignalReceived;
                }
            }
        }

        /// <summary>
        /// Re-reads the wrapper rather than the event arguments; the setter's notification makes
        /// the end-call command re-run CanDisconnect.
        /// </summary>
        private void OpenTokJSWrapperViewModel_IsPublisherConnectedChanged(object sender, EventArgs e)
        {
            IsPublisherConnected = _OpenTokJSWrapperViewModel.IsPublisherConnected;
        }

        /// <summary>
        /// Besides the end-call command, the volume command observes this property, so subscriber
        /// changes enable or disable both.
        /// </summary>
        private void OpenTokJSWrapperViewModel_IsSubscriberConnectedChanged(object sender, EventArgs e)
        {
            IsSubscriberConnected = _OpenTokJSWrapperViewModel.IsSubscriberConnected;
        }

        private void OpenTokSession_SignalReceived(object sender, OpenTokSignalEventArgs e)
        {
            // The negated null-conditional yields null when the wrapper is missing, and null ==
            // true is false, so the message counts only when IsOwnSignal returns false and the
            // signal type maps to a chat message.
            if (!_OpenTokJSWrapperViewModel?.IsOwnSignal(e?.From) == true && e.Type.DataChannelFromString() == DataChannel.ChatMessage)
            {
                // With the chat panel open the message is already visible, so no notice is raised.
                if (!ChatAction.IsChecked.Value)
                {
                    NewMessageAction.IsVisible = true;
                    // Setting this re-evaluates NewMessageAction's command, which observes it.
                    HasNewMessaged = true;
                }
            }
        }

        private IBindableSimpleToggleButtonViewModel<IconTypes> CreateChatAction()
        {
            var button = _BindableFactory.CreateBindableSimpleToggleButtonViewModel<IconTypes>();
            button.SetContent(IconTypes.ChatBubble);
            button.ToolTip = GetString(CallActionsViewModel.RunTimeStringIDs.ShowChat);
            // The chat button's checked command clears the new-message notice.
            button.CheckedCommand = new AnalyticsDelegateCommand(ClearNewMessages, TeleAudiologyAutomationIds.ChatAction);
            button.AutomationId = TeleAudiologyAutomationIds.ChatAction;
            return button;
        }

        private IBindableSimpleButtonViewModel<IconTypes> CreateNewMessageAction()
        {
            var button = _BindableFactory.CreateBindableSimpleButtonViewModel<IconTypes>();
            button.SetContent(IconTypes.ChatNotification);
            // Enabled through CanNewMessageAction, re-checked whenever HasNewMessaged changes.
            button.Command = new AnalyticsDelegateCommand(OnNewMessageAction, CanNewMessageAction, TeleAudiologyAutomationIds.NewMessageAction).ObservesProperty(() => HasNewMessaged);
            button.IsVisible = false;
            button.AutomationId = TeleAudiologyAutomationIds.NewMessageAction;
            return button;
        }

        private IBindableSimpleToggleButtonViewModel<IconTypes> CreateMicAction()
        {
            var button = _BindableFactory.CreateBindableSimpleToggleButtonViewModel<IconTypes>();
            button.SetContent(IconTypes.MicrophoneOn);
            // The async handler runs through the Await extension; CanMuteUnmuteAudio blocks the
            // press while the publisher is connecting.
            button.Command = new AnalyticsDelegateCommand(() => OnMuteUnmuteAudioAsync().Await(), CanMuteUnmuteAudio, TeleAudiologyAutomationIds.MicAction);
            button.ToolTip = GetString(CallActionsViewModel.RunTimeStringIDs.PauseAudio);
            button.AutomationId = TeleAudiologyAutomationIds.MicAction;
            return button;
        }

        private IBindableSimpleToggleButtonViewModel<IconTypes> CreateCameraAction()
        {
            var button = _BindableFactory.CreateBindableSimpleToggleButtonViewModel<IconTypes>();
            button.SetContent(IconTypes.CameraOn);
            button.Command = new AnalyticsDelegateCommand(() => OnShowHideVideoAsync().Await(), CanShowHideVideo, TeleAudiologyAutomationIds.CameraAction);
            button.ToolTip = GetString(CallActionsViewModel.RunTimeStringIDs.PauseVideo);
            button.AutomationId = TeleAudiologyAutomationIds.CameraAction;
            return button;
        }

        private IBindableSimpleToggleButtonViewModel<IconTypes> CreateVolumeAction()
        {
            var button = _BindableFactory.CreateBindableSimpleToggleButtonViewModel<IconTypes>();
            button.SetContent(IconTypes.VolumeOn);
            button.Command = new AnalyticsDelegateCommand(OnShowVolume, CanShowVolume, TeleAudiologyAutomationIds.VolumeAction).ObservesProperty(() => IsSubscriberConnected);
            button.ToolTip = GetString(CallActionsViewModel.RunTimeStringIDs.Volume);
            button.AutomationId = TeleAudiologyAutomationIds.VolumeAction;
            return button;
        }

        private IBindableSimpleButtonViewModel<IconTypes> CreateEndCallAction()
        {
            var button = _BindableFactory.CreateBindableSimpleButtonViewModel<IconTypes>();
            button.SetContent(IconTypes.PhoneHangUp);
            button.ToolTip = GetString(CallActionsViewModel.RunTimeStringIDs.EndCall);
            // The three observed properties are exactly the inputs of CanDisconnect, so any change
            // among them refreshes the hang-up button.
            button.Command = new AnalyticsDelegateCommand(() => OnDisconnectAsync().Await(), CanDisconnect, TeleAudiologyAutomationIds.DisconnectAction).ObservesProperty(() => IsPublisherConnected)
                                                                                                                               .ObservesProperty(() => IsSubscriberConnected)
                                                                                                                               .ObservesProperty(() => CanEndCall);
            button.AutomationId = TeleAudiologyAutomationIds.DisconnectAction;
            return button;
        }

        private bool CanDisconnect()
        {
            // Example: publisher false, subscriber true and CanEndCall true gives true; with
            // CanEndCall false the result is false whatever the connections are.
            return (IsPublisherConnected || IsSubscriberConnected) && CanEndCall;
        }

        /// <summary>
        /// The dialog is shown only when the stored prompt setting says to display it and the
        /// connection handler reports a connection; every other path awaits the callback directly.
        /// </summary>
        private async Task OnDisconnectAsync()
        {
            // Compared with == true, so any result other than true skips the prompt.
            if (MessageInteractionHelpers.GetDisplayMessage("LiveAssistEndSessionPrompt") == true)
            {
                if (_ConnectionHandler?.IsConnected ?? false)
                {
                    // The callback is passed as PositiveAction instead of being awaited here, and
                    // both answers can trigger the do-not-show choice.
                    var messageViewParameter = new MessageViewParameter
                        {
                            Message = GetString(RunTimeStringIDs.LiveAssistEndSessionMessage),
                            Thumbnail = ProgressStates.Error,
                            PositiveLabel = GetString(RunTimeStringIDs.Yes),
                            PositiveAction = EndCallCompletedAction,
                            NegativeLabel = GetString(RunTimeStringIDs.No),
                            DoNotShowLabel = GetString(RunTimeStringIDs.DoNotShowAgain),
                            IsDoNotShowTriggeredOnPositiveAction = true,
                            IsDoNotShowTriggeredOnNegativeAction = true
                    };
                
                    var dialogParameters = new DialogParameters();
                    dialogParameters.Add("Title", GetString(RunTimeStringIDs.LiveAssistEndSessionTitle));
                    dialogParameters.Add("MessageViewParameter", messageViewParameter);
                    IDialogParameters settingsDialogParameters = dialogParameters;

                    // When the dialog service is null, an empty DialogResult is awaited instead,
                    // so the closing step finds no do-not-show value and changes nothing.
                    var dialogResult = await (CyveZoDialogService?.ShowDialogAsync("MessageView", settingsDialogParameters, isBlur: true, null, TeleAudiologyAutomationIds.EndCallDialog)
                                           ?? Task.FromResult<IDialogResult>(new DialogResult()));

                    await OnConnectOrSimulateDialogClosed(dialogResult);
                    // Returns so the callback is not also awaited below the dialog branch.
                    return;
                }
            }
           
            // A null callback yields a completed task, so the method simply finishes.
            await (EndCallCompletedAction?.Invoke() ?? Task.CompletedTask);
        }

        /// <summary>
        /// Runs synchronously; the returned task is always already completed.
        /// </summary>
        private Task OnConnectOrSimulateDialogClosed(IDialogResult dialogResult)
        {
            bool isDoNotShowAgain = false;
            // The stored flag changes only when the dialog's parameters actually contain
            // "IsDoNotShow"; when the key is absent, isDoNotShowAgain stays false and the setting
            // is left alone. SetDisplayMessage's flag is "do not show": the lookup's success (true)
            // puts the prompt on the do-not-show list.
            var isDoNotShow = (bool?)dialogResult?.Parameters?.SafeTryGetValue<bool>("IsDoNotShow", out isDoNotShowAgain) ?? false;
            if (isDoNotShowAgain)
            {
                MessageInteractionHelpers.SetDisplayMessage("LiveAssistEndSessionPrompt", isDoNotShow);
            }
            return Task.CompletedTask;
        }

        private bool CanNewMessageAction()
        {
            // The notice button works only while a message is pending and the chat panel is
            // closed.
            return HasNewMessaged && !ChatAction.IsChecked.Value;
        }

        private void OnNewMessageAction()
        {
            // Opens the chat panel, then clears the notice explicitly rather than relying on the
            // checked command.
            ChatAction.IsChecked = true;
            ClearNewMessages();
        }

        private void ClearNewMessages()
        {
            HasNewMessaged = false;
            NewMessageAction.IsVisible = false;
        }

        private bool CanMuteUnmuteAudio()
        {
            // SetIsPublisherConnecting raises CanExecuteChanged, so the mic button is re-checked
            // whenever this flag moves.
            return !IsPublisherConnecting;
        }

        private Task OnMuteUnmuteAudioAsync()
        {
            var action = Task.CompletedTask;
            // Refreshes the icon from the current checked state before it is used to choose what
            // to publish.
            SetMicState();

            if (_OpenTokJSWrapperViewModel.IsPublisherConnected)
            {
                // Checked means muted, so IsChecked true sends PublishAudio(false); with no
                // connected publisher only the icon changes and a completed task is returned.
                action = _OpenTokJSWrapperViewModel.OpenTokPublisher.PublishAudio(!MicAction.IsChecked.Value);
            }

            return action;
        }

        private bool CanShowHideVideo()
        {
            // Same gate as the microphone, refreshed by SetIsPublisherConnecting.
            return !IsPublisherConnecting;
        }

        private Task OnShowHideVideoAsync()
        {
            var action = Task.CompletedTask;
            SetCameraState();
            if (_OpenTokJSWrapperViewModel.IsPublisherConnected)
            {
                // Checked means paused, so IsChecked true sends PublishVideo(false); without a
                // connected publisher nothing is sent.
                action = _OpenTokJSWrapperViewModel.OpenTokPublisher.PublishVideo(!CameraAction.IsChecked.Value);
            }

            return action;
        }

        /// <summary>
        /// The volume panel is gated on the remote subscriber, and the command observes
        /// IsSubscriberConnected, so its enabled state refreshes on subscriber changes.
        /// </summary>
        private bool CanShowVolume()
        {
            return IsSubscriberConnected;
        }

        private void OnShowVolume()
        {
            // Each press flips the panel between shown and hidden.
            CallVolumeViewModel.IsVisible = !CallVolumeViewModel.IsVisible;
        }
    }
}
