/*
 * Runs the text chat of an OpenTok session. InitializeWrapper attaches the wrapper and subscribes
 * to its publisher and subscriber connection events and to the session's signals. Incoming chat
 * signals from the other side are decoded, wrapped as message views and added to the list on the
 * UI thread. Outgoing text is first added to the list locally and then sent as a session signal.
 * Send actions are enabled only while both publisher and subscriber are connected and the input
 * box holds text. The chat is cleared each time the subscriber becomes connected.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;

using Prism.Commands;
using Prism.Events;

using CyveZo.Fuse3.Automation.TeleAudiology;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.IconPack;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common.Validation;
using CyveZo.Fuse3.OpenTok.Events;
using CyveZo.Fuse3.OpenTok.Models;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.XPlatform.OpenTok.Signals;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public sealed class ChatViewModel : BaseViewModel, IChatViewModel
    {
        private readonly IComponentFactory _ComponentFactory;
        private readonly IPresentationFactory _PresentationFactory;
        private readonly IBindableFactory _BindableFactory;
        private IOpenTokJSWrapperViewModel _OpenTokJSWrapperViewModel;
        private bool _IsDisposed;

        public IBindableScrollViewerViewModel<IItemsViewModel<ChatMessageViewModel>> ChatMessages { get; }
        public IBindableSimpleButtonViewModel<IconTypes> SendChatMessageAction { get; }
        public IBindableTextBoxViewModel CurrentChatMessage { get; }
        /// <summary>
        /// Supplies ShouldBase64Encode for packing and unpacking chat signals; while it is null,
        /// that flag is passed on as null.
        /// </summary>
        public HandShakeInfo AppHandShakeInfo { get; set; }

        public ChatViewModel(
            IStringServiceViewModel stringServiceViewModel,
            ICyveZoDialogService cyvezoDialogService,
            IComponentFactory componentFactory,
            IPresentationFactory presentationFactory,
            IBindableFactory bindableFactory)
            : base(stringServiceViewModel, cyvezoDialogService)
        {
            ArgumentValidator.VerifyParamsNonNull(componentFactory, presentationFactory, bindableFactory);
            _ComponentFactory = componentFactory;
            _PresentationFactory = presentationFactory;
            _BindableFactory = bindableFactory;

            CurrentChatMessage = CreateCurrentChatMessage();
            ChatMessages = CreateChatMessages();
            SendChatMessageAction = CreateSendChatMessageAction();
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public void InitializeWrapper(IOpenTokJSWrapperViewModel openTokJSWrapperViewModel)
        {
            // Detaching from the previous wrapper first keeps handlers from being attached twice;
            // calling this again with the same wrapper still leaves exactly one subscription of
            // each handler.
            UnsubscribeToEvents();
            _OpenTokJSWrapperViewModel = openTokJSWrapperViewModel;
            SubscribeToEvents();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            // The flag makes repeated Dispose calls unsubscribe at most once; when disposing is
            // false, event handlers are left as they are.
            if (!_IsDisposed)
            {
                if (disposing)
                {
                    UnsubscribeToEvents();
                }

                _IsDisposed = true;
            }
        }

        // UI View Models
        private IBindableTextBoxViewModel CreateCurrentChatMessage()
        {
            IBindableTextBoxViewModel currentChatMessage = _BindableFactory.CreateBindableTextBoxViewModel();
            // Enter is handled through OnKeyDown, and the command's can-execute uses the same
            // connection-and-text check as the send button.
            currentChatMessage.KeyDownCommand = new AnalyticsDelegateCommand<KeyCommandParameter>(p => OnKeyDown(p).Await(), p => CanKeyDown(), TeleAudiologyAutomationIds.ChatInput);
            // Every text change refreshes both commands, because their can-execute depends on
            // whether the input is empty.
            currentChatMessage.TextChangedCommand = new DelegateCommand(OnTextChanged);
            // Lets Shift+Enter add a line break, matching OnKeyDown, which sends only on Enter
            // without Shift.
            currentChatMessage.IsShiftEnterForNewLineEnable = true;
            currentChatMessage.AutomationId = TeleAudiologyAutomationIds.ChatInput;
            return currentChatMessage;
        }

        private IBindableScrollViewerViewModel<IItemsViewModel<ChatMessageViewModel>> CreateChatMessages()
        {
            IBindableScrollViewerViewModel<IItemsViewModel<ChatMessageViewModel>> chatMessages = _BindableFactory.CreateBindableScrollViewerViewModel<IItemsViewModel<ChatMessageViewModel>>();
            chatMessages.Content = _ComponentFactory.CreateItemsViewModel<ChatMessageViewModel>();
            chatMessages.Content.Spacing = MaterialAllSizes.Medium;
            chatMessages.AutomationId = TeleAudiologyAutomationIds.ChatItems;
            return chatMessages;
        }

        private IBindableSimpleButtonViewModel<IconTypes> CreateSendChatMessageAction()
        {
            IBindableSimpleButtonViewModel<IconTypes> sendChatMessageAction = _BindableFactory.CreateBindableSimpleButtonViewModel<IconTypes>();
            sendChatMessageAction.SetContent(IconTypes.ArrowRight);
            sendChatMessageAction.Command = new AnalyticsDelegateCommand(() => OnSendChatAsync().Await(), CanSendChat, TeleAudiologyAutomationIds.SendChatAction);
            // The tooltip text is looked up by its string ID from RunTimeStringIDs.
            sendChatMessageAction.ToolTip = GetString(RunTimeStringIDs.Send);
            sendChatMessageAction.AutomationId = TeleAudiologyAutomationIds.SendChatAction;
            return sendChatMessageAction;
        }

        // Functionality
        private void SubscribeToEvents()
        {
            if (_OpenTokJSWrapperViewModel is not null)
            {
                _OpenTokJSWrapperViewModel.IsPublisherConnectedChanged += OpenTokJSWrapper_IsPublisherConnectedChanged;
                _OpenTokJSWrapperViewModel.IsSubscriberConnectedChanged += OpenTokJSWrapper_IsSubscriberConnectedChanged;
                // The signal handler is attached only if the session already exists at the time of
                // this call.
                if (_OpenTokJSWrapperViewModel.OpenTokSession is not null)
                {
                    _OpenTokJSWrapperViewModel.OpenTokSession.SignalReceived += OpenTokSession_SignalReceived;
                }
            }
        }

        private void UnsubscribeToEvents()
        {
            if (_OpenTokJSWrapperViewModel is not null)
            {
                _OpenTokJSWrapperViewModel.IsPublisherConnectedChanged -= OpenTokJSWrapper_IsPublisherConnectedChanged;
                _OpenTokJSWrapperViewModel.IsSubscriberConnectedChanged -= OpenTokJSWrapper_IsSubscriberConnectedChanged;
                if (_OpenTokJSWrapperViewModel.OpenTokSession is not null)
                {
                    _OpenTokJSWrapperViewModel.OpenTokSession.SignalReceived -= OpenTokSession_SignalReceived;
                }
            }
        }

        private void OpenTokJSWrapper_IsPublisherConnectedChanged(object sender, EventArgs e)
        {
            RunOnUIThread(() => UpdateCommandsBasedOnConnection());
        }

        private void OpenTokJSWrapper_IsSubscriberConnectedChanged(object sender, EventArgs e)
        {
            RunOnUIThread(() =>
                {
                    UpdateCommandsBasedOnConnection();
                    // Clearing only on connect means a newly connected remote party starts with an
                    // empty list and an empty input box.
                    if (_OpenTokJSWrapperViewModel.IsSubscriberConnected)
                    {
                        ClearChat();
                    }
                });
        }

        private void UpdateCommandsBasedOnConnection()
        {
            ((SendChatMessageAction.Command as AnalyticsDelegateCommand)!)?.RaiseCanExecuteChanged();
            ((CurrentChatMessage.KeyDownCommand as AnalyticsDelegateCommand)!)?.RaiseCanExecuteChanged();
        }

        private void OpenTokSession_SignalReceived(object sender, OpenTokSignalEventArgs e)
        {
            // Comparing with false skips both the peer's own signals (true) and the case with no
            // wrapper (null), so only signals from the other party pass.
            if (_OpenTokJSWrapperViewModel?.IsOwnSignal(e?.From) == false)
            {
                DataChannel dataChannel = e.Type.DataChannelFromString();
                // Only chat-message signals are handled; any other channel type is ignored here.
                if (dataChannel == DataChannel.ChatMessage)
                {
                    object chatMessageContent = SignalPacket.ConvertToValue(e.Type, e.Data, AppHandShakeInfo?.ShouldBase64Encode);
                    ChatMessageViewModel chatMessageViewModel = CreateChatMessageViewModel(chatMessageContent as ChatMessage, false);
                    // The view model is built on the event's thread, but adding it to the list is
                    // done on the UI thread because the list is bound to the view.
                    RunOnUIThread(() => AddChatMessageToChat(chatMessageViewModel, false));
                }
            }
        }

        private void ClearChat()
        {
            CurrentChatMessage.Text = string.Empty;
            ChatMessages.Content.ClearContent();
        }

        /// <summary>
        /// Reads the wrapper directly, so it relies on InitializeWrapper having supplied one before
        /// the command is evaluated.
        /// </summary>
        private bool CanSendChat() => _OpenTokJSWrapperViewModel.IsPublisherConnected && _OpenTokJSWrapperViewModel.IsSubscriberConnected && !string.IsNullOrEmpty(CurrentChatMessage.Text);

        private Task OnSendChatAsync()
        {
            // The "jallerix" sender tag here matches the Tag used for own messages in
            // CreateChatMessageViewModel.
            ChatMessage message = new ChatMessage("jallerix", CurrentChatMessage.Text);
            ChatMessageViewModel chatMessageViewModel = CreateChatMessageViewModel(message, true);
            // The message is shown locally at once rather than waiting for the signal to come
            // back, and incoming signals from this side are filtered out by IsOwnSignal.
            AddChatMessageToChat(chatMessageViewModel, true);

            OpenTokSignal openTokSignal = new OpenTokSignal()
            {
                Type = DataChannel.ChatMessage.ToString(),
                Data = SignalPacket.ConvertToPacket(message, AppHandShakeInfo?.ShouldBase64Encode)
            };
            // Clearing happens after the packet was built from the captured message, so the sent
            // text is not affected; FocusUpdate then returns the caret to the input box.
            CurrentChatMessage.Text = string.Empty;
            CurrentChatMessage.FocusUpdate = true;
            return _OpenTokJSWrapperViewModel.OpenTokSession.SignalAsync(openTokSignal);
        }

        private ChatMessageViewModel CreateChatMessageViewModel(ChatMessage chatMessage, bool isSelf)
        {
            var messageViewModel = _PresentationFactory.CreateTextViewModel();
            messageViewModel.TextWrapping = TextWrapping.Wrap;
            if (isSelf)
            {
                // The "jallerix" and "app" tags tell the view which side wrote the message.
                messageViewModel.Tag = "jallerix";
                // Only own messages get the Body brush; messages from the other side keep the text
                // view's default foreground.
                messageViewModel.FontForeground = PresentationBrush.Body;
            }
            else
            {
                messageViewModel.Tag = "app";
            }

            messageViewModel.Text = chatMessage.Message;
            // The automation ID is derived from the message text, so messages with the same text
            // get the same ID.
            messageViewModel.AutomationId = TeleAudiologyAutomationIds.GetChatItemsAutomationIds(chatMessage.Message);
            return new ChatMessageViewModel()
            {
                Content = messageViewModel
            };
        }

        private void AddChatMessageToChat(ChatMessageViewModel chatMessageViewModel, bool isSelf)
        {
            if (chatMessageViewModel is not null)
            {
                ChatMessages.Content.AddContent(chatMessageViewModel);
                // Scrolling to the end after each add keeps the newest message in view.
                ChatMessages.ScrollToEndUpdate = true;
            }
        }

        private void OnTextChanged()
        {
            ((SendChatMessageAction.Command as AnalyticsDelegateCommand)!)?.RaiseCanExecuteChanged();
            ((CurrentChatMessage.KeyDownCommand as AnalyticsDelegateCommand)!)?.RaiseCanExecuteChanged();

        }

        /// <summary>
        /// Same rule as CanSendChat, but tolerates a missing input box; for example, with both
        /// sides connected and text "hi" it returns true, and with an empty box it returns false.
        /// </summary>
        private bool CanKeyDown() => (_OpenTokJSWrapperViewModel.IsPublisherConnected && _OpenTokJSWrapperViewModel.IsSubscriberConnected) ? !string.IsNullOrEmpty(CurrentChatMessage?.Text) : false;

        private Task OnKeyDown(KeyCommandParameter key)
        {
            Task task = Task.CompletedTask;
            // Only Shift is checked, so Ctrl+Enter also sends, while Shift+Enter returns a
            // completed task and leaves the line break to the text box.
            if (key.Key == Key.Enter && !key.ModifierKeys.HasFlag(ModifierKeys.Shift))
            {
                task = OnSendChatAsync();
            }

            return task;
        }

        /// <summary>
        /// Runs the action inline when already on the dispatcher thread; otherwise queues it with
        /// BeginInvoke without waiting, at Send priority by default. A null action is ignored.
        /// </summary>
        private void RunOnUIThread(Action action, DispatcherPriority priority = DispatcherPriority.Send)
        {
            if (action is not null)
            {
                if (System.Windows.Application.Current.Dispatcher.CheckAccess())
                {
                    action();
                }
                else
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(action, priority);
                }
            }
        }

        /// <summary>
        /// String IDs that GetString resolves into localized text, such as the send button's
        /// tooltip.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            // Send
            public const string Send = "10378";
        }
    }
}
