using System;
using FUSENOAHHOSTLib;
using ModuleServer;

namespace CyveZo.Fuse.Hosts.INoahModule
{
    public partial class INoahModule
    {
        #region private fields

        private FuseNoahModuleHelperClass noahClassObj = null;
        private ModuleServer.ModuleServer noahServerModule = null;

        #endregion

        #region public methods

        public ModuleServer.Action GetLaunchAction()
        {
            // return action only if the class interface object is intianted
            return noahClassObj?.GetLaunchAction();
        }

        public ModuleServer.Action GetJournalAction()
        {
            // return a action only if the class interface object is intianted
            return noahClassObj?.GetJournalAction();
        }

        /// <summary>
        /// The null-conditional makes this a nullable int, and a null compared with 0 is false. So
        /// a missing object and a zero or negative result both report failure. The ref argument is
        /// never reassigned.
        /// </summary>
        public bool SaveAction(ref ModuleServer.Action act)
        {
            // return false if the class interface object was not intianted
            return noahClassObj?.SaveAction(act) > 0;
        }

        public bool SaveAudiogram(ref ModuleServer.Action audiogram)
        {
            // return false if the class interface object was not intianted
            return noahClassObj?.SaveAction(audiogram) > 0;
        }

        public void CloseModule()
        {
            // Close the module only if the class interface object was instantiated
            if (noahClassObj != null)
            {
                // Event handlers are detached first, so no notification reaches subscribers while
                // the module shuts down.
                ClearAllEvents();
                // The close flag is set before CloseModule is called, so the close runs with it
                // already in place.
                noahClassObj.AppCanClose = 1;
                noahClassObj.CloseModule();
                // This releases the runtime wrapper's hold on the COM object. It must come after
                // the last call made through it.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(noahClassObj);
                // Clearing the field makes later getters return null and boolean checks return
                // false. A second CloseModule call then does nothing.
                noahClassObj = null;
            }
        }

        public ModuleServer.Action GetAction(short shType)
        {
            // return an action only if the class interface object is instantiated
            return noahClassObj?.GetAction(shType);
        }

        /// <summary>
        /// The null test short-circuits, so the COM call is made only on a live object. Only a
        /// positive result counts as valid.
        /// </summary>
        public bool HasValidFittingSession()
        {
            // return false if the class interface object was not instantiated
            return !(noahClassObj == null) && noahClassObj.HasValidFittingSession() > 0;
        }

        #endregion

        #region INoahModule library events and event handlers

        public event Common.HostsCommon.ModuleActionSessionEventHandler ActionRemoved;
        public event Common.HostsCommon.ModuleActionSessionEventHandler ActionUpdated;
        public event Common.HostsCommon.ModuleActionSessionEventHandler ActionAdded;
        public event Common.HostsCommon.ModuleSessionEventHandler SessionAdded;
        public event Common.HostsCommon.ModuleSessionEventHandler SessionRemoved;
        public event Common.HostsCommon.ModuleEventHandler DocumentClosing;
        public event Common.HostsCommon.ModuleEventHandler UserUpdated;

        private void noahClassObj_OnUserUpdated()
        {
            // Invoke runs only when there are subscribers, so an event with no handlers is dropped
            // quietly.
            UserUpdated?.Invoke();
        }

        private void noahClassObj_OnSessionRemoved(int SessionIndex)
        {
            SessionRemoved?.Invoke(new Common.HostsCommon.ModuleSessionEventArgs(SessionIndex));
        }

        private void noahClassObj_OnSessionAdded(int SessionIndex)
        {
            SessionAdded?.Invoke(new Common.HostsCommon.ModuleSessionEventArgs(SessionIndex));
        }

        private void noahClassObj_OnActionUpdated(int SessionIndex, int ActionIndex)
        {
            ActionUpdated?.Invoke(new Common.HostsCommon.ModuleActionSessionEventArgs(SessionIndex, ActionIndex));
        }

        private void noahClassObj_OnActionRemoved(int SessionIndex, int ActionIndex)
        {
            ActionRemoved?.Invoke(new Common.HostsCommon.ModuleActionSessionEventArgs(SessionIndex, ActionIndex));
        }

        private void noahClassObj_OnActionAdded(int SessionIndex, int ActionIndex)
        {
            ActionAdded?.Invoke(new Common.HostsCommon.ModuleActionSessionEventArgs(SessionIndex, ActionIndex));
        }

        private void noahClassObj_OnDocumentClosing()
        {
            DocumentClosing?.Invoke();
        }

        #endregion
    }
}
