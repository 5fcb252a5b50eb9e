/*
 * Lets the user choose a target gain percentage from a fixed list of 60 to 110 in steps of 10,
 * applies that choice to both ears through the gain handler, and keeps the shown selection in step
 * with the session's TargetPercentageValue. InitMultiplyer must run first: it reads the session
 * value, subscribes to the domain events and only then sets _bInitialized, which lets later
 * SelectedValue changes queue ApplyMultiplyer on the UI dispatcher. GetPercentageValue and
 * GetTargetPercentage convert between the session enum and the int shown in the list. The
 * _IsSelecting and _IsHIRead flags keep values that come from the session or instrument from being
 * applied back to the device. UnSuscribeToDomainEvents reverses the subscriptions and clears the
 * initialized flag.
 */
using Prism.Events;
using CyveZo.XPlatform.FittingRules.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Automation.Fitting;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using EventArgs = System.EventArgs;
using Application = System.Windows.Application;

namespace CyveZo.Fuse2.GainAdjustment.ViewModels;

/// <summary>
/// The view model of the target multipilyer.
/// </summary>
public class TargetMultipliersViewModel : UICommon.BaseViewModel
{
    #region Constructors
    /// <summary>initializes a new instance of the <see cref="TargetMultipliersViewModel" /> class</summary>
    /// <param name="fittingFrameWork">The fitting framework</param>
    /// <param name="session">The fitting session properties</param>
    /// <param name="fittingGainHandler">Facility for the fitting framework gain API</param>
    /// <param name="stringServiceManager">The string service instance</param>
    public TargetMultipliersViewModel(IFittingFrameWorkAPI fittingFrameWork, IFittingAPISessionPropertiesHandler session,
        IFittingAPIGainHandler fittingGainHandler, IStringServiceManager stringServiceManager, IEventAggregator eventAggregator) : base(stringServiceManager)
    {
        _FittingFrameWork = fittingFrameWork;
        _Session = session;
        _FittingGainHandler = fittingGainHandler;
        _EventAggregator = eventAggregator;
        AddStrings(typeof(RunTimeStringIDs));

        // The AutomationId setter runs before the command exists here; casting null gives null, so
        // the null-conditional update is skipped, and the command is then created with the same
        // id.
        AutomationId = GainAutomationIds.TargetMultiplierItems;
        // The command's action is empty; later AutomationId changes reach it through the property
        // setter.
        SelectionChangedCommand = new AnalyticsDelegateCommand(() => { }, AutomationId);
    }

    #endregion

    #region Private_Elements

    private readonly IFittingFrameWorkAPI _FittingFrameWork;
    readonly IFittingAPIGainHandler _FittingGainHandler;
    private readonly IFittingAPISessionPropertiesHandler _Session;
    private readonly IEventAggregator _EventAggregator;
    /// <summary>
    /// True only between InitMultiplyer and UnSuscribeToDomainEvents; it gates both the
    /// SelectedValue setter and ApplyMultiplyer.
    /// </summary>
    private bool _bInitialized;
    private string _AutomationId;

    #endregion

    #region Public_Properties

    /// <summary>
    /// Gets the target multipliers list.
    /// </summary>
    public List<TargetMultiplierViewModel> TargetsMultiplyers => _Multiplyers;

    /// <summary>
    /// Automation identification text.
    /// </summary>
    public string AutomationId { get => _AutomationId; set { SetProperty(ref _AutomationId, value); ((AnalyticsDelegateCommandBase)SelectionChangedCommand)?.UpdateAutomationId(AutomationId); } }

    /// <summary>
    /// Fitting selection changed command
    /// </summary>
    public ICommand SelectionChangedCommand { get; }

    #endregion

    #region Static_Elements

    /// <summary>
    /// Static, so every instance shares these items; each Value has a matching case in
    /// GetTargetPercentage, and any value without one would be applied as P100.
    /// </summary>
    static private List<TargetMultiplierViewModel> _Multiplyers = new List<TargetMultiplierViewModel>
    {
        new(){Value=60, AutomationId = GainAutomationIds.GetTargetMultiplierItemsAutomationIds("60")},
        new(){Value=70, AutomationId = GainAutomationIds.GetTargetMultiplierItemsAutomationIds("70")},
        new(){Value=80, AutomationId = GainAutomationIds.GetTargetMultiplierItemsAutomationIds("80")},
        new(){Value=90, AutomationId = GainAutomationIds.GetTargetMultiplierItemsAutomationIds("90")},
        new(){Value=100, AutomationId = GainAutomationIds.GetTargetMultiplierItemsAutomationIds("100")},
        new(){Value=110, AutomationId = GainAutomationIds.GetTargetMultiplierItemsAutomationIds("110")}
    };

    #endregion

    #region Local_Constants

    static class LocalConstants
    {
        public const string TargetGainsLabel = "10783";
        public const string TargetGainsToolTip = "9624";
        public const string SelectedValue = "SelectedValue";
        public const string IsPediatric = "IsPediatric";
        public const string IsAdult = "IsAdult";
    }

    #endregion

    #region Var_Elements

    /// <summary>
    /// Starts at 100, the same fallback both mapping methods use.
    /// </summary>
    private int _SelectedValue = 100;
    private int _percentageCrrnt;
    /// <summary>
    /// Set for the whole run of ApplyMultiplyer so HandleResponsesChanged ignores the response
    /// events that the apply itself causes.
    /// </summary>
    private volatile bool _IsSelecting;
    private bool _IsPediatric;
    private bool _IsSatisfyActive;
    #endregion

    public int SelectedValue
    {
        get => _SelectedValue;
        set
        {
            if (_SelectedValue == value)
            {
                return;
            }
            // Keeps the previous selection before it is overwritten.
            _percentageCrrnt = _SelectedValue;
            _SelectedValue = value;
            RaisePropertyChanged(LocalConstants.SelectedValue);

            // Until initialization finishes, including the first read inside InitMultiplyer, a new
            // value only refreshes the binding.
            if (!_bInitialized)
            {
                return;
            }

            // Set while HandleHIReadCompleted copies the device's value, so that value is not
            // applied back to the device.
            if (_IsHIRead)
            {
                return;
            }

            // Queued on the dispatcher, so the setter returns before any gain is applied.
            Application.Current.Dispatcher.BeginInvoke(new Action(() => ApplyMultiplyer().Await()));
        }
    }
    public bool IsPediatric
    {
        get => _IsPediatric;
        set
        {
            if (_IsPediatric == value)
            {
                return;
            }
            _IsPediatric = value;
            RaisePropertyChanged(LocalConstants.IsPediatric);
            // IsAdult is derived from _IsPediatric, so both bindings must be told.
            RaisePropertyChanged(LocalConstants.IsAdult);
        }
    }

    internal void InitMultiplyer()
    {
        // Runs while _bInitialized is still false, so the session's value is shown without being
        // applied.
        SelectedValue = GetPercentageValue(_Session.TargetPercentageValue);
        CanModify = _Session.CanModifySession;

        _EventAggregator.GetEvent<CurrentProgramResponseChangedEvent>().Subscribe(HandleResponsesChanged);
        _EventAggregator.GetEvent<InitialFitCompletedEvent>().Subscribe(HandleInitialFitCompletedEvent);
        _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Subscribe(HandleHIReadCompleted);
        _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Subscribe(HandleConnectionStatus);
        _EventAggregator.GetEvent<HostLoadCompletedEvent>().Subscribe(HandleHostLoadCompleted);
        _bInitialized = true;
        // The ear side argument is ignored; this call just refreshes IsOneSimulated once after
        // subscribing.
        HandleConnectionStatus(EarSide.None);
    }
    internal void UnSuscribeToDomainEvents()
    {
        _EventAggregator.GetEvent<CurrentProgramResponseChangedEvent>().Unsubscribe(HandleResponsesChanged);
        _EventAggregator.GetEvent<InitialFitCompletedEvent>().Unsubscribe(HandleInitialFitCompletedEvent);
        _EventAggregator.GetEvent<InstrumentReadCompletedEvent>().Unsubscribe(HandleHIReadCompleted);
        _EventAggregator.GetEvent<ConnectionStatusChangedEvent>().Unsubscribe(HandleConnectionStatus);
        _EventAggregator.GetEvent<HostLoadCompletedEvent>().Unsubscribe(HandleHostLoadCompleted);
        // A queued ApplyMultiplyer that runs after this returns early, because it checks the flag
        // again.
        _bInitialized = false;
    }

    public bool IsSatisfyActive
    {
        get => _IsSatisfyActive;
        set
        {
            SetProperty(ref _IsSatisfyActive, value);
        }
    }

    public bool IsAdult => !_IsPediatric;
    /// <summary>
    /// Refreshed only when the connection status or host load events arrive, since nothing else
    /// raises its change.
    /// </summary>
    public bool IsOneSimulated => !_FittingFrameWork.SessionProperties.IsOneSideConnectedOneSideSimulated();

    private void HandleConnectionStatus(EarSide obj)
    {
        RaisePropertyChanged(nameof(IsOneSimulated));
    }

    private async System.Threading.Tasks.Task ApplyMultiplyer()
    {
        // Set before the initialized check; the finally block clears it on early return and on
        // exceptions.
        _IsSelecting = true;
        try
        {
            if (!_bInitialized)
            {
                return;
            }
            // Reads SelectedValue when the queued call runs, so if the user picked again in
            // between, the latest value is applied; for example 80 gives P80.
            var percentage = GetTargetPercentage(SelectedValue);
            await _FittingGainHandler.ApplyPercentageGain(percentage, EarSide.Both);
            await _Session.SynchronizeWithDevice();
            // Raised again after the device sync so the binding shows the value that was applied.
            RaisePropertyChanged(LocalConstants.SelectedValue);
        }
        finally
        {
            _IsSelecting = false;
        }
    }

    /// <summary>
    /// Values without a case fall back to P100; for example 75 gives P100, and 100 also takes this
    /// default.
    /// </summary>
    internal TargetPercentage GetTargetPercentage(int selectedPersentage)
    {
        //default is 100
        TargetPercentage percentage = TargetPercentage.P100;
        switch (selectedPersentage)
        {
            case 60: percentage = TargetPercentage.P60;
                break;
            case 70: percentage = TargetPercentage.P70;
                break;
            case 80: percentage = TargetPercentage.P80;
                break;
            case 90: percentage = TargetPercentage.P90;
                break;
            case 110: percentage = TargetPercentage.P110;
                break;
        }

        return percentage;
    }

    /// <summary>
    /// Any enum value not listed here maps to 100.
    /// </summary>
    private int GetPercentageValue(TargetPercentage targetPercentage)
    {
        var percentage = 100;
        switch (targetPercentage)
        {
            case TargetPercentage.P110: percentage = 110; break;
            case TargetPercentage.P100: percentage = 100; break;
            case TargetPercentage.P90: percentage = 90; break;
            case TargetPercentage.P80: percentage = 80; break;
            case TargetPercentage.P70: percentage = 70; break;
            case TargetPercentage.P60: percentage = 60; break;
        }

        return percentage;

    }

    private void HandleResponsesChanged(EventArgs<EarSide> e)
    {
        if (_IsSelecting)
        {
            return;
        }

        // Example: the session reports P90 while 100 is selected; the field becomes 90 and a
        // change is raised, but no apply is queued.
        var percentageResponse = GetPercentageValue(_Session.TargetPercentageValue);
        if (_SelectedValue == percentageResponse)
        {
            return;
        }
        // Writes the field and skips the setter, so a value taken from the session is not sent
        // back to the device.
        _SelectedValue = percentageResponse;
        RaisePropertyChanged(LocalConstants.SelectedValue);
    }

    private void HandleInitialFitCompletedEvent(EventArgs<EarSide> e)
    {
        // Loads the preferred percentage into the session first; the setter then queues an apply
        // if the model is initialized.
        _Session.TargetPercentageFromPreferences();
        SelectedValue = GetPercentageValue(_Session.TargetPercentageValue);
    }

    private void HandleHIReadCompleted(System.EventArgs obj)
    {
        // The flag is set around the setter so the value read from the instrument only updates the
        // display; CanModify is then refreshed from the session.
        _IsHIRead = true;
        SelectedValue = GetPercentageValue(_Session.TargetPercentageValue);
        _IsHIRead = false;
        CanModify = _Session.CanModifySession;
    }

    private bool _IsHIRead = false;

    private void HandleHostLoadCompleted(System.EventArgs args)
    {
        RaisePropertyChanged(nameof(IsOneSimulated));
    }

    internal static class RunTimeStringIDs
    {
        public const string TargetGainsLabel = "10783";
        public const string TargetGainsToolTip = "9624";
        public const string SatisfyActiveWarningMessage = "9879";
    }
}
