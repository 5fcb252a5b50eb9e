/*
 * Wraps one ISystemContext behind a service API. Request methods forward to the context, a few
 * write values into its Parameters, and the Is… properties test the exact type of the context's
 * current state. StartFittingSoftware classifies the launch argument, subscribes to the context's
 * Ready event and then launches; the first Ready is forwarded once to this service's subscribers.
 * Disposing the service disposes the context.
 */
using System;
using System.Threading.Tasks;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.ContextClient.Support;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.EllaTor.States;
using System.Linq;

namespace CyveZo.Fuse2.EllaTor
{
  public sealed class SystemStateService : ISystemStateService
  {
    private ISystemContext _SystemContext;

    /// <summary>
    /// Hands the ISystemContext-to-SystemContext mapping to a registration callback supplied by the
    /// caller; a null callback registers nothing.
    /// </summary>
    public static void InitializeTypes(Action<Type, Type> typesRegistration)
    {
      typesRegistration?.Invoke(typeof(ISystemContext), typeof(SystemContext));
    }

    public SystemStateService(ISystemContext systemContext)
    {
      _SystemContext = systemContext;
    }

    #region Public Methods

    public async Task StartFittingSoftware(string launchArgument)
    {
      // Matching is a case-insensitive substring test. An argument containing "/T" lowers to
      // contain "/t" and sets IsLaunchedFromNoah.
      var noahArguments = new string[] { "noah", "-t", "/t", "-peerid" };
      // A null launchArgument throws a NullReferenceException here.
      var launchArgumentLower = launchArgument.ToLower();
      IsLaunchedFromNoah = noahArguments.Any(x => launchArgumentLower.Contains(x));
      // The web-update check runs only when the first test failed, so the two flags are never both
      // true.
      if (!IsLaunchedFromNoah)
      {
        var webUpdateArguments = new string[] { "-w", "/w" };
        IsLaunchedForWebUpdate = webUpdateArguments.Any(x => launchArgumentLower.Contains(x));
      }

      // Subscribed before Launch, so a Ready raised during launch is already forwarded.
      _SystemContext.Ready += OnSystemContextReady;
      if (IsLaunchedForWebUpdate)
        //give time to WebUpdate splash to show
        await Task.Delay(500).ConfigureAwait(false);
      await _SystemContext.Launch(launchArgument).ConfigureAwait(false);
    }

    public Task RequestLaunchPad()
    {
      return _SystemContext.RequestLaunchPad();
    }

    public Task RequestInstrumentChange()
    {
      return _SystemContext.RequestInstrumentsChange();
    }

    public Task RequestLegacySystem(LegacyRequestArguments requestArguments)
    {
      return _SystemContext.RequestLegacySystem(requestArguments);
    }

    public Task RequestShutDown(bool standaloneToo = false, bool showSavePrompt = true)
    {
      return _SystemContext.RequestShutDown(standaloneToo, showSavePrompt);
    }

    public Task ActivateFittingSession()
    {
      return _SystemContext.ActivateFittingSession();
    }

    public Task ActivateVoidState()
    {
      return _SystemContext.ActivateVoidState();
    }

    public void EnableShutdown()
    {
      _SystemContext.EnableShutDown();
    }

    /// <summary>
    /// Does nothing when IsTransparentLaunch is present in Parameters. Otherwise the current state
    /// must be exactly StandAloneState. A true selectInstrument sends StartFromLaunchPad, while
    /// false sends null parameters.
    /// </summary>
    public async Task ProceedFromStandAlone(bool selectInstrument)
    {
      bool isTransparentLaunch = _SystemContext.Parameters.Has("IsTransparentLaunch");
      if (!isTransparentLaunch)
      {
        if (!_SystemContext.CurrentState.GetType().Equals(typeof(StandAloneState)))
          throw new InvalidOperationException("JALLERIX Is not in StandAlone");
        ParameterCollection parameters = null;
        if (selectInstrument)
          parameters = new ParameterCollection() { { "StartFromLaunchPad", true } };
        await _SystemContext.RaiseActionPerformed(parameters);
      }
    }

    public Task ContinueInitialization()
    {
      return _SystemContext.RaiseActionPerformed(null);
    }

    public void CancelShutDown()
    {
      _SystemContext.CancelShutDown();
    }

    public void SetExitOptions(ExitOptions exitOptions)
    {
      _SystemContext.Parameters.Add("ExitOptions", exitOptions);
    }

    public void SetIsInstrumentChange()
    {
      _SystemContext.Parameters.Add("IsInstrumentsChange", true);
    }

    public Task LoadPatient()
    {
      return _SystemContext.LoadPatient();
    }

    public void RegisterCyveZoWindowMessages()
    {
      _SystemContext.RegisterCyveZoWindowMessages();
    }

    #endregion Public Methods

    public bool IsInFittingSession
    {
      // Also true during an instrument change whatever the state, because the IsInstrumentsChange
      // entry in Parameters is enough.
      get { return IsCurrentState(typeof(FittingSessionState)) || IsChangingInstruments(); }
    }

    public bool IsInLaunchPad
    {
      get { return IsCurrentState(typeof(LaunchPadNoPatientState)) || IsCurrentState(typeof(LaunchPadPatientLoadedState)); }
    }

    public bool IsShuttingDown
    {
      get { return IsCurrentState(typeof(ShutDownState)); }
    }

    public bool IsInLegacy
    {
      get { return IsCurrentState(typeof(LegacySystemState)); }
    }

    public bool IsInStandAlone
    {
      get { return IsCurrentState(typeof(StandAloneState)); }
    }

    public bool IsLaunchedFromNoah { get; private set; }
    public bool IsLaunchedForWebUpdate { get; private set; }

    public event EventHandler Ready;

    #region Public Methods to get Information on the SystemState

    /// <summary>
    /// Compares exact types, so a subclass of the given state does not match, and a null current
    /// state gives false.
    /// </summary>
    private bool IsCurrentState(Type state)
    {
      return _SystemContext.CurrentState?.GetType().Equals(state) ?? false;
    }

    private bool IsChangingInstruments()
    {
      return _SystemContext.Parameters.Has("IsInstrumentsChange");
    }

    #endregion Public Methods

    /// <summary>
    /// Disposing the service also disposes the context it wraps.
    /// </summary>
    public void Dispose()
    {
      _SystemContext.Dispose();
      GC.SuppressFinalize(this);
    } 

    private void OnSystemContextReady(object sender, EventArgs e)
    {
      // Unsubscribing first means only the first Ready after StartFittingSoftware is forwarded.
      _SystemContext.Ready -= OnSystemContextReady;
      Ready?.Invoke(this, e);
    }
  }
}
