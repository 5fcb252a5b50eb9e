/*
 * Drives the application's state machine. Request methods put values in the shared Parameters
 * collection and then ask the base context to switch to a state type. Activities registered per
 * state are kept in a list that the states fetch from and remove from. Registered Win32 window
 * messages link it to other processes: once RegisterCyveZoWindowMessages has hooked the main
 * window, incoming messages become action notifications, and a memory-mapped block is read for
 * patient data. Shutdown choices are held in two flags that are queried later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.ContextClient.Support;
using CyveZo.Fuse2.EllaTor.States;
using CyveZo.Fuse2.EllaTor.Support;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dispatch.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;
using Prism.Events;
using System.IO.MemoryMappedFiles;
using System.Windows.Interop;
using System.Windows;
using CyveZo.Fuse3.Theme.WPF.Controls;
using System.Text;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.EllaTor
{
  public class SystemContext : FuseContext, ISystemContext
  {
    private readonly IDispatcher _Dispatcher;
    /// <summary>
    /// Pending activity set by Perform or PerformOnce. WhenInAnyOfTheseState copies it and leaves
    /// it in place, so it can be attached to more states until the next Perform call replaces it.
    /// </summary>
    private StateActivity _CurrentlyBuiltActivity;
    /// <summary>
    /// Every registered activity, with one entry per state it was attached to. One Perform call
    /// used for three states gives three entries.
    /// </summary>
    private List<StateActivity> _StateActivities;
    /// <summary>
    /// These fields hold the IDs returned by RegisterWindowMessage. They stay 0 until
    /// RegisterCyveZoWindowMessages runs, and the same string yields the same ID in every process
    /// on the desktop.
    /// </summary>
    private int _SNS_MESSAGE;
    private uint _JALLERIX_STARTED;
    private uint _JALLERIX_SA_EXIT_REQUESTED;
    private int _SA_CLOSING;
    private int _JALLERIX_SA_PATIENT_SELECTED;
    private IEventAggregator _EventAggregator;
    /// <summary>
    /// Set by CancelShutDown, cleared by EnableShutDown and read back through
    /// IsCancelShutDownRequested.
    /// </summary>
    private bool _IsShutDownCancelled;
    private bool _IsStandaloneShutDownRequested;

    public event EventHandler Ready;

    public SystemContext(ICyveZoLogger logger, IAnalyticsLogger analyticLogger, IEventAggregator eventAggregator, IDispatcher dispatcher) : base(logger, analyticLogger)
    {
      _StateActivities = new List<StateActivity>();
      _EventAggregator = eventAggregator;
      _Dispatcher = dispatcher;
    }

    #region Public Methods

    /// <summary>
    /// Initialize runs before the launch argument and ExitOptions.All are stored, so the first
    /// transition to RegistrationState finds both in Parameters.
    /// </summary>
    public Task Launch(string launchArgument)
    {
      Initialize();
      Parameters.Add("LaunchArg", launchArgument);
      Parameters.Add("ExitOptions", ExitOptions.All);

      return SetCurrentState(new Transition() { State = typeof(RegistrationState), TrailLog = "Fitting software started" });
    }

    /// <summary>
    /// Differs from RequestInstrumentsChange only in also setting ShouldReloadFromHost; both target
    /// LaunchPadPatientLoadedState.
    /// </summary>
    public Task RequestLaunchPad()
    {
      Parameters.Add("ShouldReloadFromHost", true);
      Parameters.Add("IsInstrumentsChange", true);

      return SetCurrentState(new Transition() { State = typeof(LaunchPadPatientLoadedState), TrailLog = "Return to Launchpad" });
    }

    public Task RequestInstrumentsChange()
    {
      Parameters.Add("IsInstrumentsChange", true);

      return SetCurrentState(new Transition() { State = typeof(LaunchPadPatientLoadedState), TrailLog = "Return to Instrument Selection" });
    }

    public Task RequestLegacySystem(LegacyRequestArguments requestArguments)
    {
      if (requestArguments == null)
        throw new ArgumentNullException(nameof(requestArguments), "RequestArgument is null. Pass in a LegacyRequestArguments object");

      // IsExpressFit is added only when true, so code reading it has to test whether it is present
      // rather than whether it is false.
      Parameters.Add("LeftProduct", requestArguments.LeftProduct);
      Parameters.Add("RightProduct", requestArguments.RightProduct);
      Parameters.Add("ConnectionRequested", requestArguments.IsConnectionRequested);
      if (requestArguments.IsExpressFit) // Indicates that the Legacy is being invoked through Express Fit
        Parameters.Add("IsExpressFit", true);

      return SetCurrentState(new Transition() { State = typeof(LegacySystemState), TrailLog = "Return to Instrument Selection" });
    }

    public Task ActivateVoidState()
    {
      return SetCurrentState(new Transition() { State = typeof(VoidState), TrailLog = "Activate void state" });
    }

    public async Task RequestShutDown(bool standaloneToo = false, bool showSavePrompt = true)
    {
      // Stored before either branch, so IsStandaloneShutDownRequested reflects the latest request.
      _IsStandaloneShutDownRequested = standaloneToo;
      if (CurrentState is LegacySystemState) // If coming from an ShutDownState, we must not badly reenter in it since it will close NoahLink standalone.
        await RaiseActionPerformed(new ParameterCollection() { { "ShutdownRequested", true }, { "ShowSavePrompt", showSavePrompt } });
      else
      {
        // Outside the legacy state the save-prompt choice reaches ShutDownState through Parameters
        // rather than through action parameters.
        Parameters.Add("ShowSavePrompt", showSavePrompt);
        await SetCurrentState(new Transition() { State = typeof(ShutDownState), TrailLog = "Fitting software shutdown requested" });
      }
    }

    /// <summary>
    /// Only forgets the previous state; Parameters and the registered activities are left as they
    /// are.
    /// </summary>
    public void Clean()
    {
      PreviousState = null;
    }

    public void CancelShutDown()
    {
      _IsShutDownCancelled = true;
    }

    public void EnableShutDown()
    {
      _IsShutDownCancelled = false;
    }

    public bool IsCancelShutDownRequested()
    {
      return _IsShutDownCancelled;
    }

    public bool IsStandaloneShutDownRequested()
    {
      return _IsStandaloneShutDownRequested;
    }


    public Task ActivateFittingSession()
    {
      return SetCurrentState(new Transition() { State = typeof(FittingSessionState), TrailLog = "Go to the Fitting Session" });
    }

    /// <summary>
    /// Starts a fluent registration, and nothing is stored until WhenInAnyOfTheseState is called.
    /// For example, Perform(a).WhenInAnyOfTheseState(typeof(X), typeof(Y)) adds two copies of a,
    /// one per state.
    /// </summary>
    public ISystemContext Perform(Action action, bool keepAlive = false)
    {
      _CurrentlyBuiltActivity = new StateActivity() { IsAsync = false, ShouldKeepSourceAlive = keepAlive };
      _CurrentlyBuiltActivity.Action = action;
      return this;
    }

    /// <summary>
    /// Like Perform, but it always keeps the source alive and marks the activity as single.
    /// RemoveActivity then drops every copy sharing its action, from every state it was attached
    /// to.
    /// </summary>
    public ISystemContext PerformOnce(Action action)
    {
      _CurrentlyBuiltActivity = new StateActivity() { IsAsync = false, ShouldKeepSourceAlive = true, IsSingleActivity = true };
      _CurrentlyBuiltActivity.Action = action;
      return this;
    }

    /// <summary>
    /// Must follow Perform or PerformOnce, because AddStateActivityToList clones the pending
    /// activity and throws while it is null. An empty states array adds nothing.
    /// </summary>
    public void WhenInAnyOfTheseState(params Type[] states)
    {
      foreach (Type state in states)
        AddStateActivityToList(state);
    }

    #endregion Public Methods

    #region Internal Methods

    /// <summary>
    /// Returns a new list, so callers can call RemoveActivity while iterating. Activities with a
    /// null State never match.
    /// </summary>
    internal IEnumerable<StateActivity> GetStateActivities(Type state)
    {
      return new List<StateActivity>(_StateActivities.Where(x => x.State?.Equals(state) ?? false));
    }

    /// <summary>
    /// For a normal activity only that entry is removed. For a single one every entry with an equal
    /// Action goes, so a PerformOnce attached to states X and Y disappears from both after one run.
    /// </summary>
    internal void RemoveActivity(StateActivity activity)
    {
      if (activity.IsSingleActivity)
        _StateActivities.RemoveAll(x => x.Action?.Equals(activity.Action) ?? false);
      else
        _StateActivities.Remove(activity);
    }

    /// <summary>
    /// Broadcasts the registered exit message to all top-level windows. Before
    /// RegisterCyveZoWindowMessages has run, the ID is still 0.
    /// </summary>
    public void PostStandaloneShutDownMessage()
    {
      WinAPI.PostMessage(HWND_BROADCAST, _JALLERIX_SA_EXIT_REQUESTED, IntPtr.Zero, IntPtr.Zero);
    }

    #endregion Internal

    #region Private Methods

    private StateActivity AddStateActivityToList(Type state)
    {
      // Each state gets its own clone, so setting State changes neither the pending activity nor
      // other entries. A clone that is not a StateActivity is skipped and null is returned.
      StateActivity activity = _CurrentlyBuiltActivity.Clone() as StateActivity;
      if (activity != null)
      {
        activity.State = state;
        _StateActivities.Add(activity);
      }
      return activity;
    }

    /// <summary>
    /// Hook on the main window's HwndSource. Unmatched messages pass through untouched, and the
    /// return value is always zero.
    /// </summary>
    private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
      if (msg == _SNS_MESSAGE)
      {
        //Note : we need to publish this event otherwise the launchpad is not updated properly in the itemcontrol see S232942
        _EventAggregator.GetEvent<HostDataChangedEvent>().Publish(EventArgs.Empty);
        // Only this branch marks the message handled; the others leave handled false, so the
        // window still processes those messages.
        handled = true;
      }
      else if (msg == _JALLERIX_SA_PATIENT_SELECTED)
      {
        // Patient data is read from shared memory before the notification is raised, and it
        // travels in the action parameters.
        ParameterCollection parameters = new() { { "StandAlonePatientInfo", ReadStandAlonePatientInfo() } };
        // JALLERIX_STARTED is broadcast again here so the host sees this window as running once it has
        // sent a patient.
        WinAPI.PostMessage(HWND_BROADCAST, _JALLERIX_STARTED, IntPtr.Zero, IntPtr.Zero);
        RaiseActionPerformed(parameters).Await();
        if (System.Windows.Application.Current.MainWindow is FlatWindow window)
          window.BringToFront();
      }
      else if (msg == _JALLERIX_SA_EXIT_REQUESTED)
      {
        //Stand Alone closing
        ParameterCollection parameters = new() { { "StandAlonePatientInfo", null } };
        // A null StandAlonePatientInfo tells the current state that the standalone side is
        // exiting.
        RaiseActionPerformed(parameters).Await();
      }
      else if (msg == _SA_CLOSING)
      {
        if (System.Windows.Application.Current.MainWindow is FlatWindow window)
          window.BringToFront();
        // True when the StandAlonePatientInfo value in Parameters is null or empty, which tells
        // the state whether the host closed without a patient.
        bool hostExitWithoutPatient = string.IsNullOrEmpty(Parameters["StandAlonePatientInfo"].GetValueAs<string>());
        RaiseActionPerformed(new ParameterCollection { { "HostExitWithoutPatient", hostExitWithoutPatient } }).Await();
      }

      return IntPtr.Zero;
    }

    /// <summary>
    /// Read the patient once we receive the JALLERIX Stand Alone Patient selected message.
    /// </summary>
    /// <returns>Returns the selected patient info.</returns>
    private string ReadStandAlonePatientInfo()
    {
      // Opens the named 1024-byte map, or creates it if absent. The whole block is read and the
      // NUL padding is trimmed, so a 5-byte ASCII name followed by zeros comes back as 5
      // characters.
      using (var mmf = MemoryMappedFile.CreateOrOpen("standAloneMMF", 1024))
      {
        var accessor = mmf.CreateViewStream(0, 1024);
        var data = new byte[1024];
        accessor.Read(data, 0, data.Length);
        return Encoding.UTF8.GetString(data).Trim('\0');
      }
    }

    #endregion Private Methods

    #region WinAPI
    private const string JALLERIX_STARTED = "JALLERIX_STARTED";
    private readonly IntPtr HWND_BROADCAST = new(0xffff);
    private const string JALLERIX_SA_EXIT_REQUESTED = "JALLERIX_SA_EXIT_REQUESTED";
    private const string JALLERIX_SA_PATIENT_SELECTED = "JALLERIX_SA_PATIENT_SELECTED";
    private const string SA_CLOSING = "SA_CLOSING";
    private const string NOTIFY = "Notify";

    /// <summary>
    /// Both the STARTED ID and the exit-request ID are also put into Parameters, for code that
    /// reads them from there.
    /// </summary>
    public void RegisterCyveZoWindowMessages()
    {
      _SNS_MESSAGE = WinAPI.RegisterWindowMessage(NOTIFY);

      _JALLERIX_STARTED = (uint)WinAPI.RegisterWindowMessage(JALLERIX_STARTED);
      Parameters.Add("JALLERIXStarted", _JALLERIX_STARTED);

      _JALLERIX_SA_EXIT_REQUESTED = (uint)WinAPI.RegisterWindowMessage(JALLERIX_SA_EXIT_REQUESTED);
      _JALLERIX_SA_PATIENT_SELECTED = WinAPI.RegisterWindowMessage(JALLERIX_SA_PATIENT_SELECTED);
      _SA_CLOSING = WinAPI.RegisterWindowMessage(SA_CLOSING);
      Parameters.Add(JALLERIX_SA_EXIT_REQUESTED, _JALLERIX_SA_EXIT_REQUESTED);

      // The handle is zero until the main window has been shown; the hook and the JALLERIX_STARTED
      // broadcast are then skipped.
      IntPtr mainWindowHandle = new WindowInteropHelper(System.Windows.Application.Current.MainWindow).Handle;
      if (mainWindowHandle != IntPtr.Zero)
      {
        // FromHwnd yields null for a handle that has no WPF HwndSource; in that case no hook is
        // added and nothing is broadcast.
        HwndSource source = HwndSource.FromHwnd(mainWindowHandle);
        if (source != null)
        {
          // The hook is added before the broadcast, so any message sent in reply already reaches
          // WndProc.
          source.AddHook(WndProc);
          WinAPI.PostMessage(HWND_BROADCAST, _JALLERIX_STARTED, IntPtr.Zero, IntPtr.Zero);
        }
      }
    }
    #endregion

    /// <summary>
    /// Logs, then raises Ready with null event data; SystemStateService forwards the first such
    /// event.
    /// </summary>
    public void RaiseReadyEvent()
    {
      Logger.Log("SystemContext.RaiseReadyEvent", CyveZo.XPlatform.Logging.Interfaces.Category.Info);
      Ready?.Invoke(this, null);
    }

    /// <summary>
    /// Same call as ContinueInitialization in the service: the action is raised with no parameters.
    /// </summary>
    public Task LoadPatient()
    {
      return RaiseActionPerformed(null);
    }

  }
}
