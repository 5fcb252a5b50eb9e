/*
 * Shows the lost connection view, disables every ExpressFit navigation item when it activates, and
 * goes to the connection lost super state on a normal action. If the context's Reconnect parameter
 * is true, an incoming action first strips every context parameter except a fixed keep-list, and
 * then the base handling runs.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Prism;
using Prism.Regions;

using CyveZo.Fuse2.Controls.Support;
using CyveZo.Fuse2.StateMachineCore;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine.States
{
    public class LostConnectionState : ExpressFitViewState
    {
        private ISyneNia _Navigation;

        public LostConnectionState(IExpressFitContext context, Fuse3.Logging.Interfaces.ICyveZoLogger logger, IRegionManager regionManager, ISyneNia navigation)
        : base(context, logger, regionManager, navigation)
        {
            _Navigation = navigation;
        }

        protected override SortedSet<Transition> BuildTransitions()
        {
            SortedSet<Transition> result = new SortedSet<Transition>()
            {
                new Transition(1)
                {
                    Condition = Transition.Always,
                    State = typeof(ConnectionLostSuperState)
                }
            };
            return result;
        }

        protected override Task HandleStateActivation()
        {
            // Items are disabled before base activation runs, so none stays enabled while the
            // connection is lost.
            IEnumerable<NavigationItem> items = _Navigation.GetNavigationItems("ExpressFitNavigation");
            foreach (var item in items)
                item.IsEnabled = false;
            return base.HandleStateActivation();
        }

        protected override Task OnExternalActionPerformed(ParameterCollection parameters)
        {
            // Read from the context's stored parameters, not from the action's parameters
            // argument.
            bool isReconnect = Context.Parameters["Reconnect"].GetValueAs<bool>();
            string[] parametersToKeep = new string[]{
            "Reconnect",
                "IsAutoFitFromInsitu",
                "MainRegionName"};
            if (isReconnect)
                Context.Parameters.RemoveAll(x => !parametersToKeep.Contains(x.Name));
            return base.OnExternalActionPerformed(parameters);
        }

        protected override string ViewName() => "LostConnectionView";
    }
}
