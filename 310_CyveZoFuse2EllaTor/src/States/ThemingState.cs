/*
 * Activates a theming tool. Activation loads the "Theme" module and, when a region manager is
 * available, navigates the ShellContent region to ThemingToolView. BuildTransitions returns null,
 * so this state declares no outgoing transitions.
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
    public class ThemingState : SystemState
    {
        readonly IRegionManager _RegionManager;
        private readonly ModuleLoader _ModuleLoader;

        public ThemingState(ISystemContext context, ICyveZoLogger logger,  IRegionManager regionManager, ModuleLoader moduleLoader)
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
           _ModuleLoader.Load("Theme");
            _RegionManager?.NavigateTo("ThemingToolView").In("ShellContent");

        }

    }
}
