using FUSENOAHHOSTLib;

namespace CyveZo.Fuse.Hosts.INoahModule
{
    /// <summary>
    /// The rest of INoahModule (NoahHost opens the module and subscribes to its events):
    /// the COM helper is created, its events are routed to the handlers of INoahModule.cs, and the module server it opens is returned.
    /// </summary>
    public partial class INoahModule
    {
        public object OpenModule()
        {
            if (noahClassObj == null)
            {
                noahClassObj = new FuseNoahModuleHelperClass();
                noahClassObj.OnActionAdded += noahClassObj_OnActionAdded;
                noahClassObj.OnActionRemoved += noahClassObj_OnActionRemoved;
                noahClassObj.OnActionUpdated += noahClassObj_OnActionUpdated;
                noahClassObj.OnSessionAdded += noahClassObj_OnSessionAdded;
                noahClassObj.OnSessionRemoved += noahClassObj_OnSessionRemoved;
                noahClassObj.OnUserUpdated += noahClassObj_OnUserUpdated;
                noahClassObj.OnDocumentClosing += noahClassObj_OnDocumentClosing;
            }
            noahServerModule = noahClassObj.OpenModule();
            return noahServerModule;
        }

        private void ClearAllEvents()
        {
            noahClassObj.OnActionAdded -= noahClassObj_OnActionAdded;
            noahClassObj.OnActionRemoved -= noahClassObj_OnActionRemoved;
            noahClassObj.OnActionUpdated -= noahClassObj_OnActionUpdated;
            noahClassObj.OnSessionAdded -= noahClassObj_OnSessionAdded;
            noahClassObj.OnSessionRemoved -= noahClassObj_OnSessionRemoved;
            noahClassObj.OnUserUpdated -= noahClassObj_OnUserUpdated;
            noahClassObj.OnDocumentClosing -= noahClassObj_OnDocumentClosing;
            noahServerModule = null;
        }
    }
}
