/*
 * Layout for the accessory updater pages that owns one UpdaterContext and disposes it along with
 * itself.
 */
using DRANOZA.Web.AccessoryUpdater.Models;
using DRANOZA.Web.Layouts;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;

namespace DRANOZA.Web.AccessoryUpdater.Views
{
    [Layout(typeof(HomeLayout))] 
    public partial class AccessoryUpdaterLayout : IDisposable
    {

        public void Dispose()
        {
            _UpdaterContext.Dispose();
        }

        /// <summary>
        /// Each layout instance creates its own context.
        /// </summary>
        private UpdaterContext _UpdaterContext = new();
    }
}
