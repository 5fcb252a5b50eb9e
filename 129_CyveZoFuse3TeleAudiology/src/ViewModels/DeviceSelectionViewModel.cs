/*
 * Fetches the machine's audio and video input devices through an OpenTok wrapper hosted in a
 * browser, shows them as two radio-button lists, and reports the outcome to Context through named
 * parameters and Context.RaiseActionPerformed. GetDevicesAsync shows the loading bar, starts a
 * 15-second watchdog loop and asks OpenTok for devices. The GetDevicesCompleted event stops the
 * watchdog, rebuilds the lists on the UI thread, and then does one of three things: reports
 * missing devices, opens a selection dialog that uses this same instance as its view model, or
 * saves the selection and reports it. While the publisher is connected, a user's pick is applied
 * through the publisher. The _IsChanging flags keep that list disabled until the matching
 * completion event clears them. Event handlers are attached in InitializeWebBrowser after the base
 * initialization has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using CefSharp;
using DRANOZA.Fitting.Preferences;
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.TeleAudiology;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Dispatch.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.OpenTok.Common;
using CyveZo.Fuse3.OpenTok.Events;
using CyveZo.Fuse3.OpenTok.Models;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.TeleAudiology.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse3.TeleAudiology.ViewModels
{
    public sealed class DeviceSelectionViewModel : CefSharpBaseViewModel, IDeviceSelectionViewModel
    {
        /// <summary>
        /// Optional dependency and may be null; preference reads then yield null and
        /// SaveDevicesToPreference and SetPreference do nothing.
        /// </summary>
        private readonly IPreferenceService _PreferenceService;
        /// <summary>
        /// Watchdog limit in seconds; StartThreadAsync turns it into milliseconds (15 -&gt; 15000)
        /// for OnThreadAsync.
        /// </summary>
        private const int TIME_OUT_IN_SECONDS = 15;
        /// <summary>
        /// Audio device last confirmed as active. Selection handlers uncheck its radio button when
        /// another device is picked.
        /// </summary>
        private OpenTokDevice _PreviousAudioDevice;
        /// <summary>
        /// Video device last confirmed as active. SyncCycleVideoToCollectionAsync also stops
        /// cycling cameras when the publisher reports this device.
        /// </summary>
        private OpenTokDevice _PreviousVideoDevice;
        private bool _IsDisposed;
        /// <summary>
        /// True while a video change is in flight; it disables the video list and makes
        /// CanVideoDevicesSelectionChanged false until cleared.
        /// </summary>
        private bool _IsChangingVideo;
        /// <summary>
        /// True while an audio change is in flight; it is cleared directly when the publisher is
        /// not connected, otherwise by SyncCycleAudioToCollection on a successful
        /// SetAudioSourceCompleted.
        /// </summary>
        private bool _IsChangingAudio;
        /// <summary>
        /// Set by StopThread so that OnThreadFinished, which runs whenever the watchdog loop ends,
        /// does not report a timeout; GetDevicesAsync resets it before each fetch.
        /// </summary>
        private bool _IgnoreTimeout;
        /// <summary>
        /// Set when the selection dialog opens and not reset anywhere in this class, so from then
        /// on Dispose skips all cleanup, including the base disposal.
        /// </summary>
        private bool _IsDeviceSelectionDialogShown;
        /// <summary>
        /// Matches a parenthesised pair of four-character alphanumeric groups joined by a colon,
        /// such as "(1a2b:3c4d)"; GetDisplayName removes it from a label.
        /// </summary>
        private const string OpenTokDeviceIdVidAndPidRegex = @"[(][a-zA-Z0-9]{4}:[a-zA-Z0-9]{4}[)]";
        
        /// <summary>
        /// Raised by SetIsLoading(false), on the UI thread, after InitializeAudioAndVideoDevices
        /// has rebuilt the lists.
        /// </summary>
        public event EventHandler DevicesLoaded;
        public IActionItemViewModel<IItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>>> AudioDevices { get; }
        public IActionItemViewModel<IItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>>> VideoDevices { get; }
        public ITextViewModel NoAudioDevices { get; }
        public ITextViewModel NoVideoDevices { get; }
        public IBindableSimpleButtonViewModel<ObjectName> CycleVideo { get; }
        public IBindableProgressBarViewModel Loading { get; }
        public IFooterViewModel Footer { get; }
        /// <summary>
        /// When true, InitializeWebBrowser and each WebBrowserLoaded event start a device fetch;
        /// the constructor sets it to true.
        /// </summary>
        public bool GetDevicesAutomatically { get; set; }        
        /// <summary>
        /// Token source of the running watchdog, or null when none runs; StartThreadAsync starts a
        /// new watchdog only while this is null.
        /// </summary>
        private CancellationTokenSource _CancellationTokenSource;

        /// <summary>
        /// Ids handed to GetString to get the localized texts used by the footer, the list titles
        /// and the dialog title.
        /// </summary>
        public static class RunTimeStringIDs
        {
            public const string Cancel = "2190";
            public const string OK = "2197";
            public const string SelectDevicesTitle = "10430";
            public const string VideoDevice = "10656";
            public const string MicrophoneDevice = "10657";
            public const string DoNotShow = "8892";
        }

        /// <summary>
        /// Builds every child view model up front so the bindable properties are never null; no
        /// device is fetched until InitializeWebBrowser runs.
        /// </summary>
        public DeviceSelectionViewModel(IStringServiceViewModel stringServiceViewModel, ICyveZoDialogService cyvezoDialogService,
            IEventAggregator eventAggregator, IComponentFactory componentFactory, IPresentationFactory presentationFactory,
            IBindableFactory bindableFactory, IBindableKeyBoard bindableKeyBoard, IStartViewModel startViewModel,
            [Unity.OptionalDependency] IPreferenceService preferenceService) :
            base(stringServiceViewModel, cyvezoDialogService, eventAggregator, componentFactory, presentationFactory, bindableFactory,
                bindableKeyBoard, startViewModel)
        {
            _PreferenceService = preferenceService;

            Loading = CreateLoading();
            AudioDevices = CreateAudioDevices();
            VideoDevices = CreateVideoDevices();
            CycleVideo = CreateCycleVideo();
            NoAudioDevices = CreateNoAudioDevices();
            NoVideoDevices = CreateNoVideoDevices();
            Footer = CreateFooter();
            GetDevicesAutomatically = true;
        }

        /// <summary>
        /// Handlers are removed before the base initialization and attached again after it. A
        /// repeated call therefore leaves no duplicate handlers, and the handlers go to the wrapper
        /// objects present once initialization is done.
        /// </summary>
        public override async Task InitializeWebBrowser(IWebBrowser webBrowser)
        {
            UnsubscribeToEvents();

            await base.InitializeWebBrowser(webBrowser);

            SubscribeToEvents();

            if (GetDevicesAutomatically)
            {
                await GetDevicesAsync();
            }
        }

        /// <summary>
        /// Returns the Tag of the first checked audio radio button, or null when none is checked.
        /// </summary>
        public OpenTokDevice GetSelectedAudioDevice()
        {
            return GetSelectedOpenTokDevice(AudioDevices.Content);
        }

        public OpenTokDevice GetSelectedVideoDevice()
        {
            return GetSelectedOpenTokDevice(VideoDevices.Content);
        }

        /// <summary>
        /// Checks the button whose Tag equals the device and runs the audio selection handler. This
        /// happens only when such a button exists and is unchecked; otherwise a completed task is
        /// returned and nothing changes.
        /// </summary>
        public Task SetSelectedAudioDeviceAsync(OpenTokDevice device)
        {
            var task = Task.CompletedTask;

            var radioButton = GetBindableFromOpenTokDevice(AudioDevices.Content, device);

            if (radioButton?.IsChecked == false)
            {
                radioButton.IsChecked = true;
                task = OnAudioDevicesSelectionChangedAsync(device);
            }

            return task;
        }

        /// <summary>
        /// Video counterpart of SetSelectedAudioDeviceAsync: it acts only on an existing, unchecked
        /// button and returns a completed task otherwise.
        /// </summary>
        public Task SetSelectedVideoDeviceAsync(OpenTokDevice device)
        {
            var task = Task.CompletedTask;

            var radioButton = GetBindableFromOpenTokDevice(VideoDevices.Content, device);

            if (radioButton?.IsChecked == false)
            {
                radioButton.IsChecked = true;
                task = OnVideoDevicesSelectionChangedAsync(device);
            }

            return task;
        }

        /// <summary>
        /// Counts only the shown radio buttons; devices that InitializeAudioAndVideoDevices treats
        /// as virtual are never added to the lists, so they are not counted.
        /// </summary>
        public bool HasMultipleVideoDevices()
        {
            return VideoDevices.Content.Items.ItemsSource.Count > 1;
        }

        public bool HasMultipleAudioDevices()
        {
            return AudioDevices.Content.Items.ItemsSource.Count > 1;
        }

        /// <summary>
        /// True when either list has two or more entries, which makes RaiseActionPerformed go to
        /// ShowDeviceSelectionDialog.
        /// </summary>
        public bool HasMultipleDevices()
        {
            return HasMultipleVideoDevices() || HasMultipleAudioDevices();
        }

        public bool HasNoVideoDevices()
        {
            return VideoDevices.Content.Items.ItemsSource.Count <= 0;
        }

        public bool HasNoAudioDevices()
        {
            return AudioDevices.Content.Items.ItemsSource.Count <= 0;
        }

        /// <summary>
        /// True when either list is empty; RaiseActionPerformed then reports missing devices
        /// instead of selecting.
        /// </summary>
        public bool HasNoDevices()
        {
            return HasNoVideoDevices() || HasNoAudioDevices();
        }

        /// <summary>
        /// Runs the fetch on the thread pool and does not await it; results arrive through the
        /// OpenTok events, not through the task.
        /// </summary>
        public void RefreshDevices()
        {
            Task.Run(GetDevicesAsync);
        }

        /// <summary>
        /// Collects the video preference and then the microphone preference that SetPreference
        /// reports as changed. It saves them in one blocking call only if at least one changed, and
        /// does nothing when no preference service was injected.
        /// </summary>
        public void SaveDevicesToPreference()
        {
            if (_PreferenceService != null)
            {
                var preferences = new List<DRANOZA.Fitting.Preferences.Preference>();

                var (isVideoChanged, videoChanged) = SetPreference("VideoDevice", GetSelectedVideoDevice());

                if (isVideoChanged)
                {
                    preferences.Add(videoChanged);
                }

                var (isAudioChanged, audioChanged) = SetPreference("MicrophoneDevice", GetSelectedAudioDevice());

                if (isAudioChanged)
                {
                    preferences.Add(audioChanged);
                }

                if (preferences.Any())
                {
                    _PreferenceService.SavePreferences(preferences).Await();
                }
            }
        }

        /// <summary>
        /// Skips everything once the dialog has been shown. Otherwise it disposes the base first,
        /// then, only on the first explicit dispose, stops the watchdog and detaches the OpenTok
        /// handlers.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_IsDeviceSelectionDialogShown)
            {
                base.Dispose(disposing);

                if (!_IsDisposed)
                {
                    if (disposing)
                    {
                        StopThread();

                        UnsubscribeToEvents();
                    }

                    _IsDisposed = true;
                }
            }
        }
        /// <summary>
        /// Builds the microphone list: a bold, medium, centred title above an items view that
        /// InitializeAudioAndVideoDevices fills.
        /// </summary>
        private IActionItemViewModel<IItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>>> CreateAudioDevices()
        {
            var viewModel = ComponentFactory.CreateActionItemViewModel<IItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>>>();
            viewModel.Title.Text = GetString(RunTimeStringIDs.MicrophoneDevice);
            viewModel.Title.VerticalAlignment = CyveZo.Fuse3.Bindable.Interfaces.VerticalAlignment.Center;
            viewModel.Title.FontSize = FontSize.Medium;
            viewModel.Title.FontWeight = CyveZo.Fuse3.Bindable.Interfaces.FontWeight.Bold;
            viewModel.Content = ComponentFactory.CreateItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>>();
            viewModel.Content.Spacing = MaterialAllSizes.Medium;
            return viewModel;
        }

        /// <summary>
        /// Same layout as CreateAudioDevices, titled with the video device string.
        /// </summary>
        private IActionItemViewModel<IItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>>> CreateVideoDevices()
        {
            var viewModel = ComponentFactory.CreateActionItemViewModel<IItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>>>();
            viewModel.Title.Text = GetString(RunTimeStringIDs.VideoDevice);
            viewModel.Title.VerticalAlignment = CyveZo.Fuse3.Bindable.Interfaces.VerticalAlignment.Center;
            viewModel.Title.FontSize = FontSize.Medium;
            viewModel.Title.FontWeight = CyveZo.Fuse3.Bindable.Interfaces.FontWeight.Bold;
            viewModel.Content = ComponentFactory.CreateItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>>();
            viewModel.Content.Spacing = MaterialAllSizes.Medium;
            return viewModel;
        }

        /// <summary>
        /// The button starts hidden. Its command can execute only while the publisher is connected,
        /// and that check is re-queried on IsPublisherConnectedChanged.
        /// </summary>
        private IBindableSimpleButtonViewModel<ObjectName> CreateCycleVideo()
        {
            var viewModel = BindableFactory.CreateBindableSimpleButtonViewModel<ObjectName>();
            viewModel.SetContent(new ObjectName(-1, "Cycle Video"));
            viewModel.Command = new AnalyticsDelegateCommand(() => OnCycleCameraAsync(), CanCycleCamera, TeleAudiologyAutomationIds.CycleCameraAction, Category.Action);
            viewModel.IsVisible = false;
            viewModel.AutomationId = TeleAudiologyAutomationIds.CycleCameraAction;
            return viewModel;
        }

        /// <summary>
        /// Indeterminate bar that SetIsLoading shows while a fetch is pending and hides when the
        /// lists are rebuilt.
        /// </summary>
        private IBindableProgressBarViewModel CreateLoading()
        {
            var viewModel = BindableFactory.CreateBindableProgressBarViewModel();
            viewModel.IsIndeterminate = true;
            viewModel.VerticalAlignment = CyveZo.Fuse3.Bindable.Interfaces.VerticalAlignment.Top;
            viewModel.HorizontalAlignment = CyveZo.Fuse3.Bindable.Interfaces.HorizontalAlignment.Center;            
            return viewModel;
        }

        /// <summary>
        /// Hidden until InitializeAudioAndVideoDevices finds no audio device to list.
        /// </summary>
        private ITextViewModel CreateNoAudioDevices()
        {
            var viewModel = PresentationFactory.CreateTextViewModel();
            viewModel.Text = new ObjectName(-1, "No Audio Devices Detected");
            viewModel.IsVisible = false;
            return viewModel;
        }
        
        /// <summary>
        /// Hidden until InitializeAudioAndVideoDevices finds no video device to list.
        /// </summary>
        private ITextViewModel CreateNoVideoDevices()
        {
            var viewModel = PresentationFactory.CreateTextViewModel();
            viewModel.Text = new ObjectName(-1, "No Video Devices Detected");
            viewModel.IsVisible = false;
            return viewModel;
        }

        /// <summary>
        /// OK and Cancel close the dialog with the matching ButtonResult, which OnDialogClosed maps
        /// to the positive or negative action.
        /// </summary>
        private IFooterViewModel CreateFooter()
        {
            var viewModel = ComponentFactory.CreateFooterViewModel();
            viewModel.IsBreakPointBasedOnParent = true;
            viewModel.FooterType = FooterType.Dialog;

            var okButton = PresentationFactory.CreateFooterButtonViewModel();
            okButton.SetContent(GetString(RunTimeStringIDs.OK));
            okButton.Command = new AnalyticsDelegateCommand(() =>
            {
                RaiseRequestClose(new DialogResult(ButtonResult.OK));
            }, TeleAudiologyAutomationIds.DeviceSelectionOKAction);
            okButton.AutomationId = TeleAudiologyAutomationIds.CycleCameraAction;
            viewModel.AddFooterItem(okButton, false);

            var cancelButton = PresentationFactory.CreateFooterButtonViewModel();
            cancelButton.SetContent(GetString(RunTimeStringIDs.Cancel));
            cancelButton.Command = new AnalyticsDelegateCommand(() =>
            {
                RaiseRequestClose(new DialogResult(ButtonResult.Cancel));
            }, TeleAudiologyAutomationIds.DeviceSelectionCancelAction);
            cancelButton.AutomationId = TeleAudiologyAutomationIds.DeviceSelectionCancelAction;
            viewModel.AddFooterItem(cancelButton, false);

            okButton.FooterButtonType = FooterButtonType.Normal;
            cancelButton.FooterButtonType = FooterButtonType.Normal;

            // SetDoNotShow reads the first item of SecondaryFooterItems as this checkbox, so its
            // checked state is stored when the dialog closes with OK or Cancel.
            var doNotShow = BindableFactory.CreateBindableCheckBoxViewModel<ITextViewModel>();
            doNotShow.Content = PresentationFactory.CreateTextViewModel();
            doNotShow.Content.Text = GetString(RunTimeStringIDs.DoNotShow);
            doNotShow.Content.FontForeground = PresentationBrush.Body;
            doNotShow.Command = new AnalyticsDelegateCommand(() =>
            { }, TeleAudiologyAutomationIds.DoNotShowAction);
            doNotShow.AutomationId = TeleAudiologyAutomationIds.DoNotShowAction;
            viewModel.AddFooterItem(doNotShow, true);

            return viewModel;
        }

        /// <summary>
        /// Attaches handlers only to the parts that exist at call time; an OpenTok or publisher
        /// object that is null here gets no handlers until the next InitializeWebBrowser.
        /// </summary>
        private void SubscribeToEvents()
        {
            if (OpenTokJSWrapperViewModel != null)
            {
                OpenTokJSWrapperViewModel.WebBrowserLoaded += OpenTokJSWrapper_WebBrowserLoaded;
                OpenTokJSWrapperViewModel.IsPublisherConnectedChanged += OpenTokJSWrapperViewModel_IsPublisherConnectedChanged;
                if (OpenTokJSWrapperViewModel.OpenTok != null)
                {
                    OpenTokJSWrapperViewModel.OpenTok.GetDevicesCompleted += OpenTok_GetDevicesCompleted;
                    OpenTokJSWrapperViewModel.OpenTok.GetDevicesException += OpenTok_GetDevicesException;
                    OpenTokJSWrapperViewModel.OpenTok.OpenTokException += OpenTok_OpenTokException;
                }                

                if (OpenTokJSWrapperViewModel.OpenTokPublisher != null)
                {
                    OpenTokJSWrapperViewModel.OpenTokPublisher.CycleVideoCompleted += OpenTokPublisher_CycleVideoCompleted;
                    OpenTokJSWrapperViewModel.OpenTokPublisher.SetAudioSourceCompleted += OpenTokPublisher_SetAudioSourceCompleted;
                }
            }
        }

        /// <summary>
        /// Mirrors SubscribeToEvents and removes the same handlers from whichever parts currently
        /// exist.
        /// </summary>
        private void UnsubscribeToEvents()
        {
            if (OpenTokJSWrapperViewModel != null)
            {
                OpenTokJSWrapperViewModel.WebBrowserLoaded -= OpenTokJSWrapper_WebBrowserLoaded;
                OpenTokJSWrapperViewModel.IsPublisherConnectedChanged -= OpenTokJSWrapperViewModel_IsPublisherConnectedChanged;
                if (OpenTokJSWrapperViewModel.OpenTok != null)
                {
                    OpenTokJSWrapperViewModel.OpenTok.GetDevicesCompleted -= OpenTok_GetDevicesCompleted;
                    OpenTokJSWrapperViewModel.OpenTok.GetDevicesException -= OpenTok_GetDevicesException;
                    OpenTokJSWrapperViewModel.OpenTok.OpenTokException -= OpenTok_OpenTokException;
                }

                if (OpenTokJSWrapperViewModel.OpenTokPublisher != null)
                {
                    OpenTokJSWrapperViewModel.OpenTokPublisher.CycleVideoCompleted -= OpenTokPublisher_CycleVideoCompleted;
                    OpenTokJSWrapperViewModel.OpenTokPublisher.SetAudioSourceCompleted -= OpenTokPublisher_SetAudioSourceCompleted;
                }
            }
        }

        /// <summary>
        /// Stops the watchdog so no timeout is reported as well, stores the error under
        /// "SelectDeviceError" and reports to Context at once, blocking until that completes.
        /// </summary>
        private void OpenTok_OpenTokException(object sender, OpenTokExceptionEventArgs e)
        {
            StopThread();
            Context.Parameters.Add("SelectDeviceError", e);
            Context.RaiseActionPerformed().Await();
        }

        /// <summary>
        /// Stops the watchdog and stores the error under "SelectDeviceInnerError"; unlike
        /// OpenTok_OpenTokException, it does not raise ActionPerformed itself.
        /// </summary>
        private void OpenTok_GetDevicesException(object sender, OpenTokExceptionEventArgs e)
        {
            StopThread();
            Context.Parameters.Add("SelectDeviceInnerError", e);            
        }

        /// <summary>
        /// The event may come from another thread, so the CanExecute refresh for the cycle button
        /// is queued on the UI thread.
        /// </summary>
        private void OpenTokJSWrapperViewModel_IsPublisherConnectedChanged(object sender, EventArgs e)
        {
            RunOnUIThread(() =>
            {
                UpdateCommandsBasedOnPublisherConnection();
            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// The watchdog is stopped first so that a timeout cannot be reported after a device list
        /// has arrived. The list work then runs on the UI thread. A null event argument passes a
        /// null list, which leaves the lists unchanged, but the outcome is still routed.
        /// </summary>
        private void OpenTok_GetDevicesCompleted(object sender, EventArgs<List<OpenTokDevice>> e)
        {
            StopThread();
            RunOnUIThread(() =>
            {
                InitializeAudioAndVideoDevices(e?.Value);
                SetIsLoading(false);                
                RaiseActionPerformed().Await();
            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// Runs on the thread pool because the sync may start another CycleVideoAsync call.
        /// </summary>
        private void OpenTokPublisher_CycleVideoCompleted(object sender, EventArgs<OpenTokDevice> e)
        {
            Task.Run(() => SyncCycleVideoToCollectionAsync(e?.Value));
        }
        
        /// <summary>
        /// The event value is an error text, and an empty or whitespace value counts as success.
        /// </summary>
        private void OpenTokPublisher_SetAudioSourceCompleted(object sender, EventArgs<string> e)
        {
            SyncCycleAudioToCollection(e?.Value);
        }

        /// <summary>
        /// Each browser load triggers a fresh fetch when automatic fetching is on.
        /// </summary>
        private void OpenTokJSWrapper_WebBrowserLoaded(object sender, EventArgs e)
        {
            if (GetDevicesAutomatically)
            {
                Task.Run(GetDevicesAsync);
            }
        }

        /// <summary>
        /// A call while a watchdog is already running returns at once. After the loop ends, the
        /// field is cleared and the source disposed only if the field still holds this source;
        /// StopThread may already have disposed and nulled it, and that check keeps it from being
        /// disposed twice.
        /// </summary>
        private async Task StartThreadAsync(int timeoutTimeSpanInSeconds)
        {
            if (_CancellationTokenSource == null)
            {
                var cancellationTokenSource = new CancellationTokenSource();
                _CancellationTokenSource = cancellationTokenSource;

                await OnThreadAsync(timeoutTimeSpanInSeconds * 1000, cancellationTokenSource.Token).ConfigureAwait(false);

                if (_CancellationTokenSource == cancellationTokenSource)
                {
                    _CancellationTokenSource = null;
                    cancellationTokenSource.Dispose();
                }
            }
        }

        /// <summary>
        /// _IgnoreTimeout is set before cancelling, so when the loop exits it finds the flag set
        /// and OnThreadFinished skips the timeout report.
        /// </summary>
        private void StopThread()
        {
            if (_CancellationTokenSource != null)
            {
                _IgnoreTimeout = true;                

                _CancellationTokenSource.Cancel();
                _CancellationTokenSource.Dispose();
                _CancellationTokenSource = null;
            }
        }

        /// <summary>
        /// Polls once a second until the token is cancelled or the elapsed time exceeds the limit.
        /// Task.Delay is not given the token, so cancellation is noticed up to a second late. With
        /// the default 15000 ms, the loop ends after the check that follows the fifteenth delay.
        /// OnThreadFinished runs on either exit.
        /// </summary>
        private async Task OnThreadAsync(int timeoutTimeSpanInMilliseconds, CancellationToken token)
        {
            var stopWatch = new System.Diagnostics.Stopwatch();
            stopWatch.Start();

            while (!token.IsCancellationRequested)
            {
                if (stopWatch.ElapsedMilliseconds > timeoutTimeSpanInMilliseconds)
                {
                    break;
                }
                await Task.Delay(1000).ConfigureAwait(false);
            }

            stopWatch.Stop();

            await OnThreadFinished();
        }

        /// <summary>
        /// Reports a timeout only when neither StopThread nor an event handler has set
        /// _IgnoreTimeout since the fetch began.
        /// </summary>
        private async Task OnThreadFinished()
        {
            if (!_IgnoreTimeout)
            {
                Context.Parameters.Add("SelectDeviceTimeout", true);
                await Context.RaiseActionPerformed();
            }
        }

        /// <summary>
        /// Swaps the loading bar and the lists. On loading, it also hides both no-device texts. On
        /// finishing, it leaves them as InitializeAudioAndVideoDevices set them and raises
        /// DevicesLoaded.
        /// </summary>
        private void SetIsLoading(bool isLoading)
        {
            Loading.IsVisible = isLoading;

            AudioDevices.Title.IsVisible = !isLoading;
            AudioDevices.Content.Items.IsVisible = !isLoading;
            VideoDevices.Title.IsVisible = !isLoading;
            VideoDevices.Content.Items.IsVisible = !isLoading;         
            
            if (isLoading)
            {
                NoAudioDevices.IsVisible = !isLoading;
                NoVideoDevices.IsVisible = !isLoading;
            }
            else
            {
                DevicesLoaded?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The timeout flag must be reset before the watchdog starts; otherwise a flag left set by
        /// an earlier StopThread would suppress this fetch's timeout. The loading state is only
        /// queued on the UI thread, and the watchdog is not awaited. The returned task covers the
        /// request only; the devices come through GetDevicesCompleted.
        /// </summary>
        private Task GetDevicesAsync()
        {
            _IgnoreTimeout = false;                     

            RunOnUIThread(() =>
            {                
                SetIsLoading(true);
            }, DispatcherPriority.Background);

            _ = StartThreadAsync(TIME_OUT_IN_SECONDS);

            return OpenTokJSWrapperViewModel.OpenTok.GetDevicesAsync();
        }

        /// <summary>
        /// Cycling moves the publisher to the next camera, so the code keeps cycling until the
        /// reported device is the one checked in the list or the previous one. For example, with
        /// cameras A, B and C, C checked and A previous: a report of B cycles again, and a report
        /// of C ends the change. Reports with a blank DeviceId, or that arrive while no video
        /// change is pending, are ignored.
        /// </summary>
        private Task SyncCycleVideoToCollectionAsync(OpenTokDevice openTokDevice)
        {
            var task = Task.CompletedTask;

            if (!string.IsNullOrWhiteSpace(openTokDevice.DeviceId) &&
                _IsChangingVideo)
            {
                var currentSelection = GetSelectedOpenTokDevice(VideoDevices.Content);

                if (openTokDevice.DeviceId != currentSelection?.DeviceId &&
                    openTokDevice.DeviceId != _PreviousVideoDevice?.DeviceId)
                {
                    task = OnCycleCameraAsync();
                }
                else
                {
                    _PreviousVideoDevice = currentSelection;
                    _IsChangingVideo = false;
                    UpdateDevicesCommand(VideoDevices.Content, !_IsChangingVideo);
                }
            }

            return task;
        }

        /// <summary>
        /// Only a successful report ends a pending audio change. It records the checked device as
        /// the previous one and re-enables the audio list.
        /// </summary>
        private void SyncCycleAudioToCollection(string error)
        {
            if (string.IsNullOrWhiteSpace(error) && _IsChangingAudio)
            {
                var currentSelection = GetSelectedOpenTokDevice(AudioDevices.Content);

                _PreviousAudioDevice = currentSelection;
                _IsChangingAudio = false;
                UpdateDevicesCommand(AudioDevices.Content, !_IsChangingAudio);
            }
        }

        private OpenTokDevice GetSelectedOpenTokDevice(IItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>> itemsViewModel)
        {
            // Null when no button is checked or when the checked button's Tag is not an
            // OpenTokDevice.
            return itemsViewModel.Items.ItemsSource.FirstOrDefault(p => p.IsChecked.GetValueOrDefault())?.Tag as OpenTokDevice;
        }

        /// <summary>
        /// Builds a device that carries only a Label, taken from the preference's EditValue or else
        /// its Value. Comparisons made with it elsewhere therefore use Label only. Returns null
        /// when there is no service or no stored value.
        /// </summary>
        private OpenTokDevice GetPreferenceOpenTokDevice(string preferenceId)
        {
            OpenTokDevice openTokDevice = null;

            var preference = _PreferenceService?.GetPreference(preferenceId);

            if (preference?.Value != null)
            {
                openTokDevice = new OpenTokDevice() { Label = preference.EditValue ?? preference.Value };
            }

            return openTokDevice;
        }

        /// <summary>
        /// Matches each button's Tag with == against the device; returns null when none matches.
        /// </summary>
        private IBindableRadioButtonViewModel<ITextViewModel> GetBindableFromOpenTokDevice(IItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>> itemsViewModel, OpenTokDevice device)
        {
            return itemsViewModel.Items.ItemsSource.FirstOrDefault(p => p.Tag as OpenTokDevice == device);
        }

        /// <summary>
        /// The cycle button's command may not be a DelegateCommand, in which case nothing is
        /// refreshed.
        /// </summary>
        private void UpdateCommandsBasedOnPublisherConnection()
        {
            (CycleVideo.Command as DelegateCommand)?.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Enables or disables the whole list at once, which is how the _IsChanging flags block new
        /// picks while a change runs.
        /// </summary>
        private void UpdateDevicesCommand(IItemsViewModel<IBindableRadioButtonViewModel<ITextViewModel>> devices, bool isEnabled)
        {
            if (devices.Items != null)
            {
                devices.Items.IsEnabled = isEnabled;
            }
        }

        /// <summary>
        /// A null list, as from a null event argument, leaves the current lists and flags
        /// untouched.
        /// </summary>
        private void InitializeAudioAndVideoDevices(List<OpenTokDevice> openTokDevices)
        {
            if (openTokDevices != null)
            {
                // Both lists are marked busy and disabled during the rebuild, so the checked
                // commands refuse picks made while buttons are added.
                _IsChangingAudio = _IsChangingVideo = true;
                UpdateDevicesCommand(AudioDevices.Content, !_IsChangingAudio);
                UpdateDevicesCommand(VideoDevices.Content, !_IsChangingVideo);

                // Keeps the user's current pick across refreshes; only when nothing is checked
                // does it fall back to the saved preference.
                var currentMicrophoneSelection = GetSelectedOpenTokDevice(AudioDevices.Content);
                if (currentMicrophoneSelection == null)
                {
                    currentMicrophoneSelection = GetPreferenceOpenTokDevice("MicrophoneDevice");
                }

                var currentVideoSelection = GetSelectedOpenTokDevice(VideoDevices.Content);
                if (currentVideoSelection == null)
                {
                    currentVideoSelection = GetPreferenceOpenTokDevice("VideoDevice");
                }

                // Both lists are cleared after the selections are captured, because the captured
                // devices are compared to new devices by Label alone.
                AudioDevices.Content.ClearContent();
                VideoDevices.Content.ClearContent();
                var isFoundAudioSelection = false;
                var isFoundVideoSelection = false;

                var virtualAudioDevices = new List<OpenTokDevice>();
                var virtualVideoDevices = new List<OpenTokDevice>();

                foreach (var device in openTokDevices)
                {
                    if (device != null)
                    {
                        // Labels starting with " - " or with the device's own id followed by " - "
                        // (case-insensitive) are collected as virtual and not listed. For example,
                        // a label of the form "<DeviceId> - Cam X" is collected and not shown.
                        if (device.Label.StartsWith(" - ") ||
                            device.Label.StartsWith(device.DeviceId + " - ", StringComparison.OrdinalIgnoreCase))
                        {
                            switch (device.Kind)
                            {
                                case OpenTokDeviceKind.AudioInput:
                                    virtualAudioDevices.Add(device);
                                    break;
                                case OpenTokDeviceKind.VideoInput:
                                    virtualVideoDevices.Add(device);
                                    break;
                            }                            
                        }
                        else
                        {
                            var radioButton = CreateOpenTokDeviceOption(device);

                            switch (device.Kind)
                            {
                                case OpenTokDeviceKind.AudioInput:

                                    // A real device is bolded when its label occurs inside a
                                    // virtual device's label. This only works if that virtual
                                    // device came earlier in the list, because the virtual lists
                                    // are filled in the same pass.
                                    if (virtualAudioDevices.FirstOrDefault(p => p.Label.Contains(device.Label)) != null)
                                    {
                                        ((ITextViewModel)radioButton.Content).FontWeight = CyveZo.Fuse3.Bindable.Interfaces.FontWeight.Bold;
                                    }

                                    radioButton.AutomationId = TeleAudiologyAutomationIds.GetAudioItemsAutomationIds(device.Label);
                                    radioButton.CheckedCommand = new AnalyticsDelegateCommand<OpenTokDevice>((c) => OnAudioDevicesSelectionChangedAsync(c).Await(), (c) => CanAudioDevicesSelectionChanged(), radioButton.AutomationId, Category.Action);
                                    // The button is checked when its label equals the remembered
                                    // selection; the first such match sets isFoundAudioSelection.
                                    radioButton.IsChecked = currentMicrophoneSelection?.Label == device.Label;
                                    AudioDevices.Content.AddContent(radioButton);

                                    if (!isFoundAudioSelection)
                                    {
                                        isFoundAudioSelection = radioButton.IsChecked.GetValueOrDefault();
                                    }
                                    break;
                                case OpenTokDeviceKind.VideoInput:

                                    if (virtualVideoDevices.FirstOrDefault(p => p.Label.Contains(device.Label)) != null)
                                    {
                                        ((ITextViewModel)radioButton.Content).FontWeight = CyveZo.Fuse3.Bindable.Interfaces.FontWeight.Bold;
                                    }
                                    
                                    radioButton.AutomationId = TeleAudiologyAutomationIds.GetVideoItemsAutomationIds(device.Label);
                                    radioButton.CheckedCommand = new AnalyticsDelegateCommand<OpenTokDevice>((c) => OnVideoDevicesSelectionChangedAsync(c).Await(), (c) => CanVideoDevicesSelectionChanged(), radioButton.AutomationId, Category.Action);
                                    // The button is checked when its label equals the remembered
                                    // video selection; the first such match sets
                                    // isFoundVideoSelection.
                                    radioButton.IsChecked = currentVideoSelection?.Label == device.Label;
                                    VideoDevices.Content.AddContent(radioButton);

                                    if (!isFoundVideoSelection)
                                    {
                                        isFoundVideoSelection = radioButton.IsChecked.GetValueOrDefault();
                                    }
                                    break;
                            }
                        }
                    }
                }
                
                // An empty audio list shows the no-audio text instead; a non-empty list with no
                // label match gets its first entry checked.
                if (AudioDevices.Content.Items.ItemsSource.Count <= 0)
                {
                    NoAudioDevices.IsVisible = true;
                    AudioDevices.Content.Items.IsVisible = false;                    
                }
                else if (!isFoundAudioSelection)
                {
                    AudioDevices.Content.Items.ItemsSource[0].IsChecked = true;
                }

                // Same rule for video: show the no-video text when empty, otherwise check the
                // first entry when no label matched.
                if (VideoDevices.Content.Items.ItemsSource.Count <= 0)
                {
                    NoVideoDevices.IsVisible = true;
                    VideoDevices.Content.Items.IsVisible = false;
                }
                else if (!isFoundVideoSelection)
                {
                    VideoDevices.Content.Items.ItemsSource[0].IsChecked = true;
                }

                // The final selections become the previous devices, and both lists are unlocked so
                // the user can pick again.
                _PreviousAudioDevice = GetSelectedOpenTokDevice(AudioDevices.Content);
                _PreviousVideoDevice = GetSelectedOpenTokDevice(VideoDevices.Content);
                _IsChangingAudio = _IsChangingVideo = false;
                UpdateDevicesCommand(AudioDevices.Content, !_IsChangingAudio);
                UpdateDevicesCommand(VideoDevices.Content, !_IsChangingVideo);
            }
        }

        /// <summary>
        /// The device goes in Tag for lookups and in both command parameters so CheckedCommand
        /// receives it. The shown text drops the vendor and product id, does not wrap and is
        /// trimmed with an ellipsis.
        /// </summary>
        private IBindableRadioButtonViewModel<ITextViewModel> CreateOpenTokDeviceOption(OpenTokDevice device)
        {
            var viewModel = BindableFactory.CreateBindableRadioButtonViewModel<ITextViewModel>();
            viewModel.VerticalAlignment = CyveZo.Fuse3.Bindable.Interfaces.VerticalAlignment.Top;
            viewModel.Tag = device;
            viewModel.CommandParameter = device;
            viewModel.CheckedCommandParameter = device;

            var textOption = PresentationFactory.CreateTextViewModel();
            textOption.Text = device.GetLabelWithRemovedVidAndPid();
            textOption.TextWrapping = CyveZo.Fuse3.Bindable.Interfaces.TextWrapping.NoWrap;
            textOption.TextTrimming = CyveZo.Fuse3.Bindable.Interfaces.TextTrimming.CharacterEllipsis;
            viewModel.Content = textOption;
            return viewModel;
        }

        private bool CanCycleCamera()
        {
            // False when there is no wrapper.
            return OpenTokJSWrapperViewModel?.IsPublisherConnected ?? false;
        }

        /// <summary>
        /// The new camera is reported later through CycleVideoCompleted, not by this task.
        /// </summary>
        private Task OnCycleCameraAsync()
        {
            return OpenTokJSWrapperViewModel.OpenTokPublisher.CycleVideoAsync();
        }

        private bool CanAudioDevicesSelectionChanged()
        {
            return !_IsChangingAudio;
        }

        /// <summary>
        /// Ignored while an audio change is running or when the device is null. The list stays
        /// disabled until the change completes. When the publisher is connected, the change ends in
        /// SyncCycleAudioToCollection after SetAudioSourceCompleted; otherwise the device is
        /// recorded and the list is unlocked at once.
        /// </summary>
        private async Task OnAudioDevicesSelectionChangedAsync(OpenTokDevice device)
        {
            if (!_IsChangingAudio && device != null)
            {
                _IsChangingAudio = true;
                UpdateDevicesCommand(AudioDevices.Content, !_IsChangingAudio);
                await Task.Delay(0).ConfigureAwait(true);

                // Unchecks the previously active button, so only the new pick stays checked.
                if (_PreviousAudioDevice != device)
                {
                    var radioButton = GetBindableFromOpenTokDevice(AudioDevices.Content, _PreviousAudioDevice);
                    if (radioButton != null)
                    {
                        radioButton.IsChecked = false;
                    }
                }

                if (OpenTokJSWrapperViewModel.IsPublisherConnected)
                {
                    await OpenTokJSWrapperViewModel.OpenTokPublisher.SetAudioSourceAsync(device.DeviceId).ConfigureAwait(true);
                }
                else
                {
                    _PreviousAudioDevice = device;
                    _IsChangingAudio = false;
                    UpdateDevicesCommand(AudioDevices.Content, !_IsChangingAudio);
                    await Task.Delay(0).ConfigureAwait(true);
                }
            }
        }

        private bool CanVideoDevicesSelectionChanged()
        {
            return !_IsChangingVideo;
        }

        /// <summary>
        /// Ignored while a video change is running or when the device is null. When the publisher
        /// is connected, it cycles once and SyncCycleVideoToCollectionAsync repeats until the
        /// checked camera is reached. Otherwise the device is recorded and the list is unlocked at
        /// once.
        /// </summary>
        private async Task OnVideoDevicesSelectionChangedAsync(OpenTokDevice device)
        {
            if (!_IsChangingVideo && device != null)
            {
                _IsChangingVideo = true;
                UpdateDevicesCommand(VideoDevices.Content, !_IsChangingVideo);
                await Task.Delay(0).ConfigureAwait(true);

                // Unchecks the previously active video button, so only the new pick stays checked.
                if (_PreviousVideoDevice != device)
                {
                    var radioButton = GetBindableFromOpenTokDevice(VideoDevices.Content, _PreviousVideoDevice);
                    if (radioButton != null)
                    {
                        radioButton.IsChecked = false;
                    }
                }

                if (OpenTokJSWrapperViewModel.IsPublisherConnected)
                {
                    await OnCycleCameraAsync().ConfigureAwait(true);
                }
                else
                {
                    _PreviousVideoDevice = device;
                    _IsChangingVideo = false;
                    UpdateDevicesCommand(VideoDevices.Content, !_IsChangingVideo);
                    await Task.Delay(0).ConfigureAwait(true);
                }
            }
        }

        /// <summary>
        /// Returns whether the preference must be saved, together with the preference. It counts as
        /// changed only when the device is not null and its Label differs from the stored Value.
        /// For example, stored "Mic A" with selected "Mic A" returns false; selected "Mic B"
        /// returns true after Value and EditValue are set to "Mic B".
        /// </summary>
        private (bool, DRANOZA.Fitting.Preferences.Preference) SetPreference(string preferenceId, OpenTokDevice device)
        {
            var isChanged = false;
            DRANOZA.Fitting.Preferences.Preference preference = null;

            if (_PreferenceService != null)
            {
                preference = _PreferenceService.GetPreference(preferenceId);

                if (device != null && device.Label != preference?.Value)
                {
                    // Creates and registers an Enum preference the first time a device is saved.
                    if (preference == null)
                    {
                        preference = new DRANOZA.Fitting.Preferences.Preference()
                        {
                            Id = preferenceId,
                            NameId = new DRANOZA.Fitting.Preferences.NameID() { Id = preferenceId },
                            Type = "Enum"
                        };
                        _PreferenceService.AddPreference(preference);
                    }

                    // Each label gets one value entry; its display name is the label without the
                    // vendor and product id.
                    if (!preference.Values.Any(pv => pv.Id == device.Label))
                    {
                        var preferenceValue = new DRANOZA.Fitting.Preferences.PreferenceValue()
                        {
                            Id = device.Label,
                            NameId = new DRANOZA.Fitting.Preferences.NameID() { Id = GetDisplayName(device.Label) }
                        };

                        preference.AddPreferenceValue(preferenceValue);
                    }

                    if (preference.Value != device.Label || preference.EditValue != device.Label)
                    { 
                        preference.Value = device.Label;
                        preference.EditValue = device.Label;
                    }

                    isChanged = true;
                }
            }

            return (isChanged, preference);
        }

        /// <summary>
        /// Missing devices take priority: each missing kind sets its flag and the result is
        /// reported without a dialog. Otherwise, two or more devices of either kind lead to the
        /// dialog path, and a single device of each kind is saved and reported directly.
        /// </summary>
        private async Task RaiseActionPerformed()
        {
            if (HasNoVideoDevices() || HasNoAudioDevices())
            {
                if (HasNoVideoDevices())
                {
                    Context.Parameters.Add("IsVideoDeviceMissing", true);
                }

                if (HasNoAudioDevices())
                {
                    Context.Parameters.Add("IsAudioDeviceMissing", true);
                }

                await Context.RaiseActionPerformed();
            }
            else if (HasMultipleDevices())
            {
                await ShowDeviceSelectionDialog();
            }
            else
            {
                await DeviceSelectionDialogPositiveAction();
            }
        }

        /// <summary>
        /// The current selections are cached so a cancel can restore them. The dialog opens when
        /// the display-message setting for the view is true or when a current selection's Label
        /// differs from its saved preference; otherwise it behaves like OK. Without a dialog
        /// service, a default DialogResult with Result None is used, so the negative path runs.
        /// </summary>
        private async Task ShowDeviceSelectionDialog()
        {
            var cachedAudioDevice = GetSelectedAudioDevice();
            var cachedVideoDevice = GetSelectedVideoDevice();
            var cachedPreferenceMicrophone = GetPreferenceOpenTokDevice("MicrophoneDevice");
            var cachedPreferenceVideo = GetPreferenceOpenTokDevice("VideoDevice");
            if (MessageInteractionHelpers.GetDisplayMessage("DeviceSelectionDialogView") ||
                cachedPreferenceMicrophone?.Label != cachedAudioDevice?.Label || cachedPreferenceVideo?.Label != cachedVideoDevice?.Label)
            {
                // Set before the dialog opens, so disposal during the dialog does not tear down
                // this instance, which the dialog uses as its view model.
                _IsDeviceSelectionDialogShown = true;
                var parameters = new DialogParameters();
                parameters.Add("Title", GetString(RunTimeStringIDs.SelectDevicesTitle));

                var dialogResult = await (CyveZoDialogService?.ShowDialogAsync("DeviceSelectionDialogView",
                    parameters, true, null, TeleAudiologyAutomationIds.DeviceSelectionDialog, false,
                    new Unity.Resolution.ParameterOverride("viewModel", this)) ?? Task.FromResult<IDialogResult>(new DialogResult()));
                await OnDialogClosed(dialogResult, cachedAudioDevice, cachedVideoDevice);
            }
            else
            {
                await DeviceSelectionDialogPositiveAction();
            }
        }

        /// <summary>
        /// OK stores the checkbox state, then saves and reports. Cancel stores the checkbox state
        /// and restores the cached devices. Any other result restores the devices without storing
        /// the checkbox.
        /// </summary>
        private async Task OnDialogClosed(IDialogResult dialogResult, OpenTokDevice cachedAudioDevice, OpenTokDevice cachedVideoDevice)
        {
            if (dialogResult?.Result == ButtonResult.OK)
            {
                SetDoNotShow();
                await DeviceSelectionDialogPositiveAction();
            }
            else
            {
                if (dialogResult?.Result == ButtonResult.Cancel)
                {
                    SetDoNotShow();
                }
                await DeviceSelectionDialogNegativeAction(cachedAudioDevice, cachedVideoDevice);
            }
        }

        /// <summary>
        /// Writes the checkbox state, or false when it is null, for "DeviceSelectionDialogView";
        /// when the footer has no secondary items, nothing is written.
        /// </summary>
        private void SetDoNotShow()
        {
            if (Footer?.SecondaryFooterItems?.Items?.ItemsSource != null && Footer.SecondaryFooterItems.Items.ItemsSource.Count > 0)
            {
                var radioButton = Footer?.SecondaryFooterItems?.Items?.ItemsSource[0] as IBindableCheckBoxViewModel<ITextViewModel>;
                MessageInteractionHelpers.SetDisplayMessage("DeviceSelectionDialogView", radioButton?.IsChecked.GetValueOrDefault() ?? false);
            }
        }

        /// <summary>
        /// Saves changed preferences first, then passes both selections to Context and reports.
        /// </summary>
        private Task DeviceSelectionDialogPositiveAction()
        {
            SaveDevicesToPreference();
            Context.Parameters.Add("VideoSelection", GetSelectedVideoDevice());
            Context.Parameters.Add("AudioSelection", GetSelectedAudioDevice());
            return Context.RaiseActionPerformed();
        }

        /// <summary>
        /// Restores the selections cached before the dialog, audio first and then video. Each
        /// setter runs its handler only if that button is not already checked. The result is then
        /// reported with the cancelled flag.
        /// </summary>
        private async Task DeviceSelectionDialogNegativeAction(OpenTokDevice cachedAudioDevice, OpenTokDevice cachedVideoDevice)
        {
            await SetSelectedAudioDeviceAsync(cachedAudioDevice).ConfigureAwait(true);
            await SetSelectedVideoDeviceAsync(cachedVideoDevice).ConfigureAwait(true);
            Context.Parameters.Add("IsSelectDeviceCancelled", true);

            await Context.RaiseActionPerformed();
        }

        /// <summary>
        /// Null or empty gives an empty string. Otherwise the vendor and product id group is
        /// removed and the result trimmed, so "USB Mic (1a2b:3c4d)" becomes "USB Mic".
        /// </summary>
        private string GetDisplayName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return string.Empty;
            }

            return System.Text.RegularExpressions.Regex.Replace(name, OpenTokDeviceIdVidAndPidRegex, string.Empty).Trim();
        }
    }
}
