/*
 * Starting state of the connection flow. During Initialize it sets the main window title from the
 * full display name when the system is in the launch pad. On activation it immediately performs
 * its single always-true transition into device detection.
 */
using CyveZo.Fuse2.ContextClient;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Logging;
using CyveZo.XPlatform.Common;
using Prism.Regions;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace CyveZo.Fuse2.Connection.ConnectionStateMachine.States
{
    [Milestone(0)]
    public class InitiateConnectionSuperState : FuseState<IConnectionContext>
    {
        private IRegionManager _RegionManager;
        private ICyveZoWindow _CyveZoWindow;
        private IConfigMan _ConfigMan;
        private ISystemStateService _SystemStateService;

        public InitiateConnectionSuperState(IConnectionContext context, ICyveZoLogger logger, IRegionManager regionManager, ICyveZoWindow cyvezoWindow, IConfigMan configMan, ISystemStateService systemStateService) :
            base(context, logger)
        {
            _RegionManager = regionManager;
            _CyveZoWindow = cyvezoWindow;
            _ConfigMan = configMan;
            _SystemStateService = systemStateService;
        }

        public async override Task Initialize()
        {
            await base.Initialize().ConfigureAwait(false);
            // The title is set only after base initialization has completed.
            await SetMainWindowTitle().ConfigureAwait(false);
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            var result = new SortedSet<Transition>();
            // This is the only transition, so activation always leads to
            // DeviceDetectionSuperState.
            result.Add(new Transition(1) { Condition = Transition.Always, State = typeof(DeviceDetectionSuperState), TrailLog="Detect Devices"});
            return result;
        }

        protected override async Task HandleStateActivation()
        {
            await base.HandleStateActivation().ConfigureAwait(false);
            // Activation moves straight on to the transition without showing anything of its own.
            await base.PerformCurrentActiveTransition().ConfigureAwait(false);
        }

        private async Task SetMainWindowTitle()
        {
            // Outside the launch pad the window title is left unchanged.
            if (_SystemStateService.IsInLaunchPad)
            {
                // The assignment is marshalled onto the WPF application dispatcher at Background
                // priority. It is awaited, so Initialize finishes only after the title has been
                // set.
                await Application.Current.Dispatcher.InvokeAsync(() =>
                {
                    _CyveZoWindow.WindowTitle = new ObjectName(-1, _ConfigMan.GetApplicationPreference("DisplayNameFull"));
                }, DispatcherPriority.Background);
            }
        }

    }
}
