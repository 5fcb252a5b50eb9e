using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse3.Logging.Interfaces;
using Prism.Regions;
using System.Collections.Generic;

namespace CyveZo.Fuse3.TeleAudiology.TeleAudiologyStateMachine.States
{
    /// <summary>
    /// Shows the browser loading; its view reports "IsBrowserLoaded", an error or a time-out.
    /// </summary>
    public class LoadWebBrowserState : TeleAudiologyViewState
    {
        public LoadWebBrowserState(ITeleAudiologyContext context, ICyveZoLogger logger, IRegionManager regionManager)
            : base(context, logger, regionManager)
        {
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            return new SortedSet<Transition>()
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(WebBrowserSuperState)
                }
            };
        }

        protected override string ViewName() => "LoadWebBrowserView";
    }
}
