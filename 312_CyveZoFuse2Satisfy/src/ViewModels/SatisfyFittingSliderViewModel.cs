/*
 * Drives a 0–100 slider for Satisfy progress that is shared by both ears. Every change that
 * survives rounding is committed for both sides and then synchronized with the device. Refresh
 * reads enabled, available, progress and duration per ear from the satisfy handler and re-runs on
 * host load, device read, product activation and clearing, and enabled changes. A preview animates
 * the slider through the callbacks handed to SatisfyPreview, remembers the starting value and
 * restores it when stopped. Initialize subscribes the event handlers once, and Dispose, which a
 * SatisfyDisposeRequestedEvent can also trigger, unsubscribes them and resets the initialized flag
 * so a later Initialize subscribes them again.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.FittingInfrastructure;
using CyveZo.Fuse2.Satisfy.Models;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Satisfy.ViewModels;

public class SatisfyFittingSliderViewModel : BaseViewModel
{
    /// <summary>
    /// Passed to StartPreview together with MAX_SLIDER_VALUE.
    /// </summary>
    private const double PREVIEW_DURATION_IN_SECONDS = 2d;
    private const double MAX_SLIDER_VALUE = 100;
    private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
    private readonly IFittingAPISatisfyHandler _SatisfyHandler;
    private readonly IEventAggregator _EventAggregator;
    private readonly SatisfyPreview _Preview;

    /// <summary>
    /// The slider value captured when a preview starts; both the stop toggle and StopAction restore
    /// it.
    /// </summary>
    private double _SatisfyProgressOriginal = 0;
    private double _SatisfyProgressValue = 0;
    private bool _CanChangeSatisfyProgress;
    private int _SatisfyDuration;
    private bool _IsPlaying = false;
    public ICommand SatisfyValueChangedCommand { get; private set; }

    public ICommand PreviewCommand { get; private set; }

    public double SatisfyProgressValue
    {
        get => _SatisfyProgressValue;
        set
        {
            // Rounding comes first, so setting 42.4 while the value is 42 leaves it unchanged,
            // SetProperty returns false and nothing is committed.
            value = Math.Round(value);
            if (SetProperty(ref _SatisfyProgressValue, value))
            {
                HandleSatisfySliderValueChange().Await();
            }
        }
    }

    public bool CanChangeSatisfyProgress
    {
        get => _CanChangeSatisfyProgress;
        set => SetProperty(ref _CanChangeSatisfyProgress, value);
    }

    public int SatisfyDuration
    {
        get => _SatisfyDuration;
        set
        {
            if (SetProperty(ref _SatisfyDuration, value))
            {
                // SatisfyDurationObjectName is derived from this value, so its binding must be
                // told to refresh.
                RaisePropertyChanged(nameof(SatisfyDurationObjectName));
            }
        }
    }

    public ObjectName SatisfyDurationObjectName
    {
        // When the satisfy handler is null, 0 is used as the default period.
        get { return SatisfyDurationOptions.Duration(StringService, SatisfyDuration, _SatisfyHandler?.DefaultDurationPeriod ?? 0); }
    }

    public bool IsPlaying
    {
        get => _IsPlaying;
        set => SetProperty(ref _IsPlaying, value);
    }

    public SatisfyFittingSliderViewModel(IFittingAPISessionPropertiesHandler sessionHandler, IFittingAPISatisfyHandler satisfyHandler, IEventAggregator eventAggregator, IStringServiceManager stringService)
        : base(stringService, null)
    {
        _SessionHandler = sessionHandler;
        _SatisfyHandler = satisfyHandler;
        _EventAggregator = eventAggregator;
        // The three observed properties make CanExecute re-evaluate whenever any of them changes.
        PreviewCommand = new DelegateCommand(HandlePreviewSatisfy, CanPreviewSatisfy)
            .ObservesProperty(() => SatisfyProgressValue)
            .ObservesProperty(() => CanChangeSatisfyProgress)
            .ObservesProperty(() => IsPlaying);
        AddStrings(typeof(RuntimeStrings));
        // The preview receives PreviewAction and StopAction, so its updates flow through the
        // SatisfyProgressValue setter and are committed like user changes.
        _Preview = new SatisfyPreview(PreviewAction, StopAction);
    }

    public override void Initialize()
    {
        // Guards against subscribing the event handlers twice.
        if (IsInitialized == false)
        {
            base.Initialize();
            CanModify = _SessionHandler.CanModifySession;
            AddEvents();
            Refresh();
            IsInitialized = true;
        }
    }

    private void Refresh(EarSide side = EarSide.Both)
    {
        // When neither ear has Satisfy enabled, nothing on the view model changes.
        if (_SatisfyHandler.IsSatisfyEnabled(EarSide.Left) || _SatisfyHandler.IsSatisfyEnabled(EarSide.Right))
        {
            var leftProgress = _SatisfyHandler.GetSatisfyProgress(EarSide.Left);
            var rightProgress = _SatisfyHandler.GetSatisfyProgress(EarSide.Right);
            var duration = 0;
            var leftAvailable = _SatisfyHandler.IsSatisfyAvailable(EarSide.Left);
            var rightAvailable = _SatisfyHandler.IsSatisfyAvailable(EarSide.Right);

            // With one ear available, that ear's progress and duration are used, going through the
            // setter, which commits a changed value.
            if (leftAvailable && !rightAvailable)
            {
                SatisfyProgressValue = leftProgress;
                duration = _SatisfyHandler.GetSatisfyDuration(EarSide.Left);
            }
            else if (!leftAvailable && rightAvailable)
            {
                SatisfyProgressValue = rightProgress;
                duration = _SatisfyHandler.GetSatisfyDuration(EarSide.Right);
            }
            else if (leftAvailable && rightAvailable)
            {
                // Both ears available: the lower progress wins, for example left 30 and right 55
                // gives 30 with the left duration, and a tie takes the right ear. Writing the
                // field directly raises PropertyChanged without committing. When neither ear is
                // available, the progress is kept and the duration becomes 0.
                SetProperty(ref _SatisfyProgressValue, Math.Round((double)(leftProgress < rightProgress ? leftProgress : rightProgress)), nameof(SatisfyProgressValue));
                duration = leftProgress < rightProgress ? _SatisfyHandler.GetSatisfyDuration(EarSide.Left) : _SatisfyHandler.GetSatisfyDuration(EarSide.Right);
            }

            // Integer division: 48 divided by 24 per-day hours gives 2, and 30 gives 1.
            SatisfyDuration = duration / _SatisfyHandler.DefaultPerDayHours;
            // Editing is allowed only when the session can be modified and the ears are not in a
            // mixed connected-and-simulated state.
            CanChangeSatisfyProgress = !_SessionHandler.IsOneSideConnectedOneSideSimulated() && CanModify;
        }
    }

    private async Task HandleSatisfySliderValueChange()
    {
        var severity = (int)Math.Round(SatisfyProgressValue);
        // IsPlaying is passed along, so the handler can tell preview steps apart from normal
        // changes. The device sync runs only after the commit finishes.
        await _SatisfyHandler.CommitSatisfyProgressAsync(EarSide.Both, severity, IsPlaying).ConfigureAwait(true);
        await _SessionHandler.SynchronizeWithDevice().ConfigureAwait(true);
    }

    private bool CanPreviewSatisfy()
    {
        // While playing, the command stays enabled so it can stop. Otherwise it needs more than 1
        // step of headroom: 98 gives 2 and is enabled, while 99 gives 1 and is disabled.
        return IsPlaying || (CanChangeSatisfyProgress && MAX_SLIDER_VALUE - Math.Round(SatisfyProgressValue) > 1);
    }

    private void HandlePreviewSatisfy()
    {
        // The command toggles between starting and stopping. Stopping writes the saved value back
        // through the setter, which commits it again.
        if (IsPlaying == true)
        {
            _Preview?.StopPreview();
            SatisfyProgressValue = _SatisfyProgressOriginal;
            IsPlaying = false;
            return;
        }

        // Captured before the preview starts so it can be restored later.
        _SatisfyProgressOriginal = SatisfyProgressValue;
        _Preview?.StartPreview(SatisfyProgressValue, MAX_SLIDER_VALUE, PREVIEW_DURATION_IN_SECONDS);
        IsPlaying = true;
    }

    private void OnHostLoadCompleted(EventArgs obj)
    {
        Refresh();
    }

    private void OnDeviceReadCompleted(EventArgs obj)
    {
        Refresh();
    }

    private void OnProductActivated(EventArgs<EarSide> obj)
    {
        Refresh();
    }

    private void OnProductCleared(EventArgs<EarSide> obj)
    {
        Refresh();
    }

    private void OnConnectionStatusChangedEvent(EarSide side)
    {
        // Only editability depends on connection state, so a full Refresh is not needed here.
        CanChangeSatisfyProgress = !_SessionHandler.IsOneSideConnectedOneSideSimulated() && CanModify;
    }

    private void HandleSatisfyEnabledChanged(EventArgs<EarSide> obj)
    {
        Refresh(obj.Value);
    }

    private void PreviewAction(double value)
    {
        SatisfyProgressValue = value;
    }

    private void StopAction()
    {
        SatisfyProgressValue = _SatisfyProgressOriginal;
        IsPlaying = false;
    }

    private void AddEvents()
    {
        _EventAggregator.GetEvent<SatisfyEnabledChangedEvent>().Subscribe(HandleSatisfyEnabledChanged);
        _EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(OnHostLoadCompleted);
        _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(OnDeviceReadCompleted);
        _EventAggregator.GetEvent<ProductActivatedEvent>().Subscribe(OnProductActivated);
        _EventAggregator.GetEvent<ProductClearedEvent>().Subscribe(OnProductCleared);
        _EventAggregator.GetEvent<SatisfyDisposeRequestedEvent>().Subscribe(Dispose);
        // GetEvent is null-checked here and in ClearEvents.
        _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Subscribe(OnConnectionStatusChangedEvent);
    }

    private void ClearEvents()
    {
        _EventAggregator.GetEvent<SatisfyEnabledChangedEvent>().Unsubscribe(HandleSatisfyEnabledChanged);
        _EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(OnHostLoadCompleted);
        _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Unsubscribe(OnDeviceReadCompleted);
        _EventAggregator.GetEvent<ProductActivatedEvent>().Unsubscribe(OnProductActivated);
        _EventAggregator.GetEvent<ProductClearedEvent>().Unsubscribe(OnProductCleared);
        _EventAggregator.GetEvent<SatisfyDisposeRequestedEvent>().Unsubscribe(Dispose);
        _EventAggregator.GetEvent<ConnectionStatusChangedEvent>()?.Unsubscribe(OnConnectionStatusChangedEvent);
    }

    public override void Dispose()
    {
        base.Dispose();
        IsInitialized = false;
        ClearEvents();
        if (_Preview != null)
        {
            // Cleared before the preview is disposed, so later commits no longer carry the preview
            // flag.
            IsPlaying = false;
            _Preview.Dispose();
        }
    }

    /// <summary>
    /// Registered with AddStrings in the constructor.
    /// </summary>
    private class RuntimeStrings
    {
        public const string PreviewText = "9099"; // Preview
        public const string StopPreviewText = "9162"; // Stop
        public const string Start = "2008"; // Start
    }
}
