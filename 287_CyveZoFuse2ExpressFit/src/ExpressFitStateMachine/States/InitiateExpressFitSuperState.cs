/*
 * Starts an ExpressFit run as a super state. Initialize runs the base setup and then may set the
 * main window title. Activation shows the ExpressFit main view unless audiogram selection comes
 * first, marks the session as in auto-fit, and then performs whichever transition is active. Two
 * transitions are built: AudiogramSelectionState when ShouldSelectAudiogram holds, and an
 * always-true fallback into ConnectionSuperState. The injected region manager, session handler,
 * window, configuration and system-state services are kept in fields for these steps.
 */
using Prism.Common;
using Prism.Regions;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.XPlatform.Common;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    [Milestone(MilestoneIndex.RedefineNavigation)]
    public class InitiateExpressFitSuperState : FuseState<IExpressFitContext>
    {
        #region Fields

        private IRegionManager _RegionManager;
        private IFittingAPISessionPropertiesHandler _SessionHandler;
        private ICyveZoWindow _CyveZoWindow;
        private IConfigMan _ConfigMan;
        private ISystemStateService _SystemStateService;

        #endregion

        #region Constructors

        public InitiateExpressFitSuperState(IExpressFitContext context, ICyveZoLogger logger, IRegionManager regionManager, IFittingAPISessionPropertiesHandler sessionHandler, ICyveZoWindow cyvezoWindow, IConfigMan configMan, ISystemStateService systemStateService) : base(context, logger)
        {
            _RegionManager = regionManager;
            _SessionHandler = sessionHandler;
            _CyveZoWindow = cyvezoWindow;
            _ConfigMan = configMan;
            _SystemStateService = systemStateService;
        }

        #endregion

        #region Overrides

        public override async Task Initialize()
        {
            // The base initialization is awaited first, so the title is set only after it
            // completes.
            await base.Initialize().ConfigureAwait(false);
            await SetMainWindowTitle().ConfigureAwait(false);
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>
            {
                new Transition(1)
                {
                    // The same predicate is used again in HandleStateActivation, so both places
                    // agree on whether audiogram selection is taken.
                    Condition = ShouldSelectAudiogram,
                    State = typeof(AudiogramSelectionState),
                    TrailLog = "Multiple Audiograms exist"
                },
                new Transition(2)
                {
                    Condition = Transition.Always,
                    State = typeof(ConnectionSuperState),
                    TrailLog = "Begin connection for ExpressFit"
                }
            };
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);

            // This reads as !(A && B): the main view is skipped only when audiogram selection is
            // wanted and the first transition in the set is active. For example, with one
            // audiogram, ShouldSelectAudiogram is false and the view is always shown.
            if(!ShouldSelectAudiogram() || !Transitions.First().IsActive)
            {
                // The current context goes to the view under the "Context" key.
                _RegionManager.NavigateTo("ExpressFitMainView").In("ShellContent", new NavigationParameters { { "Context", Context } });
            }
            // The flag is set whichever view was chosen, and before the transition runs.
            _SessionHandler.IsInAutoFit = true;

            await PerformCurrentActiveTransition().ConfigureAwait(false);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Audiogram selection applies only when the run did not come from insitu and the session
        /// has more than one audiogram. A null parameter or value counts as not from insitu. For
        /// example, true from insitu gives false even when many audiograms exist.
        /// </summary>
        private bool ShouldSelectAudiogram()
        {
            var isAutoFitFromInsitu = Context.Parameters["IsAutoFitFromInsitu"]?.GetValueAs<bool>() ?? false;
            return !isAutoFitFromInsitu && _SessionHandler.HasMultipleAudiograms;
        }

        private async Task SetMainWindowTitle()
        {
            // The title changes only when the system state reports IsInLaunchPad. Otherwise the
            // method completes with no work.
            if (_SystemStateService.IsInLaunchPad)
            {
                // After ConfigureAwait(false) this code may run off the UI thread, so the WPF
                // window property is set through the application dispatcher at Background
                // priority.
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    _CyveZoWindow.WindowTitle = new ObjectName(-1, _ConfigMan.GetApplicationPreference("DisplayNameFull"));
                }, DispatcherPriority.Background);
            }
        }

        #endregion

    }
}
