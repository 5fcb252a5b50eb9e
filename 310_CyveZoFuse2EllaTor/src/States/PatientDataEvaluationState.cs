/*
 * Chooses where startup goes once patient data is loaded. On activation it marks modules ready for
 * initialization through a filter that skips the Noah, AutoREM and accessory modules unless a
 * LaunchedFromNoah parameter exists, and then it runs the active transition. The transitions lead
 * to the legacy system, to a fitting session or to the launch pad. The choice depends on the host
 * handler's fitting data and session products and on the StartFromLaunchPad context parameter.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.EllaTor.Support;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;

namespace CyveZo.Fuse2.EllaTor.States
{
    public class PatientDataEvaluationState : SystemState
    {
        private const string NoahModule = nameof(NoahModule);
        private const string AutoREMModule = nameof(AutoREMModule);
        private const string AccessoriesModule = nameof(AccessoriesModule);
        private const string AccessoryPairingModule = nameof(AccessoryPairingModule);
        
        private IFittingAPIHostHandler _HostHandler;
        private ModuleTypesManager _ModuleTypesManager;
        
        public PatientDataEvaluationState(ISystemContext context,
            ICyveZoLogger logger,
            IFittingAPIHostHandler hostHandler, ModuleTypesManager moduleTypesManager)
            : base(context, logger)
        {
            _HostHandler = hostHandler;
            _ModuleTypesManager = moduleTypesManager;
        }

        /// <summary>
        /// Indices run 0, 1, 2 in declared order. Both async conditions need fitting data and
        /// StartFromLaunchPad false, and only the first also needs a legacy product, so any session
        /// that matches the first also matches the second. The legacy check is numbered ahead of
        /// it, and the Always entry catches every remaining case.
        /// </summary>
        protected override SortedSet<Transition> BuildTransitions()
        {
            int idx = 0;
            var transitions = new SortedSet<Transition>
            {
                new Transition(idx++)
                {
                    AsyncCondition = ShouldLaunchLegacySystemForExistingSession,
                    State = typeof(LegacySystemState),
                    TrailLog = "Evaluate existing devices in session"
                },
                new Transition(idx++)
                {
                    AsyncCondition = ShouldStartFittingForExistingSession,
                    State = typeof(FittingSessionState),
                    TrailLog = "Evaluate existing devices in session"
                },
                new Transition(idx++)
                {
                    Condition = Transition.Always,
                    State =  typeof(LaunchPadPatientLoadedState),
                    TrailLog = "Load Session into web components"
                }
            };

            return transitions;
        }
        
        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);
            // Modules are marked ready before the next state's transition is awaited, so the
            // next state loads the session with its modules ready for initialization.
            _ModuleTypesManager.SetAllModulesToReadyForInitialization(ShouldExcludeModule);
            await PerformCurrentActiveTransition().ConfigureAwait(false);
        }
        
        private async Task<bool> ShouldStartFittingForExistingSession()
        {
            return await _HostHandler.HasFittingData && 
                   !Context.Parameters["StartFromLaunchPad"].GetValueAs<bool>();
        }

        private async Task<bool> ShouldLaunchLegacySystemForExistingSession()
        {
            bool shouldLaunchLegacy = false;

            // The parameter is checked first, so a launch pad start returns false without asking
            // the host for fitting data.
            if (!Context.Parameters["StartFromLaunchPad"].GetValueAs<bool>() &&
                await _HostHandler.HasFittingData)
            {
                shouldLaunchLegacy = IsAnyProductLegacy(
                    _HostHandler.LeftSessionInformation.Product, 
                    _HostHandler.RightSessionInformation.Product);
            }

            return shouldLaunchLegacy;
        }
        
        private bool IsAnyProductLegacy(params IProduct[] products)
        {
            // A null product counts as not legacy: for (null, legacy product) the result is true,
            // for (null, null) it is false, and an empty argument list gives false.
            return products.Any(x => x?.IsLegacy == true);
        }
        
        private bool ShouldExcludeModule(string moduleName)
        {
            // Has checks only that LaunchedFromNoah exists, not its value. Example: AutoREMModule
            // without that parameter returns true and is skipped. With the parameter present, each
            // of the four names returns false, so the accessory modules become ready for
            // initialization even though the loading state's filter always excludes them from
            // loading.
            var nonProductFittingModules = new [] { NoahModule, AutoREMModule, AccessoriesModule, AccessoryPairingModule };

            // Outside a Noah launch, accessory modules are excluded here as in the loading state's
            // filter, so they do not become ready for initialization.
            return nonProductFittingModules.Contains(moduleName) && 
                   !Context.Parameters.Has("LaunchedFromNoah");
        }
    }
}
