/*
 * Base for the updater's page states. Each subclass supplies a URL, and activation navigates the
 * browser there.
 */
using DRANOZA.Web.Machine;
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;

namespace DRANOZA.Web.AccessoryUpdater.StateMachine.States
{
    public abstract class BasePageState : MachineState<AccessoryUpdaterContext>
    {
        protected abstract string GetPageUrl();
        protected NavigationManager NavigationManager { get; private set; }

        protected BasePageState(AccessoryUpdaterContext context,NavigationManager navigationManager) : base(context)
        {
            NavigationManager = navigationManager;
        }

        public override async Task Activate()
        {
            // Base activation runs before navigation. forceLoad false keeps client-side routing,
            // and replace false adds a browser history entry.
            await base.Activate();
            NavigationManager.NavigateTo(GetPageUrl(), forceLoad: false, replace: false);
        }
    }
}
