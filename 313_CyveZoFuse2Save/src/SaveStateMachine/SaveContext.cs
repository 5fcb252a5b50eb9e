/*
 * Starts and ends one run of the save state machine. BeginSave keeps the caller's optional exit
 * action and initializes the base context. It then fills Parameters with the save options, the
 * main region name and, only when an exit action was given, a WillExit flag. Finally it
 * transitions straight into InitiateSaveSuperState. On termination the base termination is awaited
 * first, and then exactly one follow-up runs: the stored exit action, or reactivation of the
 * fitting session. BeginSave therefore has to run before RequestTermination for the exit action to
 * be seen.
 */
using System;
using System.Threading.Tasks;
using Prism.Events;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.Save.SaveStateMachine.States;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;

namespace CyveZo.Fuse2.Save.SaveStateMachine
{
    /// <summary>
    /// The state machine context for the save
    /// </summary>
    public class SaveContext : FuseContext, ISaveContext
    {
        /// <summary>
        /// Used only in RequestTermination, and only when no exit action was supplied.
        /// </summary>
        private ISystemStateService _SystemStateService;
        private IEventAggregator _EventAggregator;
        private readonly IFittingAPIConnectionHandler _FittingAPIConnectionHandler;

        #region Instance fields
        private EarSide _InChargerSide;
        /// <summary>
        /// Set by BeginSave, which may set it to null. Its presence decides both whether WillExit
        /// is added and which follow-up RequestTermination runs.
        /// </summary>
        private Func<Task> _ExitAction;
        #endregion Instance fields

        #region Conctructors
        public SaveContext(ICyveZoLogger logger,
            IAnalyticsLogger analyticsLogger,
            ISystemStateService systemStateService,
            IEventAggregator eventAggregator,
            IFittingAPIConnectionHandler fittingAPIConnectionHandler)
            : base(logger, analyticsLogger)
        {
            _SystemStateService = systemStateService;
            _EventAggregator = eventAggregator;
            _FittingAPIConnectionHandler = fittingAPIConnectionHandler;
        }

        #endregion Conctructors


        #region Methods

        /// <inheritdoc />
        public Task BeginSave(SaveOptions saveOption, Func<Task> exitAction = null)
        {
            _ExitAction = exitAction;

            Initialize();

            if (_ExitAction != null)
            {
                // WillExit is added only when an exit action exists, so the states can check
                // whether the key is present.
                Parameters.Add("WillExit", true);
            }

            Parameters.Add("SaveOptions", saveOption);
            Parameters.Add("MainRegionName", "SaveMainRegion");

            // Transition 0 has no condition and names its target state directly, so the save
            // always begins in InitiateSaveSuperState.
            return TransitionToState(new Transition(0)
            {
                State = typeof(InitiateSaveSuperState),
                TrailLog = "Begin save"
            });
        }

        public override async Task RequestTermination()
        {
            // The base termination finishes before either follow-up runs.
            await base.RequestTermination();

            if (_ExitAction != null)
            {
                await _ExitAction();
            }
            else
            {
                await _SystemStateService.ActivateFittingSession();
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        #endregion Methods
    }
}
