/*
 * Runs application shutdown. Activation announces the request and, unless cancellation was
 * requested, either shuts down directly or hands control to the save invoker. The invoker gets
 * callbacks to save, to shut down, or to continue fitting. ShutDownFittingSoftware shows progress,
 * stops device communication when leaving a fitting-related state and posts a standalone shutdown
 * message when one was requested. Its finally block always ends by exiting the process on the main
 * thread. Most collaborators are optional dependencies and may be null, so each use is
 * null-checked or null-conditional.
 */
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.RemoteFineTuning;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse2.UICommon.PubSubEvents;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Unity;
using Category = CyveZo.XPlatform.Logging.Interfaces.Category;
using EarSide = CyveZo.XPlatform.Common.EarSide;

namespace CyveZo.Fuse2.EllaTor.States
{
    public class ShutDownState : SystemState
    {
        private const string MainView = "MainView";
        private readonly IEventAggregator _EventAggregator;
        private readonly IConnectionMonitor _ConnectionMonitor;
        private readonly IReceiverConnectionMonitor _ReceiverConnectionMonitor;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIHostHandler _HostHandler;
        private readonly IFittingAPIConnectionHandler _ConnectionHandler;
        private readonly IFittingAPITestDeviceHandler _TestDeviceHandler;
        private readonly IFittingAPILockUnlockHandler _LockUnlockHandler;
        private readonly IFittingFrameWorkAPI _FittingAPI;
        private readonly ICloudServices _CloudServices;
        private readonly ISaveInvoker _SaveInvoker;
        private readonly ICyveZoDialogService _CyvezoDialogService;
        private readonly IDomainEventRelay _DomainEventRelay;
        private readonly IRegionManager _RegionManager;
        private readonly IMenuProviderRegistry _MenuProviderRegistry;
        private readonly IMenuService _MenuService;
        private readonly IStringServiceManager _StringServiceManager;
        private readonly ISyneNia _SyneNia;

        /// <summary>
        /// Every [OptionalDependency] parameter may arrive as null.
        /// </summary>
        public ShutDownState(ISystemContext context,
                             ICyveZoLogger logger,
                             IEventAggregator eventAggregator,
                             ICyveZoDialogService cyvezoDialogService,
                             IRegionManager regionManager,
                             IMenuProviderRegistry menuProviderRegistry,
                             IMenuService menuService,
                             IStringServiceManager stringServiceManager,
                             ISyneNia syneNia,
                             [OptionalDependency] IDomainEventRelay domainEventRelay,
                             [OptionalDependency] IConnectionMonitor connectionMonitor,
                             [OptionalDependency] IReceiverConnectionMonitor receiverConnectionMonitor,
                             [OptionalDependency] IFittingAPISessionPropertiesHandler sessionHandler,
                             [OptionalDependency] IFittingAPIHostHandler hostHandler,
                             [OptionalDependency] IFittingAPIConnectionHandler connectionHandler,
                             [OptionalDependency] IFittingAPITestDeviceHandler testDeviceHandler,
                             [OptionalDependency] IFittingAPILockUnlockHandler lockUnlockHandler,
                             [OptionalDependency] IFittingFrameWorkAPI fittingAPI,
                             [OptionalDependency] ICloudServices cloudServices,
                             [OptionalDependency] ISaveInvoker saveInvoker)
            : base(context, logger)
        {
            _EventAggregator = eventAggregator;
            _ConnectionMonitor = connectionMonitor;
            _ReceiverConnectionMonitor = receiverConnectionMonitor;
            _SessionHandler = sessionHandler;
            _HostHandler = hostHandler;
            _ConnectionHandler = connectionHandler;
            _TestDeviceHandler = testDeviceHandler;
            _LockUnlockHandler = lockUnlockHandler;
            _FittingAPI = fittingAPI;
            _CloudServices = cloudServices;
            _SaveInvoker = saveInvoker;
            _CyvezoDialogService = cyvezoDialogService;
            _DomainEventRelay = domainEventRelay;
            _RegionManager = regionManager;
            _MenuProviderRegistry = menuProviderRegistry;
            _MenuService = menuService;
            _StringServiceManager = stringServiceManager;
            _SyneNia = syneNia;
        }

        /// <summary>
        /// The only transition uses Transition.Always and leads back to StandAloneState.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(StandAloneState),
                    TrailLog = "Return to StandAlone"
                }
            };
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);

            // Published before the cancel check, so subscribers hear of the request even when it
            // is then cancelled.
            _EventAggregator.GetEvent<ShutDownRequestedEvent>().Publish();

            if (!Context.IsCancelShutDownRequested())
            {
                // With LegacyExitConditions present in the context parameters, or nothing needing
                // a save, shutdown runs with no save prompt.
                if (Context.Parameters.Has("LegacyExitConditions") || !ShouldPromptForSave())
                {
                    await ShutDownFittingSoftware().ConfigureAwait(false);
                }
                else
                {
                    await HandleSaveOptionsBeforeExit(Context.Parameters["ExitOptions"].GetValueAs<ExitOptions>())
                        .ConfigureAwait(false);
                }
            }

            // Reached on every path, including when cancellation was requested.
            Context.EnableShutDown();
        }

        /// <summary>
        /// The invoker decides which callback to run: BeginSaveProcess, ShutDownFittingSoftware or
        /// ContinueFitting. Without an invoker, or when no save handling is needed, shutdown is
        /// immediate.
        /// </summary>
        private Task HandleSaveOptionsBeforeExit(ExitOptions exitOptions)
        {
            // if nothing to save perform normal shut down
            if (_SaveInvoker != null && ShouldShowHandleSaveOnExit())
            {
                return _SaveInvoker.HandleSaveOnExit(BeginSaveProcess, ShutDownFittingSoftware, ContinueFitting,
                    exitOptions);
            }

            return ShutDownFittingSoftware();
        }

        /// <summary>
        /// A manual lock toggle always forces save handling. Otherwise the device must not be in
        /// factory mode (a missing handler counts as not in factory mode). Also, the previous state
        /// must differ from LaunchPadPatientLoadedState, or IsInstrumentsChange must be set.
        /// Example: leaving LaunchPadPatientLoadedState with no toggle change and no
        /// IsInstrumentsChange gives false.
        /// </summary>
        private bool ShouldShowHandleSaveOnExit()
        {
            return _LockUnlockHandler?.IsLockUnlockToggleManuallyChanged == true || 
                   (_TestDeviceHandler?.IsDeviceSetToFactoryMode != true &&
                    (!Context.PreviousState.GetType().Equals(typeof(LaunchPadPatientLoadedState))
                     || Context.Parameters.Has("IsInstrumentsChange")));
        }

        /// <summary>
        /// Uses the same string key as the legacy wait dialog and the same hidden-title modal
        /// window.
        /// </summary>
        private Task ShowProgressDialog()
        {
            var viewModelParam = new ProgressViewParameter
            {
                Text = _StringServiceManager.GetString("9957")
            };

            var viewModelParamDialogParams = new DialogParameters
            {
                { "ProgressViewParameter", viewModelParam }
            };

            return _CyvezoDialogService?.ShowAsync("ProgressView", parameters: viewModelParamDialogParams,
                windowName: "SecondaryHiddenTitleModalDialogWindow");
        }

        private bool ShouldPromptForSave()
        {
            // When the parameter lookup yields null, prompting defaults to on.
            var shouldPromptForSave = Context.Parameters["ShowSavePrompt"]?.GetValueAs<bool>() ?? true;

            if (shouldPromptForSave)
            {
                // Any dirty session, dirty host or manual lock toggle asks for a prompt; an absent
                // handler counts as not dirty.
                return _SessionHandler?.IsSessionDirty() == true ||
                       _HostHandler?.IsHostDirty() == true ||
                       _LockUnlockHandler?.IsLockUnlockToggleManuallyChanged == true;
            }

            return false;
        }

        private Task ContinueFitting()
        {
            // Subscribers learn the shutdown was declined before the view check decides whether to
            // reactivate the fitting session.
            _EventAggregator.GetEvent<ShuttingDownEvent>().Publish(ShutDownRequest.Declined);

            // Tests whether the first active ShellContent view's string form contains
            // MainWebShell; any missing link in the chain yields null, which counts as not the
            // main shell.
            var isCurrentViewMainShell = _RegionManager?.Regions["ShellContent"]?.ActiveViews?.FirstOrDefault()?.ToString()
                ?.Contains("MainWebShell");
            if (isCurrentViewMainShell != true)
            {
                Context.Parameters.Add("ShutDownCancelled", true);
                return Context.ActivateFittingSession();
            }
            return Task.CompletedTask;
        }


        private Task BeginSaveProcess()
        {
            // Saves both database and instrument, passing ShutDownFittingSoftware as the callback
            // for the save invoker.
            return _SaveInvoker.BeginSave(SaveOptions.Database | SaveOptions.Instrument, ShutDownFittingSoftware);
        }

        private async Task ShutDownFittingSoftware()
        {
            await ShowProgressDialog();
            // UI status is set true here and set back to false in the finally block, so it is
            // reset even when shutdown steps throw.
            _EventAggregator.GetEvent<UIStatusChangedEvent>().Publish(true);

            try
            {
                // Coming from StandAloneState or WebUpdateState skips device shutdown.
                if (!Context.PreviousState.GetType().Equals(typeof(StandAloneState)) &&
                    !Context.PreviousState.GetType().Equals(typeof(WebUpdateState)))
                {
                    await HandleCommonTaskShutdown().ConfigureAwait(false);
                }

                if (Context.IsStandaloneShutDownRequested())
                {
                    Logger.Log("Standalone ShutDown was Requested, Posting message...", Category.Info);
                    Context.PostStandaloneShutDownMessage();
                }
            }
            catch (Exception exception)
            {
                // Logs the outer message and then each inner exception in turn; an exception
                // wrapping two nested ones logs three messages.
                Logger.Log(exception.Message, Category.Exception);
                var inner = exception;

                while (inner?.InnerException != null)
                {
                    Logger.Log(inner.InnerException.Message, Category.Exception);
                    inner = inner.InnerException;
                }

            }
            finally
            {
                _EventAggregator.GetEvent<UIStatusChangedEvent>().Publish(false);
                // Termination runs in finally, so the process is ended even after a failed device
                // shutdown.
                await TerminateFittingSoftwareProcess().ConfigureAwait(false);
            }

            await (_CyvezoDialogService?.RaiseRequestCloseDialogAsync("ProgressView") ?? Task.CompletedTask);
        }

        /// <summary>
        /// Everything depends on the connection handler. Detection stops first, then loss
        /// monitoring. Then a connected side is disconnected or, with EarSide.None, any lost-side
        /// record is cleared, before device activity stops and the API and cloud services are
        /// disposed.
        /// </summary>
        private async Task HandleCommonTaskShutdown()
        {
            if (_ConnectionHandler != null)
            {
                await _ConnectionHandler.StopDetectionAsync().ConfigureAwait(false);

                _ConnectionMonitor?.StopMonitoringConnectionLoss();
                _ReceiverConnectionMonitor?.StopMonitoringReceiverConnectionLoss();

                var side = _ConnectionHandler.ConnectedSide;

                if (side != EarSide.None)
                {
                    await _ConnectionHandler.DisconnectAsync(side).ConfigureAwait(false);
                }
                else
                {
                    _ConnectionHandler.ClearLostConnectionSide();
                }

                await (_FittingAPI?.Connection.StopCommunicationDeviceActivity() ?? Task.CompletedTask).ConfigureAwait(false);
                _FittingAPI?.Dispose();
                _CloudServices?.Dispose();
            }
        }

        private Task ClearAnyDialogs()
        {
            // With no dialog service, a completed task is returned.
            return _CyvezoDialogService?.RaiseRequestCloseAllDialogsAsync() ?? Task.CompletedTask;
        }
        

        private void RevertAllParametersToStartupParameters()
        {
            // Keeps only LaunchArg, then restores ExitOptions.All.
            Context.Parameters.RemoveAll(x => x.Name != "LaunchArg");
            Context.Parameters.Add("ExitOptions", ExitOptions.All);
        }

        private void ClearAllInactiveShellViews()
        {
            var shellContentRegion = _RegionManager.Regions["ShellContent"];
            // Only views that are in the region but not active are removed; active views stay.
            var inActiveViews = shellContentRegion.Views.Except(shellContentRegion.ActiveViews);

            foreach (var view in inActiveViews)
            {
                shellContentRegion.Remove(view);
            }
        }

        /// <summary>
        /// Announces explicit termination and disposes the context. Then Environment.Exit(0) is
        /// posted to the main thread with Send priority.
        /// </summary>
        private Task TerminateFittingSoftwareProcess()
        {
            Logger.Log("Fitting Software Terminated", Category.Info);
            _EventAggregator.GetEvent<ShuttingDownEvent>().Publish(ShutDownRequest.ExplicitTermination);
            Context.Dispose();

            return PostOnMainThread(() => { Environment.Exit(0); }, DispatcherPriority.Send);
        }
    }
}
