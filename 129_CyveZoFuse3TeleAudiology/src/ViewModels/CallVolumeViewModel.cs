/*
 * Drives a vertical 0 to 100 volume slider for the remote subscriber of an OpenTok call. The
 * slider starts disabled at 100 and is enabled, together with its three commands, only while the
 * wrapper reports a connected subscriber. When a subscriber connects, the current volume is
 * requested off the UI thread, and the reply is marshalled back to set the slider and refresh its
 * state. User changes go to the subscriber through SetAudioVolumeAsync, once per step when
 * clicking or keying and once at release when dragging. Until InitializeWrapper supplies a
 * wrapper, the connected flag stays false and the commands cannot execute.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CyveZo.Fuse3.Automation;
using CyveZo.Fuse3.Automation.TeleAudiology;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.OpenTok.Events;
using CyveZo.Fuse3.Presentation;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public sealed class CallVolumeViewModel : BaseViewModel, ICallVolumeViewModel
    {
        #region Fields

        private readonly IBindableFactory _BindableFactory;
        /// <summary>
        /// Replaced by each InitializeWrapper call and null until the first one.
        /// </summary>
        private IOpenTokJSWrapperViewModel _OpenTokJSWrapperViewModel;
        /// <summary>
        /// True from thumb drag start until the volume set at release completes; while true,
        /// OnValueChangedAsync sends nothing.
        /// </summary>
        private bool _IsDragging;
        /// <summary>
        /// Lets a second Dispose call skip unsubscribing again.
        /// </summary>
        private bool _IsDisposed;

        #endregion

        #region Properties

        public IBindableSliderViewModel VolumeAction { get; }
        /// <summary>
        /// Cached copy of the wrapper's flag that CanChangeVolume reads, so it must be refreshed
        /// through SetIsSubscriberConnected for the commands to update.
        /// </summary>
        public bool IsSubscriberConnected { get; private set; }

        #endregion

        #region Constructor

        public CallVolumeViewModel(
            IStringServiceViewModel stringServiceViewModel,
            ICyveZoDialogService cyvezoDialogService,
            IBindableFactory bindableFactory)
            : base(stringServiceViewModel, cyvezoDialogService)
        {
            _BindableFactory = bindableFactory;

            VolumeAction = CreateVolumeAction();
        }

        #endregion

        #region Methods

        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Handlers are detached from the previous wrapper before the field is replaced, so passing
        /// the same wrapper twice does not subscribe twice and a replaced wrapper no longer calls
        /// into this object.
        /// </summary>
        public void InitializeWrapper(IOpenTokJSWrapperViewModel openTokJSWrapperViewModel)
        {
            UnsubscribeToEvents();
            _OpenTokJSWrapperViewModel = openTokJSWrapperViewModel;
            SetIsSubscriberConnected();
            SubscribeToEvents();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            // Base disposal runs first; unsubscribing happens only for explicit disposal and only
            // once.
            if (!_IsDisposed)
            {
                if (disposing)
                {
                    UnsubscribeToEvents();
                }

                _IsDisposed = true;
            }
        }

        #endregion

        #region Events

        private void SubscribeToEvents()
        {
            if (_OpenTokJSWrapperViewModel != null)
            {
                _OpenTokJSWrapperViewModel.IsSubscriberConnectedChanged += OpenTokJSWrapperViewModel_IsSubscriberConnectedChanged;

                // GetAudioVolumeCompleted is hooked here if a subscriber exists at this moment. A
                // subscriber that appears later is hooked when it connects.
                if (_OpenTokJSWrapperViewModel.OpenTokSubscriber != null)
                {
                    _OpenTokJSWrapperViewModel.OpenTokSubscriber.GetAudioVolumeCompleted += OpenTokSubscriber_GetAudioVolumeCompleted;
                }
            }
        }

        private void UnsubscribeToEvents()
        {
            if (_OpenTokJSWrapperViewModel != null)
            {
                _OpenTokJSWrapperViewModel.IsSubscriberConnectedChanged -= OpenTokJSWrapperViewModel_IsSubscriberConnectedChanged;

                if (_OpenTokJSWrapperViewModel.OpenTokSubscriber != null)
                {
                    _OpenTokJSWrapperViewModel.OpenTokSubscriber.GetAudioVolumeCompleted -= OpenTokSubscriber_GetAudioVolumeCompleted;
                }
            }
        }

        private void OpenTokJSWrapperViewModel_IsSubscriberConnectedChanged(object sender, EventArgs e)
        {
            // Removing and then adding the handler keeps exactly one subscription, even if
            // SubscribeToEvents already attached it.
            if (_OpenTokJSWrapperViewModel.IsSubscriberConnected)
            {
                _OpenTokJSWrapperViewModel.OpenTokSubscriber.GetAudioVolumeCompleted -= OpenTokSubscriber_GetAudioVolumeCompleted;
                _OpenTokJSWrapperViewModel.OpenTokSubscriber.GetAudioVolumeCompleted += OpenTokSubscriber_GetAudioVolumeCompleted;
                // The volume request runs on the thread pool and is not awaited; while connected,
                // the slider stays disabled until the reply reaches
                // OpenTokSubscriber_GetAudioVolumeCompleted, which refreshes the state.
                _ = Task.Run(async () =>
                {
                    await _OpenTokJSWrapperViewModel.OpenTokSubscriber.GetAudioVolumeAsync().ConfigureAwait(false);
                });
            }
            else
            {
                SetIsSubscriberConnected();
            }
        }

        /// <summary>
        /// The state refresh is queued even when the event args are null, so a connected subscriber
        /// enables the slider whether or not a volume came back; both actions go through
        /// RunOnUIThread since this handler may run off the UI thread.
        /// </summary>
        private void OpenTokSubscriber_GetAudioVolumeCompleted(object sender, EventArgs<int> e)
        {
            if (e != null)
            {
                RunOnUIThread(new Action(() =>
                {
                    VolumeAction.Value = e.Value;
                }));
            }

            RunOnUIThread(new Action(() =>
            {
                SetIsSubscriberConnected();
            }));
        }

        private void SetIsSubscriberConnected()
        {
            // A missing wrapper counts as disconnected.
            IsSubscriberConnected = _OpenTokJSWrapperViewModel?.IsSubscriberConnected ?? false;
            // Raising CanExecuteChanged makes bound controls re-query CanChangeVolume; a command
            // that is not a Prism DelegateCommand yields null from the cast and is skipped.
            VolumeAction.IsEnabled = IsSubscriberConnected;
            (VolumeAction.ThumbDragStartedCommand as Prism.Commands.DelegateCommand)?.RaiseCanExecuteChanged();
            (VolumeAction.ThumbDragCompletedCommand as Prism.Commands.DelegateCommand)?.RaiseCanExecuteChanged();
            (VolumeAction.ValueChangedCommand as Prism.Commands.DelegateCommand)?.RaiseCanExecuteChanged();
        }

        #endregion
        #region Volume action

        /// <summary>
        /// The slider moves 1 per small step and 10 per large step; all three commands share
        /// CanChangeVolume, so they follow the connected state.
        /// </summary>
        private IBindableSliderViewModel CreateVolumeAction()
        {
            var slider = _BindableFactory.CreateBindableSliderViewModel();
            slider.IsEnabled = false;
            slider.Orientation = Orientation.Vertical;
            slider.Minimum = 0;
            slider.Maximum = 100;
            slider.SmallChange = 1;
            slider.LargeChange = 10;
            slider.TickFrequency = 1;
            slider.Value = 100;
            slider.AutoToolTipPlacement = AutoToolTipPlacement.TopLeft;
            slider.ThumbDragStartedCommand = new Prism.Commands.DelegateCommand(OnThumbDragStarted, CanChangeVolume);
            slider.ThumbDragCompletedCommand = new Prism.Commands.DelegateCommand(() => OnThumbDragCompletedAsync().Await(), CanChangeVolume);
            slider.ValueChangedCommand = new AnalyticsDelegateCommand(() => OnValueChangedAsync().Await(), CanChangeVolume, TeleAudiologyAutomationIds.VolumeChangedAction, Category.Action);
            slider.AutomationId = TeleAudiologyAutomationIds.VolumeRange;

            return slider;
        }

        private bool CanChangeVolume()
        {
            return IsSubscriberConnected;
        }

        private void OnThumbDragStarted()
        {
            _IsDragging = true;
        }

        /// <summary>
        /// The cast truncates a fractional value, so 72.6 is sent as 72; the drag flag clears only
        /// after the set completes, so changes during that await are not sent either.
        /// </summary>
        private async Task OnThumbDragCompletedAsync()
        {
            await _OpenTokJSWrapperViewModel.OpenTokSubscriber.SetAudioVolumeAsync((int)VolumeAction.Value).ConfigureAwait(false);
            _IsDragging = false;
        }

        /// <summary>
        /// Outside a drag every change is sent, so a large step down from 100 sends 90; during a
        /// drag the steps are skipped and the release sends the final value once.
        /// </summary>
        private async Task OnValueChangedAsync()
        {
            if (!_IsDragging)
            {
                await _OpenTokJSWrapperViewModel.OpenTokSubscriber.SetAudioVolumeAsync((int)VolumeAction.Value).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// On the dispatcher thread the action runs inline; otherwise BeginInvoke queues it, at
        /// Send priority by default, and the caller does not wait for it. A null action is ignored.
        /// </summary>
        private void RunOnUIThread(Action action, DispatcherPriority priority = DispatcherPriority.Send)
        {
            if (action != null)
            {
                if (Application.Current.Dispatcher.CheckAccess())
                {
                    action();
                }
                else
                {
                    Application.Current.Dispatcher.BeginInvoke(action, priority);
                }
            }
        }
        #endregion
    }
}
