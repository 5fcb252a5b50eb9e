/*
 * A super state that leads into DFS calibration or, failing that, on to the in-situ audiometry
 * super state. On activation, the base activation finishes before a transition is performed. Its
 * milestone of 60 is below InsituAudiometrySuperState's 70 and SaveSuperState's 80, matching the
 * order in which these states hand over.
 */
using DRANOZA.Fitting.Preferences;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    [Milestone(60)]
    public class DFSCalibrationSuperState : FuseState<IExpressFitContext>
    {
        private readonly IPreferenceService _PreferenceService;
        private readonly IFittingAPIConnectionValidation _ConnectionValidator;

        public DFSCalibrationSuperState(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager, 
                                        IPreferenceService preferenceService,IFittingAPIConnectionValidation connectionValidator)
            : base(context, logger)
        {
            _PreferenceService = preferenceService;
            _ConnectionValidator = connectionValidator;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1) { Condition = ShouldCalibrateDFS, State = typeof(DFSCalibrationState), ShouldReEvaluationCondition  = false ,TrailLog = "Calibrate DFS" },
                new Transition(2) { Condition = Transition.Always, State = typeof(InsituAudiometrySuperState), TrailLog = "InsituAudiometrySuperState"}
            };
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);
            await base.PerformCurrentActiveTransition().ConfigureAwait(false);
        }
        /// <summary>
        /// Has a side effect as well as a result. It always returns true, and each time it is
        /// evaluated it adds "ShouldMute" = true to the context parameters for the states that
        /// follow to read. Because the result is fixed, the condition itself never rules out the
        /// calibration transition.
        /// </summary>
        private bool ShouldCalibrateDFS()
        {
            bool shouldMute = true;
            Context.Parameters.Add("ShouldMute", shouldMute);
            return shouldMute;
        }
    }
}
