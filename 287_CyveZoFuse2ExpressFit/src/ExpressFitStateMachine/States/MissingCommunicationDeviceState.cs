/*
 * Shows the missing communication device view in the ExpressFit content region and builds no
 * transitions of its own. A Back action still makes the context go back through the base handling.
 * There is no navigation id, so nothing is disabled.
 */
using System.Collections.Generic;

using Prism;
using Prism.Regions;

using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    public class MissingCommunicationDeviceState : ExpressFitViewState
    {
        public MissingCommunicationDeviceState(IExpressFitContext context, Fuse3.Logging.Interfaces.ICyveZoLogger logger, IRegionManager regionManager, ISyneNia navigation)
        : base(context, logger, regionManager, navigation)
        { }

        protected override SortedSet<Transition> BuildTransitions() => null;

        protected override string ViewName() => "MissingCommunicationDeviceView";
    }
}
