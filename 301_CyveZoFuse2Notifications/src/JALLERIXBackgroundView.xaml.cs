/*
 * Shows the dialog registered as "WebUpdateDialog" and then asks the system to shut down,
 * whichever way the dialog closes. On Loaded the view subscribes to ShowDialogEvent and starts a
 * one-shot 250 ms timer, so the dialog opens either when the timer fires or when the event is
 * published. On Unloaded the view undoes both steps. It also lists the one region name that this
 * view hosts.
 */
using System;
using System.Timers;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.Notifications.Support;
using CyveZo.Fuse2.Notifications.Views;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StringService.Interfaces;
using System.Threading.Tasks;
using DRANOZA.DevOps.Common.API;
using CyveZo.Fuse2.RemoteFineTuning;
using Prism.Ioc;

namespace CyveZo.Fuse2.Notifications;
/// <summary>
/// Interaction logic for JALLERIXBackgroundView.xaml
/// </summary>
public partial class JALLERIXBackgroundView : ContentPresenter, IRegionsContainer
{
    /// <summary>
    /// Holds the string ID for the dialog title, which is looked up through the string service.
    /// </summary>
    private class RuntimeStrings
    {
        public const string WebUpdater = "3573";
    }

    private readonly IEventAggregator? _EventAggregator;
    private readonly ICyveZoDialogService? _CyveZoDialogService;
    private readonly ISystemStateService? _SystemStateService;
    private readonly IStringServiceManager? _StringService;
    private System.Timers.Timer? _TriggerTimer;
    #region Constructors


    /// <summary>
    /// Passes null for every dependency, so DataContext stays unset and all service fields are
    /// null.
    /// </summary>
    public JALLERIXBackgroundView()
        : this(null, null, null, null, null)
    {
    }

    public JALLERIXBackgroundView(JALLERIXBackgroundViewModel viewModel, IEventAggregator eventAggregator,
        ICyveZoDialogService cyveZoDialogService, ISystemStateService systemStateService, IStringServiceManager stringService)
    {
        // DataContext is only replaced when a view model is supplied.
        if (viewModel != null)
        {
            DataContext = viewModel;
        }
        _EventAggregator = eventAggregator;
        _CyveZoDialogService = cyveZoDialogService;
        _SystemStateService = systemStateService;
        _StringService = stringService;

        InitializeComponent();

    }
    /// <summary>
    /// The timer fires on a System.Timers thread, not on the UI thread.
    /// </summary>
    private void ContentControl_Loaded(object sender, RoutedEventArgs e)
    {
        _EventAggregator?.GetEvent<ShowDialogEvent>().Subscribe(OnWebUpdateDialog);
        StartTimer();  //delayed to allow UI to load
        Window w = Window.GetWindow(this);
    }
    /// <summary>
    /// The field is set to null so that the next StartTimer builds a new timer instead of reusing
    /// the disposed one.
    /// </summary>
    private void ContentControl_Unloaded(object sender, RoutedEventArgs e)
    {
        _EventAggregator?.GetEvent<ShowDialogEvent>().Unsubscribe(OnWebUpdateDialog);
        _TriggerTimer?.Stop();
        _TriggerTimer?.Dispose();
        _TriggerTimer = null;
    }
    #endregion

    #region IRegionContainer implimentation
    public bool NotAutoPopulate { get; set; }  //Not Autopopulating - handle regions here or manually set IsPopulated to true before autopopulate
    public bool IsPopulated { get; set; }

    /// <summary>
    /// Returns a new list on each get; the name matches the region that NotificationsModule fills
    /// with EmptyView.
    /// </summary>
    public IList<string> Regions
    {
        get
        {
            List<string> reginList =
            [
                "JALLERIXBackgroundNavigationContentRegion"
            ];
            return reginList;
        }
    }

    #endregion

    #region Private Methods

    private void OnWebUpdateDialog(string args = "")
    {
         WebUpdateDialog(args).Await();
    }
    
    /// <summary>
    /// If there is no dialog service, the code uses a None result, so the shutdown request still
    /// goes out.
    /// </summary>
    private async Task WebUpdateDialog(string args = "")
    {
        DialogParameters parameters = new();
        parameters.Add("Title", _StringService.GetString(RuntimeStrings.WebUpdater));

        // When the app was launched for a web update, the dialog waits 1500 ms before it opens.
        if (_SystemStateService.IsLaunchedForWebUpdate)
        {
            await Task.Delay(1500);
        }
        
        var result = await (_CyveZoDialogService?.ShowDialogAsync("WebUpdateDialog", parameters)
            ?? Task.FromResult<IDialogResult>(new DialogResult(ButtonResult.None)));
        await WebUpdateDialogResult(result);
    }

    /// <summary>
    /// The dialog result is ignored; shutdown is requested for any button.
    /// </summary>
    private Task WebUpdateDialogResult(IDialogResult dialogResult)
    {
        return _SystemStateService.RequestShutDown();
    }
    
    /// <summary>
    /// AutoReset is false, so Stop here only makes sure the timer does not run again before the
    /// dialog opens.
    /// </summary>
    private void OnTimerElapsed(object? sender, ElapsedEventArgs e)
    {
        _TriggerTimer?.Stop();
        OnWebUpdateDialog();
    }

    /// <summary>
    /// The first call creates a 250 ms one-shot timer. A later call stops the timer, sets the new
    /// interval and starts it again, which pushes back any tick that was still pending.
    /// </summary>
    private void StartTimer(int interval = 250)
    {
        if (_TriggerTimer == null)
        {
            _TriggerTimer = new System.Timers.Timer(interval);
            _TriggerTimer.AutoReset = false;
            _TriggerTimer.Elapsed += OnTimerElapsed;
        }
        else
        {
            _TriggerTimer?.Stop();
            _TriggerTimer!.Interval = interval;
        }
        _TriggerTimer.Start();
    }

    #endregion

}
