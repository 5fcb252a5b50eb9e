/*
 * Loads the patient from the host at startup and loads the remaining modules. On activation it
 * raises the main window once per context and clears its loading flags, then runs patient loading
 * and module loading together and waits for both. With non-legacy fitting data and no launch pad
 * request, it stores the products and fitted side in the context and navigates the shell straight
 * to the fitting view; otherwise it runs its one transition to the evaluation state. A one-shot
 * subscription to the host patient loaded event raises the context ready event, and host failures
 * end in a shutdown request or in an error dialog whose actions request one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Prism.Events;
using Prism.Regions;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Hosts.Interfaces;
using CyveZo.Fuse2.EllaTor.Support;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme;
using CyveZo.Fuse3.Theme.WPF.Controls;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.EllaTor.States
{
    public class PatientDataLoadingState : SystemState
    {
        /// <summary>
        /// These are string service ids for the fatal error dialog's title and message, and they
        /// are resolved only when HandleError builds the dialog.
        /// </summary>
        private const string FatalErrorTitle = "10808";
        private const string FatalErrorMessage = "10810"; 
        private const string NoahModule = nameof(NoahModule);
        private const string AutoREMModule = nameof(AutoREMModule);
        private const string AccessoriesModule = nameof(AccessoriesModule);
        private const string AccessoryPairingModule = nameof(AccessoryPairingModule);
        private const string InitializeFittingFromSessionAllView = nameof(InitializeFittingFromSessionAllView);

        private readonly IFittingAPIHostHandler _HostHandler;
        private readonly ModuleLoader _ModuleLoader;
        private readonly IEventAggregator _EventAggregator;
        private readonly ICyveZoDialogService _CyveZoDialogService;
        private readonly IStringServiceManager _StringService;
        private readonly IRegionManager _RegionManager;
        private readonly IFittingAPISessionPropertiesHandler _SessionPropertiesHandler;

        public PatientDataLoadingState(ISystemContext context, 
            ICyveZoLogger logger, 
            IFittingAPIHostHandler hostHandler,  
            ModuleLoader moduleLoader, 
            IEventAggregator eventAggregator,
            ICyveZoDialogService cyvezoDialogService, 
            IStringServiceManager stringServiceManager, 
            IRegionManager regionManager,
            IFittingAPISessionPropertiesHandler sessionPropertiesHandler,
            IHost host)
            : base(context, logger)
        {
            _HostHandler = hostHandler;
            _ModuleLoader = moduleLoader;
            _EventAggregator = eventAggregator;
            _CyveZoDialogService = cyvezoDialogService;
            _StringService = stringServiceManager;
            _RegionManager = regionManager;
            _SessionPropertiesHandler = sessionPropertiesHandler;

            // The host is attached to the shared handler during construction, so IsHostAvailable
            // and LoadFromHost in LoadPatientData run against it.
            _HostHandler.Host = host;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            int idx = 1;
            var transitions = new SortedSet<Transition>
            {
                new Transition(idx++)
                {
                    // The only transition is unconditional, so each PerformCurrentActiveTransition
                    // call from this state moves to the evaluation state.
                    Condition = Transition.Always,
                    State = typeof(PatientDataEvaluationState),
                    TrailLog = "Load Patient Data"
                }
            };

            return transitions;
        }

        public override async Task Initialize()
        {
            await base.Initialize();
            // The handler unsubscribes itself on its first call, so only the first
            // HostPatientLoadedEvent after initialization reaches it.
            _EventAggregator.GetEvent<HostPatientLoadedEvent>().Subscribe(OnHostDataProcessed);
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);
            
            
            // The flag is created once per context so the indexer read below always finds an
            // entry. After the window is raised the flag is set true, and later activations with
            // the same context skip BringToFront.
            if (!Context.Parameters.Has("HasBeenBroughtToFront"))
            {
                Context.Parameters.Add("HasBeenBroughtToFront", false);
            }

            // The flag is read on the calling thread and captured by the lambda, which runs on the
            // UI thread at Send priority. Awaiting the dispatcher operation waits until the window
            // work has finished.
            bool hasBeenBroughtToFront = Context.Parameters["HasBeenBroughtToFront"].GetValueAs<bool>();
            await Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                if (Application.Current.MainWindow is FlatWindow window)
                {
                    if (!hasBeenBroughtToFront)
                    {
                        window.BringToFront();
                        Context.Parameters["HasBeenBroughtToFront"].Value = true;
                    }

                    if (window.DataContext is IBaseViewModel viewModel)
                    {
                        viewModel.IsLoading = viewModel.IsLoadingAsync = false;
                    }
                }
            }), DispatcherPriority.Send);

            // Patient loading starts without being awaited, so module loading overlaps it. Both
            // must finish before fitting data is checked, and an exception from either one
            // surfaces at its await.
            Task loadPatientTask = LoadPatientData();

            await PrepareModules().ConfigureAwait(false);

            await loadPatientTask.ConfigureAwait(false);
            
            // We already know we`ve loaded the patient, and we know we have fitting data. 
            // If we don't have legacy fitting data, we should immediately shortcircuit.  
            var hasFittingData = await HasValidFittingData();
            
            // Example: non-legacy fitting data with StartFromLaunchPad false short-circuits.
            // Legacy fitting data, or a launch pad start, falls through to the transition, and the
            // evaluation state then makes the choice.
            var shouldShortCircuit = hasFittingData && 
                                     !Context.Parameters["StartFromLaunchPad"].GetValueAs<bool>();
            
            if (shouldShortCircuit)
            {
                // These values travel with the Context that is passed as a navigation parameter
                // below, and this branch runs none of this state's transitions.
                Context.Parameters.Add("LeftProduct", _HostHandler.LeftSessionInformation.Product);
                Context.Parameters.Add("RightProduct", _HostHandler.RightSessionInformation.Product);
                Context.Parameters.Add("InitializeFittingFromSessionSide", _HostHandler.GetFittedSide());
                Context.Parameters.Add("FromStartup", true);

                // Earlier awaits use ConfigureAwait(false) and may leave this code off the UI
                // thread, so navigation is marshalled through the dispatcher.
                await Application.Current.Dispatcher.InvokeAsync(() => _RegionManager
                    
                    // Trigger neccessary views to be created. 
                    .NavigateTo(InitializeFittingFromSessionAllView) 
                    
                    // Transfer state to the fitting UI and let the view s handle the rest
                    .In("ShellContent", new NavigationParameters
                    {
                        {"Context", Context}
                    }));
            }
            else
            {
                // Run transitions to launch pad, legacy or fitting process...
                await PerformCurrentActiveTransition().ConfigureAwait(false);
            }
        }

        private async Task<bool> HasValidFittingData()
        {
            var hasFittingData = await _HostHandler.HasFittingData;
            // Returns true only when the host has fitting data and none of it is legacy. For
            // example, fitting data with HasLegacyFittingData true returns false.
            return hasFittingData && !_HostHandler.HasLegacyFittingData;
        }

        protected override async Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            await base.OnExternalActionPerformed(parameters);
            // An external action reruns the single transition, so it also moves to the evaluation
            // state.
            await PerformCurrentActiveTransition().ConfigureAwait(false);
        }
        
        private Task PrepareModules()
        {
            return _ModuleLoader.LoadAllRemainingModules(ShouldExcludeModule);
        }
        
        private bool ShouldExcludeModule(string moduleName)
        {
            var nonProductFittingModules = new [] { NoahModule, AutoREMModule };
            var remainingModules = new [] { AccessoriesModule, AccessoryPairingModule };

            // Example: AccessoriesModule and AccessoryPairingModule always return true and are
            // skipped. NoahModule returns true unless a LaunchedFromNoah parameter exists,
            // whatever its value. Any other name returns false and is loaded.
            return (nonProductFittingModules.Contains(moduleName) && 
                   !Context.Parameters.Has("LaunchedFromNoah")) ||
                   remainingModules.Contains(moduleName);
        }

        private async Task LoadPatientData()
        {   
            bool hostIsAvailable = await _HostHandler.IsHostAvailable();

            // When the host is unreachable, a shutdown is requested and the method returns before
            // any transparent selection or LoadFromHost call.
            if (!hostIsAvailable)
            {
                Logger.Log("Could not connect to Noah. Shutting down", Category.Exception);
                await Context.RequestShutDown().ConfigureAwait(false);
                return;
            }

            // Selection comes before LoadFromHost, so the host loads the session that was picked
            // from the launch parameters.
            await HandleTransparentPatientData().ConfigureAwait(false);
            
            CommunicationStatusMessage loadStatus = await _HostHandler.LoadFromHost().ConfigureAwait(false);

            // Any status other than Success is logged and shows the fatal dialog, whose close and
            // confirm actions both request shutdown.
            switch (loadStatus)
            {
                // All is good
                case CommunicationStatusMessage.Success:
                    break;

                // Error occourd, abort
                default:
                    Logger.Log("Could not load from host. Shutting down", Category.Exception);
                    await HandleError();

                    break;
            }
        }

        private async Task HandleTransparentPatientData()
        {
            if (Context.Parameters.Has("IsTransparentLaunch"))
            {
                //NOAH transfer service launches SA3 directly on left or right side and also sets a patient and a session id. With SA3 knowing patient and session id the load should be transparent.
                long patientId = Context.Parameters["PatientID"]?.GetValueAs<long>() ?? -1;
                var currentSessionID = Context.Parameters["SessionID"]?.Value as string;

                // sessionID stays -1 when SessionID is missing or empty. A non-numeric value makes
                // TryParse write 0, so "abc" gives 0 rather than -1.
                long sessionID = -1;
                if (!string.IsNullOrEmpty(currentSessionID))
                {
                    long.TryParse(currentSessionID, out sessionID);
                }

                Guid sessionId = new Guid();
                if (Context.Parameters.Has("Guid"))
                {
                    Guid.TryParse(Context.Parameters["Guid"].GetValueAs<string>(), out sessionId);
                }

                DateTime? standaloneSessionDateTime = null;
                
                if (Context.Parameters.Has("StandAloneSessionTick"))
                {
                    var dateString = Context.Parameters["StandAloneSessionTick"].GetValueAs<string>();
                    // long.Parse throws on a non-numeric tick string. The value is read as
                    // DateTime ticks, so "0" gives DateTime.MinValue.
                    long ticks = long.Parse(dateString);
                    standaloneSessionDateTime = new DateTime(ticks);
                }
                
                bool sessionSelectedTransparently = 
                    await _HostHandler.SelectTransparently(patientId, sessionID, sessionId,
                        standaloneSessionDateTime);
                
                // A failed selection logs a warning through the static logger instance and
                // requests shutdown.
                if (!sessionSelectedTransparently)
                {
                    CyveZoLogger.Instance.Log("Invalid patient selected", Category.Warning);
                    await Context.RequestShutDown();
                }
            }
        }
        
        private void OnHostDataProcessed(EventArgs e)
        {
            // Unsubscribing first makes this handler run at most once per subscription.
            _EventAggregator.GetEvent<HostPatientLoadedEvent>().Unsubscribe(OnHostDataProcessed);
            
            bool showLaunchPad = Context.Parameters["StartFromLaunchPad"].GetValueAs<bool>();

            // Example: with StartFromLaunchPad false and a legacy product on either side, the
            // window stays in its starting state and no ready event is raised here. When the
            // launch pad is requested, the ready event is always raised.
            if (showLaunchPad || !HasLegacyFitting())
            {
                (Application.Current.MainWindow as ICyveZoWindow).IsStarting = false;
                Context.RaiseReadyEvent();
            }
        }

        private bool HasLegacyFitting()
        {
            // A null product on a side counts as not legacy.
            return _HostHandler.LeftSessionInformation.Product?.IsLegacy == true ||
                   _HostHandler.RightSessionInformation.Product?.IsLegacy == true;
        }

        private Task HandleError()
        {
            // With no dialog service, the method returns a completed task, so HandleError awaits
            // nothing and no shutdown is requested from here.
            return _CyveZoDialogService?.ShowDialogAsync("MessageView", new DialogParameters
            {
                {"Title", _StringService.GetString(FatalErrorTitle)},
                {"MessageViewParameter", new MessageViewParameter
                {
                    Message = GetString(FatalErrorMessage), 
                    Thumbnail = ProgressStates.Error, 
                    PositiveLabel = GetString("2197"), 
                    CloseAction = OnFatalErrorAction, 
                    PositiveAction = OnFatalErrorAction
                }}
            }) ?? Task.CompletedTask;
        }

        private Task OnFatalErrorAction()
        {
            return Context.RequestShutDown();
        }
        
        /// <summary>
        /// Resolves a string id through the string service for the dialog's message and button
        /// label.
        /// </summary>
        private ObjectName GetString(string stringId)
        {
            return _StringService.GetString(stringId);
        }
    }
}
