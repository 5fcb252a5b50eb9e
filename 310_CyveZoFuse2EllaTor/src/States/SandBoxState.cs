/*
 * Activates a debug sandbox. Activation loads the "Debug" module and, when a region manager is
 * available, navigates the ShellContent region to SandboxView. BuildTransitions returns null, so
 * this state declares no outgoing transitions.
 */
using CyveZo.Fuse2.EllaTor.Support;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Logging.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;
using Prism.Regions;

namespace CyveZo.Fuse2.EllaTor.States
{
    public class SandBoxState : SystemState
    {
        private readonly IRegionManager _RegionManager;
        private readonly ModuleLoader _ModuleLoader;

        public SandBoxState(ISystemContext context, ICyveZoLogger logger, IRegionManager regionManager,
            ModuleLoader moduleLoader)
            : base(context, logger)
        {
            _RegionManager = regionManager;
            _ModuleLoader = moduleLoader;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return null;
        }

        protected override async Task HandleStateActivation()
        {
            // ConfigureAwait(true) resumes on the captured context, so module loading and
            // navigation run there.
            await base.HandleStateActivation().ConfigureAwait(true);

            _ModuleLoader.Load("Debug");
            _RegionManager?.NavigateTo("SandboxView").In("ShellContent");

        }
    }
}
