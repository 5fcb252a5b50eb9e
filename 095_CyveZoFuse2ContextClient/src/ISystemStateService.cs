using CyveZo.Fuse2.ContextClient.Support;

namespace CyveZo.Fuse2.ContextClient;

/// <summary>
/// Single source of the application's current mode and of requests to move between launch screen,
/// fitting session, legacy system and shutdown.
/// </summary>
public interface ISystemStateService
{
    bool IsInFittingSession { get; }

    bool IsInLaunchPad { get; }

    bool IsShuttingDown { get; }

    bool IsInLegacy { get; }

    bool IsLaunchedFromNoah { get; }

    bool IsLaunchedForWebUpdate { get; }

    /// <summary>
    /// Used when starting fitting software as a standalone application.
    /// Initializes the system state to <see cref="VoidState"/> and start listening for NOAH communication.
    /// </summary>
    event EventHandler Ready;

    /// <summary>
    /// By default a save prompt is shown, and only a launch from NOAH is covered unless
    /// standaloneToo is set.
    /// </summary>
    Task RequestShutDown(bool standaloneToo = false, bool showSavePrompt = true);

    /// <summary>
    /// The arguments carry which products and serials to hand over and whether to connect or start
    /// quick fitting.
    /// </summary>
    Task RequestLegacySystem(LegacyRequestArguments requestArguments);

    Task RequestLaunchPad();

    Task RequestInstrumentChange();

    Task ActivateFittingSession();

    Task ActivateVoidState();

    /// <summary>
    /// The flag chooses whether instrument selection is part of continuing from standalone start.
    /// </summary>
    Task ProceedFromStandAlone(bool selectInstrument);

    /// <summary>
    /// Used when starting fitting software as a standalone application.
    /// When this method is called the fitting software will continue from the void state and start as usual.
    /// Call this method after <see cref="Ready"/> and any initialization that should take place before the fitting software starts.
    /// </summary>
    Task ContinueInitialization();

    Task StartFittingSoftware(string launchArgument);

    /// <summary>
    /// Lets an exit choice such as continuing fitting back out of a shutdown already requested.
    /// </summary>
    void CancelShutDown();

    void SetExitOptions(ExitOptions exitOptions);

    void SetIsInstrumentChange();

    /// <summary>
    /// Load the current contextual patient.
    /// </summary>
    Task LoadPatient();

    void EnableShutdown();

    /// <summary>
    /// Register notifications for window messages used by the system state service
    /// </summary>
    void RegisterCyveZoWindowMessages();
}
