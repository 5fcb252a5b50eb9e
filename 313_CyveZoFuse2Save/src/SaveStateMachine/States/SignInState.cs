namespace CyveZo.Fuse2.Save.SaveStateMachine.States
{
  using System.Collections.Generic;
  using System.Threading.Tasks;
  using DRANOZA.Fitting.Preferences;
  using global::Prism.Events;
  using global::Prism.Regions;
  using CyveZo.Fuse2.StateMachineCore;
  using CyveZo.Fuse2.StatemachinePresentation.States;
  using CyveZo.Fuse2.UICommon;
  using CyveZo.Fuse3.Logging.Interfaces;

  /// <summary>
  /// Shows the sign-in dialog and waits for UserSignedInEvent before going on with remote service
  /// handling.
  /// </summary>
  public class SignInState : SaveViewState
  {
    #region constants

    private const string SignInView = "SignInView";
    private readonly IEventAggregator _EventAggregator;
    private readonly IPreferenceService _PreferenceService;

    #endregion

    #region constructor
    public SignInState(ISaveContext context, ICyveZoLogger logger, IRegionManager regionManager, IEventAggregator eventAggregator, IPreferenceService preferenceService)
      : base(context, logger, regionManager)
    {
      this._EventAggregator = eventAggregator;
      this._PreferenceService = preferenceService;
    }

    #endregion

    #region methods

    public override async Task Initialize()
    {
      await base.Initialize().ConfigureAwait(false);
      // Subscribed in Initialize, not on activation; the handler unsubscribes itself after the
      // first event.
      this._EventAggregator.GetEvent<UserSignedInEvent>().Subscribe(this.OnSignInEvent);
    }

    /// <summary>
    /// Defines the state transition rules for the <see cref="SignInState"/>.
    /// </summary>
    /// <returns>The transition rules.</returns>
    protected override SortedSet<Transition> BuildTransitions()
    {
      var transitions = new SortedSet<Transition>
      {
        new(1)
        {
          // Taken whether or not sign-in succeeded; the next state tells the cases apart by the
          // IsUserSignedIn parameter.
          Condition = Transition.Always,
          State = typeof(RemoteServiceHandlingSuperState),
          TrailLog = "Sign in completed",
        },
      };

      return transitions;
    }

    /// <summary>
    /// Gets the name of region view which is used with returning views.
    /// </summary>
    /// <returns>The name of the region</returns>
    protected override string RegionName() => "SaveRemoteServiceRegion";

    /// <summary>
    /// Gets the name of the view to display.
    /// </summary>
    /// <returns>The name of the view.</returns>
    protected override string ViewName() => SignInView;

    protected override NavigationParameters GetNavigationParameters()
    {
      // A nonzero cloudAdLoginJallerix preference picks the Direction sign-in dialog, zero picks the
      // IXDETOR one.
      bool signInDirectionEnabled = this._PreferenceService.GetValue<int>("cloudAdLoginJallerix") != 0;

      if (signInDirectionEnabled)
      {
        this.Context.Parameters.Add("DialogContext", "SignInDirectionFullView");
      }
      else
      {
        this.Context.Parameters.Add("DialogContext", "SignInIXDETORFullView");
      }

      // DialogContext is added to the context before the base copies all context parameters into
      // the navigation parameters.
      return base.GetNavigationParameters();
    }

    private void OnSignInEvent(bool isUserSignedIn)
    {
      // Unsubscribing first means later sign-in events cannot fire this transition again.
      this._EventAggregator.GetEvent<UserSignedInEvent>().Unsubscribe(this.OnSignInEvent);
      if (isUserSignedIn)
      {
        // Set only on success, so a missing key means the user did not sign in.
        this.Context.Parameters.Add("IsUserSignedIn", isUserSignedIn);
      }

      this.PerformCurrentActiveTransition().Await();
    }

    #endregion
  }
}
