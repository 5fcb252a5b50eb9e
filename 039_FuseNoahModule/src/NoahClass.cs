using System.Runtime.InteropServices;

namespace FuseNoahModule
{
    /// <summary>
    /// The Noah module helper's coclass interface: its methods and its events.
    /// </summary>
    [ComImport, CoClass(typeof(NoahClassClass)), Guid("E8C37295-5CAD-4458-8199-49CDC6309C94")]
    public interface NoahClass : _NoahClass, __NoahClass_Event
    {
    }

    /// <summary>
    /// The helper's events (the __NoahClass source interface).
    /// </summary>
    [TypeLibType((short)16), ComVisible(false)]
    public interface __NoahClass_Event
    {
        event __NoahClass_ActionAddedEventHandler ActionAdded;

        event __NoahClass_ActionAddedIDEventHandler ActionAddedID;

        event __NoahClass_ActionCategoriesUpdatedEventHandler ActionCategoriesUpdated;

        event __NoahClass_ActionRemovedEventHandler ActionRemoved;

        event __NoahClass_ActionRemovedIDEventHandler ActionRemovedID;

        event __NoahClass_ActionRestoredEventHandler ActionRestored;

        event __NoahClass_ActionRestoredIDEventHandler ActionRestoredID;

        event __NoahClass_ActionUpdatedEventHandler ActionUpdated;

        event __NoahClass_ActionUpdatedIDEventHandler ActionUpdatedID;

        event __NoahClass_ClientUpdatedEventHandler ClientUpdated;

        event __NoahClass_DocumentClosingEventHandler DocumentClosing;

        event __NoahClass_EnableEtonaDeclinedEventHandler EnableEtonaDeclined;

        event __NoahClass_EtonaDisabledEventHandler EtonaDisabled;

        event __NoahClass_EtonaEnabledEventHandler EtonaEnabled;

        event __NoahClass_LanguageChangedEventHandler LanguageChanged;

        event __NoahClass_ManufacturersUpdatedEventHandler ManufacturersUpdated;

        event __NoahClass_ModuleFilterChangedEventHandler ModuleFilterChanged;

        event __NoahClass_ProductAddedEventHandler ProductAdded;

        event __NoahClass_ProductFilterChangedEventHandler ProductFilterChanged;

        event __NoahClass_ProductPurgedEventHandler ProductPurged;

        event __NoahClass_ProductRemovedEventHandler ProductRemoved;

        event __NoahClass_ProductRestoredEventHandler ProductRestored;

        event __NoahClass_ProductUpdatedEventHandler ProductUpdated;

        event __NoahClass_SafeToCloseEventHandler SafeToClose;

        event __NoahClass_SessionAddedEventHandler SessionAdded;

        event __NoahClass_SessionAddedIDEventHandler SessionAddedID;

        event __NoahClass_SessionFilterChangedEventHandler SessionFilterChanged;

        event __NoahClass_SessionRemovedEventHandler SessionRemoved;

        event __NoahClass_SessionRemovedIDEventHandler SessionRemovedID;

        event __NoahClass_UnBoundActionAddedEventHandler UnBoundActionAdded;

        event __NoahClass_UnBoundActionAddedIDEventHandler UnBoundActionAddedID;

        event __NoahClass_UnBoundActionPurgedEventHandler UnBoundActionPurged;

        event __NoahClass_UnBoundActionPurgedIDEventHandler UnBoundActionPurgedID;

        event __NoahClass_UnBoundActionRemovedEventHandler UnBoundActionRemoved;

        event __NoahClass_UnBoundActionRemovedIDEventHandler UnBoundActionRemovedID;

        event __NoahClass_UnBoundActionRestoredEventHandler UnBoundActionRestored;

        event __NoahClass_UnBoundActionRestoredIDEventHandler UnBoundActionRestoredID;

        event __NoahClass_UnBoundActionUpdatedEventHandler UnBoundActionUpdated;

        event __NoahClass_UnBoundActionUpdatedIDEventHandler UnBoundActionUpdatedID;

        event __NoahClass_UserUpdatedEventHandler UserUpdated;
    }
}
