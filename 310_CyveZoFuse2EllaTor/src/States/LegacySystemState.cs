/*
 * Hands control to a separate legacy process and brings the fitting session back when that process
 * reports how it exited. On activation it arms both transitions, shows a wait dialog, detaches
 * from the host, clears the fitting for both ears, releases the communication device and launches
 * the legacy process. Later, external actions report saves, exit conditions and shutdown requests.
 * _IsLegacySaved and _LegacyExitConditions carry state between these actions and the reconnect
 * logic. The two transition conditions read only the stored exit conditions, so a transition is
 * taken only after HandleLegacyExitConditions has stored them and asked the base class to act.
 */
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse2.EllaTor.Support;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using Unity;

namespace CyveZo.Fuse2.EllaTor.States
{
    public class LegacySystemState : SystemState
    {
        /// <summary>
        /// Key looked up through the string service to get the text of the wait dialog;
        /// ShutDownState uses the same key for its progress dialog.
        /// </summary>
        private const string Please_Wait = "9957";

        /// <summary>
        /// Optional dependency, so this may be null. Paths that use it check for null.
        /// </summary>
        private readonly IHostSwitcher _HostSwitcher;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPIHostHandler _HostHandler;
        private readonly IFittingFrameWorkAPI _FittingFramework;
        private readonly ICyveZoDialogService _CyveZoDialogService;
        private readonly IStringServiceManager _StringService;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly LegacyProcessHandler _LegacyProcessHandler;
        /// <summary>
        /// Assigned only when an external action carries LegacyExitConditions; both transition
        /// conditions read from it.
        /// </summary>
        private LegacyExitConditions _LegacyExitConditions;
        /// <summary>
        /// Set by a LegacySavePerformed action and never cleared in this class; once true, a later
        /// non-standalone reconnect tells the host to use its latest session before loading.
        /// </summary>
        private bool _IsLegacySaved;

        public LegacySystemState(ISystemContext context,
                                 ICyveZoLogger logger,
                                 IFittingAPIConnectionHandler connectionHandler,
                                 [OptionalDependency] IHostSwitcher hostSwitcher,
                                 IFittingAPIHostHandler hostHandler,
                                 LegacyProcessHandler legacyProcessHandler,
                                 IFittingFrameWorkAPI fittingFrameWork,
                                 ICyveZoDialogService cyvezoDialogService,
                                 IStringServiceManager stringService,
                                 IFittingAPISessionPropertiesHandler sessionHandler)
            : base(context, logger)
        {
            _HostSwitcher = hostSwitcher;
            _ConnectionHandler = connectionHandler;
            _HostHandler = hostHandler;
            _LegacyProcessHandler = legacyProcessHandler;
            _FittingFramework = fittingFrameWork;
            _CyveZoDialogService = cyvezoDialogService;
            _StringService = stringService;
            _SessionHandler = sessionHandler;
        }

        /// <summary>
        /// The base class initializes first, so the process handler receives the context only after
        /// base setup has finished.
        /// </summary>
        public override async Task Initialize()
        {
            await base.Initialize().ConfigureAwait(false);
            _LegacyProcessHandler.Initialize(Context);
        }

        /// <summary>
        /// Shutdown and return both depend on the same stored exit conditions, so ShouldShutDown
        /// and IsLegacyReturned together choose between ShutDownState and
        /// LaunchPadPatientLoadedState.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = IsShutDownRequestedFromLegacy,
                    State = typeof(ShutDownState),
                    TrailLog = "Shutdown requested from Legacy"
                },
                new Transition(2)
                {
                    Condition = IsReturnToCurrentPlatform,
                    State = typeof(LaunchPadPatientLoadedState),
                    TrailLog = "Return from Legacy"
                }
            };
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);
            // Every transition is marked active on each activation, before any exit conditions can
            // arrive.
            ActivateTransitions();
            await ShowWaitDialog().ConfigureAwait(false);

            // The host is switched or terminated first, then the fitting for both ears is removed
            // and the device released, so the legacy process starts only after the current
            // platform has let go of these.
            await HandleHostConnectionBeforeLegacyProcessLaunch().ConfigureAwait(false);
            await _SessionHandler.RemoveFittingForSideAsync(EarSide.Both)
                .ConfigureAwait(false);
            await ReleaseDeviceConnectionResources().ConfigureAwait(false);
            await _LegacyProcessHandler.LaunchLegacy().ConfigureAwait(false);

            // The wait dialog stays open for the whole launch sequence; with no dialog service the
            // close step becomes a completed task.
            await (_CyveZoDialogService?.RaiseRequestCloseDialogAsync("ProgressView") ?? Task.CompletedTask);
        }

        /// <summary>
        /// Saves are handled before exit conditions, so if both keys come in one action,
        /// _IsLegacySaved is already true when ReconnectToHost runs. With null parameters only the
        /// dialog is shown and closed.
        /// </summary>
        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            await ShowWaitDialog().ConfigureAwait(false);
            await base.OnExternalActionPerformed(parameters).ConfigureAwait(false);

            if (parameters != null)
            {
                if (parameters.Has("LegacySavePerformed"))
                {
                    await HandleSaveForLegacy().ConfigureAwait(false);
                }

                if (parameters.Has("LegacyExitConditions"))
                {
                    await HandleLegacyExitConditions(parameters).ConfigureAwait(false);
                }

                if (parameters.Has("ShutdownRequested"))
                {
                    // A shutdown request is passed straight to the process handler and does not go
                    // through the transitions.
                    _LegacyProcessHandler.SignalLegacySystemShutdown();
                }
            }

            await (_CyveZoDialogService?.RaiseRequestCloseDialogAsync("ProgressView") ?? Task.CompletedTask);
        }

        private async Task HandleLegacyExitConditions(ParameterCollection parameters)
        {
            _LegacyExitConditions = parameters["LegacyExitConditions"]
                .GetValueAs<LegacyExitConditions>();

            // When the legacy process reports a return, the fitting framework is reinitialized
            // before the host reconnect that depends on it.
            if (_LegacyExitConditions.IsLegacyReturned)
            {
                await _FittingFramework.Initialize().ConfigureAwait(false);
            }

            await ReconnectToHost().ConfigureAwait(false);

            // The conditions now read the freshly stored exit conditions, so this call can move
            // the machine to shutdown or back to the patient-loaded state.
            await base.PerformCurrentActiveTransition().ConfigureAwait(false);
        }

        private async Task ShowWaitDialog()
        {
            if (_CyveZoDialogService != null)
            {
                // Checking first keeps a second progress dialog from stacking on one already
                // opened by activation or by an earlier action.
                var isDialogOpen = await _CyveZoDialogService.IsDialogOpenAsync("ProgressView").ConfigureAwait(false);
                if (!isDialogOpen)
                {
                    var viewModelParam = new ProgressViewParameter
                    {
                        Text = _StringService.GetString(Please_Wait)
                    };

                    var viewModelParamDialogParams = new global::Prism.Services.Dialogs.DialogParameters
                    {
                        { "ProgressViewParameter", viewModelParam }
                    };

                    await (_CyveZoDialogService.ShowAsync("ProgressView", parameters: viewModelParamDialogParams,
                        windowName: "SecondaryHiddenTitleModalDialogWindow") ?? Task.CompletedTask);
                }

            }
        }

        private bool IsShutDownRequestedFromLegacy()
        {
            return _LegacyExitConditions.ShouldShutDown;
        }

        private bool IsReturnToCurrentPlatform()
        {
            return _LegacyExitConditions.IsLegacyReturned;
        }

        /// <summary>
        /// The switcher is used only when the app was launched standalone and the optional switcher
        /// is present. The host is terminated in every case.
        /// </summary>
        private async Task HandleHostConnectionBeforeLegacyProcessLaunch()
        {
            if (Context.Parameters.Has("LaunchedFromStandAlone") && _HostSwitcher != null)
            {
                await _HostSwitcher.SwitchToLegacyMode(saveIfNeeded: true).ConfigureAwait(false);
            }

            await TerminateHost();
        }

        private Task ReleaseDeviceConnectionResources()
        {
            return _ConnectionHandler.DisconnectCommunicationDevice();
        }

        /// <summary>
        /// Mirrors the launch path. In standalone mode with a switcher, the switch is reverted.
        /// Otherwise the host is reinitialized and, on success, loaded, using its latest session if
        /// the legacy side saved. On failure, the problem is only logged.
        /// </summary>
        private async Task ReconnectToHost()
        {
            Logger.Log("Calling InitializeHost", Category.Info);

            _HostHandler.SetupNoahCallback();

            if (Context.Parameters.Has("LaunchedFromStandAlone") && _HostSwitcher != null)
            {
                // Matches the launch path, which switches only when _HostSwitcher is present.
                await _HostSwitcher.RevertHostSwitch().ConfigureAwait(false);
            }
            else
            {
                var success = await _HostHandler.Host.InitializeHost();

                if (success)
                {
                    if (_IsLegacySaved)
                    {
                        _HostHandler.Host.UseLatestSession();
                    }

                    await _HostHandler.LoadFromHost().ConfigureAwait(false);
                }
                else
                {
                    Logger.Log("InitializeHost returned false", Category.Exception);
                }
            }
        }

        private Task TerminateHost()
        {
            Logger.Log("Calling TerminateHost", Category.Info);

            return _HostHandler.Host.TerminateHost();
        }

        /// <summary>
        /// The saved flag is set in every case. In standalone mode, the host switch is reverted
        /// with configurations reloaded, then switched back to legacy mode.
        /// </summary>
        private async Task HandleSaveForLegacy()
        {
            _IsLegacySaved = true;
            if (Context.Parameters.Has("LaunchedFromStandAlone") && _HostSwitcher != null)
            {
                await _HostSwitcher.RevertHostSwitch(reLoadConfigurations: true).ConfigureAwait(false);
                await _HostSwitcher.SwitchToLegacyMode(saveIfNeeded: true).ConfigureAwait(false);
            }
        }

        private void ActivateTransitions()
        {
            foreach (var transition in Transitions)
            {
                transition.IsActive = true;
            }
        }
    }
}
