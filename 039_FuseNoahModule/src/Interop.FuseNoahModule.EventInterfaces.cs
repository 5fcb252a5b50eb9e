namespace FuseNoahModule
{

    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    ///  _NoahClass Interface 
    ///  Miscellaneous functions that do not logically fit into other interfaces.
    /// </summary>
    [ComImport, Guid("4BFA32BC-1C0B-4B56-B82B-BEACEE12920E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FNonExtensible)]
    public interface __NoahClass {
        /// <summary>
        /// Called after the document has been closed.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(1)]
        void DocumentClosing();

        // Called when an action is added to the session.
        /// <summary>
        ///Called when an action is added to the session.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(3)]
        void ActionAdded([In] int SessionIndex, [In] int ActionIndex);

        // Called when an action is added to the session.
        /// <summary>
        ///Called when an action is added to the session.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(4)]
        void ActionAddedID([In] int SessionIndex, [In] int SessionID, [In] int ActionIndex, [In] int ActionID);

        /// <summary>
        /// Called when the session action categories have been changed.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(5)]
        void ActionCategoriesUpdated();

        // Called when an action is removed from the session.
        /// <summary>
        /// Called when an action is removed from the session.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(6)]
        void ActionRemoved([In] int SessionIndex, [In] int ActionIndex);

        // Called when an action is removed from the session.
        /// <summary>
        /// Called when an action is removed from the session.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(7)]
        void ActionRemovedID([In] int SessionIndex, [In] int SessionID, [In] int ActionIndex, [In] int ActionID);

        // Called when an action is restored to the session.
        /// <summary>
        /// Called when an action is restored to the session.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(8)]
        void ActionRestored([In] int SessionIndex, [In] int ActionIndex);

        // Called when an action is restored to the session.
        /// <summary>
        /// Called when an action is restored to the session.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(9)]
        void ActionRestoredID([In] int SessionIndex, [In] int SessionID, [In] int ActionIndex, [In] int ActionID);

        // Called when an action is changed
        /// <summary>
        /// Called when an action is changed.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(10)]
        void ActionUpdated([In] int SessionIndex, [In] int ActionIndex);

        // Called when an action is changed
        /// <summary>
        /// Called when an action is changed.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(11)]
        void ActionUpdatedID([In] int SessionIndex, [In] int SessionID, [In] int ActionIndex, [In] int ActionID);

        // Called when the client application details changes i.e. company details.
        /// <summary>
        ///  Called when the client application details changes i.e. company details.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(12)]
        void ClientUpdated();

        // Called when a sent report fails.
        /// <summary>
        /// Called when a sent report fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(13)]
        void EnableEtonaDeclined([In, MarshalAs(UnmanagedType.BStr)] string Description);

        // Called when Noah stops sending reports.
        /// <summary>
        /// Called when Noah stops sending reports.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(14)]
        void EtonaDisabled();

        // Called when Noah starts sending reports.
        /// <summary>
        /// Called when Noah starts sending reports.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(15)]
        void EtonaEnabled();

        // Called when the session language is changed.
        /// <summary>
        /// Called when the session language is changed.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(16)]
        void LanguageChanged([In] int lID);

        // Called when the list of manufacturers has been changed.
        /// <summary>
        /// Called when the list of manufacturers has been changed.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(17)]
        void ManufacturersUpdated();

        // Called when the list of modules has been changed.
        /// <summary>
        /// Called when the list of modules changes
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(18)]
        void ModuleFilterChanged();

        // Called when a new product has been added.
        /// <summary>
        /// Called when a new product has been added.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(19)]
        void ProductAdded();

        // Called when the list of products has been changed.
        /// <summary>
        /// Called when the list of products has been changed.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(20)]
        void ProductFilterChanged();

        // Called when a product is purged.
        /// <summary>
        /// Called when a product is purged.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(21)]
        void ProductPurged();

        // Called when a product category has been removed.
        /// <summary>
        /// Called when a product category has been removed.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(22)]
        void ProductRemoved();

        // Called when a product category has been restored.
        /// <summary>
        /// Called when a product category has been restored.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(23)]
        void ProductRestored();

        // Called when a product has changed.
        /// <summary>
        /// Called when a product has changed.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(24)]
        void ProductUpdated();

        /// <summary>
        /// Allows the document to prevent Noah from closing.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(2)]
        void SafeToClose([In, Out] ref short result, [In, Out] ref short UserInformed);

        // Called when a new session is added.
        /// <summary>
        /// Called when a new session is added.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(25)]
        void SessionAdded([In] int SessionIndex);

        // Called when a new session is added.
        /// <summary>
        /// Called when a new session is added.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(26)]
        void SessionAddedID([In] int SessionIndex, [In] int SessionID);

        // Called when the list of sessions has been changed.
        /// <summary>
        /// Called when the list of sessions has been changed.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(27)]
        void SessionFilterChanged();

        // Called when a session is removed.
        /// <summary>
        /// Called when a session is removed.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(28)]
        void SessionRemoved([In] int SessionIndex);

        // Called when a session is removed.
        /// <summary>
        /// Called when a session is removed.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(29)]
        void SessionRemovedID([In] int SessionIndex, [In] int SessionID);

        // Called when an unbound action is added.
        /// <summary>
        /// Called when an unbound action is added.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(30)]
        void UnBoundActionAdded([In] int ActionIndex);

        // Called when an unbound action is added.
        /// <summary>
        /// Called when an unbound action is added.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(31)]
        void UnBoundActionAddedID([In] int ActionIndex, [In] int ActionID);

        // Called when an unbound action is purged.
        /// <summary>
        /// Called when an unbound action is purged.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(32)]
        void UnBoundActionPurged([In] int ActionIndex);

        // Called when an unbound action is purged.
        /// <summary>
        /// Called when an unbound action is purged.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(33)]
        void UnBoundActionPurgedID([In] int ActionIndex, [In] int ActionID);

        // Called when an unbound action is removed.
        /// <summary>
        /// Called when an unbound action is removed.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(34)]
        void UnBoundActionRemoved([In] int ActionIndex);

        // Called when an unbound action is removed.
        /// <summary>
        /// Called when an unbound action is removed.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(35)]
        void UnBoundActionRemovedID([In] int ActionIndex, [In] int ActionID);

        // Called when an unbound action is restored.
        /// <summary>
        /// Called when an unbound action is restored.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(36)]
        void UnBoundActionRestored([In] int ActionIndex);

        // Called when an unbound action is restored.
        /// <summary>
        /// Called when an unbound action is restored.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(37)]
        void UnBoundActionRestoredID([In] int ActionIndex, [In] int ActionID);

        // Called when an unbound action is changed
        /// <summary>
        /// Called when an unbound action is changed.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(38)]
        void UnBoundActionUpdated([In] int ActionIndex);

        // Called when an unbound action is changed
        /// <summary>
        /// Called when an unbound action is changed.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(39)]
        void UnBoundActionUpdatedID([In] int ActionIndex, [In] int ActionID);

        // Called when the user details have changes i.e. username.
        /// <summary>
        /// Called when the user details have changes i.e. username.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(40)]
        void UserUpdated();
    }

    /// <summary>
    /// Delegate for _NoahClass.ActionAdded event.
    /// Called when an action is added to the session.
    /// After this invent is called the stored procedures for relevant actions should be called.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_ActionAddedEventHandler([In] int SessionIndex, [In] int ActionIndex);

    /// <summary>
    /// Delegate for _NoahClass.ActionAddedID event.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_ActionAddedIDEventHandler([In] int SessionIndex, [In] int SessionID, [In] int ActionIndex, [In] int ActionID);

    /// <summary>
    /// Delegate for _NoahClass.ActionCategoriesUpdated event.
    /// Called when the session action categories have been changed.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_ActionCategoriesUpdatedEventHandler();

    /// <summary>
    /// Delegate for _NoahClass.ActionRemoved event.
    /// Called when an action is removed from the session.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_ActionRemovedEventHandler([In] int SessionIndex, [In] int ActionIndex);

    /// <summary>
    /// Delegate for _NoahClass.ActionRemovedID event.
    /// Called when an action is removed from the session.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_ActionRemovedIDEventHandler([In] int SessionIndex, [In] int SessionID, [In] int ActionIndex, [In] int ActionID);

    /// <summary>
    /// Delegate for _NoahClass.ActionRestored event.
    /// Called when an action is restored to the session.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_ActionRestoredEventHandler([In] int SessionIndex, [In] int ActionIndex);

    /// <summary>
    /// Delegate for _NoahClass.ActionRestoredID event.
    /// Called when an action is restored to the session.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_ActionRestoredIDEventHandler([In] int SessionIndex, [In] int SessionID, [In] int ActionIndex, [In] int ActionID);

    /// <summary>
    /// Delegate for _NoahClass.ActionUpdated event.
    /// Called when an action is changed.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_ActionUpdatedEventHandler([In] int SessionIndex, [In] int ActionIndex);

    /// <summary>
    /// Delegate for _NoahClass.ActionUpdatedID event.
    /// Called when an action is changed.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_ActionUpdatedIDEventHandler([In] int SessionIndex, [In] int SessionID, [In] int ActionIndex, [In] int ActionID);

    /// <summary>
    /// Delegate for _NoahClass.ClientUpdated event.
    /// Called when the client application details changes i.e. company details.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_ClientUpdatedEventHandler();

    /// <summary>
    /// Delegate for _NoahClass.DocumentClosing event.
    /// Called after the document has been closed.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_DocumentClosingEventHandler();

    /// <summary>
    /// Delegate for _NoahClass.EnableEtonaDeclined event.
    /// Called when a sent report fails.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_EnableEtonaDeclinedEventHandler([In, MarshalAs(UnmanagedType.BStr)] string Description);


    /// <summary>
    /// Delegate for _NoahClass.EtonaDisabled event.
    /// Called when Noah stops sending reports.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_EtonaDisabledEventHandler();

    /// <summary>
    /// Delegate for _NoahClass.EtonaEnabled event.
    /// Called when Noah starts sending reports
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_EtonaEnabledEventHandler();

    /// <summary>
    /// Delegate for _NoahClass.LanguageChanged event.
    /// Called when the session language is changed.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_LanguageChangedEventHandler([In] int lID);

    /// <summary>
    /// Delegate for _NoahClass.ManufacturersUpdated event.
    /// Called when the list of manufacturers has been changed.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_ManufacturersUpdatedEventHandler();

    /// <summary>
    /// Delegate for _NoahClass.ModuleFilterChanged event.
    /// Called when the list of modules changes
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_ModuleFilterChangedEventHandler();

    /// <summary>
    /// Delegate for _NoahClass.ProductAdded event.
    /// Called when a new product has been added.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_ProductAddedEventHandler();

    /// <summary>
    /// Delegate for _NoahClass.ProductFilterChanged event.
    /// Called when the list of products has been changed.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_ProductFilterChangedEventHandler();

    /// <summary>
    /// Delegate for _NoahClass.ProductPurged event.
    /// Called when a product is purged.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_ProductPurgedEventHandler();

    /// <summary>
    ///  Delegate for _NoahClass.ProductRemoved event.
    ///  Called when a product category has been removed.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_ProductRemovedEventHandler();

    /// <summary>
    /// Delegate for _NoahClass.ProductRestored event.
    /// Called when a product category has been restored.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_ProductRestoredEventHandler();

    /// <summary>
    /// Delegate for _NoahClass.ProductUpdated event.
    /// Called when a product has changed.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_ProductUpdatedEventHandler();

    /// <summary>
    /// Delegate for _NoahClass.SafeToClose event.
    /// Allows the document to prevent Noah from closing.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_SafeToCloseEventHandler([In, Out] ref short result, [In, Out] ref short UserInformed);

    /// <summary>
    /// Delegate for _NoahClass.SessionAdded event.
    /// Called when a new session is added.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_SessionAddedEventHandler([In] int SessionIndex);

    /// <summary>
    /// Delegate for _NoahClass.SessionAddedID event.
    /// Called when a new session is added.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_SessionAddedIDEventHandler([In] int SessionIndex, [In] int SessionID);

    /// <summary>
    /// Delegate for _NoahClass.SessionFilterChanged event.
    /// Called when the list of sessions has been changed.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_SessionFilterChangedEventHandler();

    /// <summary>
    /// Delegate for _NoahClass.SessionRemoved event.
    /// Called when a session is removed.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_SessionRemovedEventHandler([In] int SessionIndex);

    /// <summary>
    ///  Delegate for _NoahClass.SessionRemovedID event.
    ///  Called when a session is removed.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_SessionRemovedIDEventHandler([In] int SessionIndex, [In] int SessionID);

    /// <summary>
    ///  Delegate for _NoahClass.UnBoundActionAdded event.
    ///  Called when an unbound action is added.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_UnBoundActionAddedEventHandler([In] int ActionIndex);

    /// <summary>
    /// Delegate for _NoahClass.UnBoundActionAddedID event.
    /// Called when an unbound action is added.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_UnBoundActionAddedIDEventHandler([In] int ActionIndex, [In] int ActionID);

    /// <summary>
    /// Delegate for _NoahClass.UnBoundActionPurged event.
    /// Called when an unbound action is purged.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_UnBoundActionPurgedEventHandler([In] int ActionIndex);

    /// <summary>
    /// Delegate for _NoahClass.UnBoundActionPurgedID event.
    /// Called when an unbound action is purged.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_UnBoundActionPurgedIDEventHandler([In] int ActionIndex, [In] int ActionID);

    /// <summary>
    ///  Delegate for _NoahClass.UnBoundActionRemoved event.
    ///  Called when an unbound action is removed.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_UnBoundActionRemovedEventHandler([In] int ActionIndex);

    /// <summary>
    /// Delegate for _NoahClass.UnBoundActionRemovedID event.
    /// Called when an unbound action is removed.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_UnBoundActionRemovedIDEventHandler([In] int ActionIndex, [In] int ActionID);

    /// <summary>
    /// Delegate for _NoahClass.UnBoundActionRestored event.
    /// Called when an unbound action is restored.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_UnBoundActionRestoredEventHandler([In] int ActionIndex);

    /// <summary>
    /// Delegate for _NoahClass.UnBoundActionRestoredID event.
    /// Called when an unbound action is restored.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_UnBoundActionRestoredIDEventHandler([In] int ActionIndex, [In] int ActionID);

    /// <summary>
    /// Delegate for _NoahClass.UnBoundActionUpdated event.
    /// Called when an unbound action is changed.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_UnBoundActionUpdatedEventHandler([In] int ActionIndex);

    /// <summary>
    /// Delegate for _NoahClass.UnBoundActionUpdatedID event.
    /// Called when an unbound action is changed.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_UnBoundActionUpdatedIDEventHandler([In] int ActionIndex, [In] int ActionID);

    /// <summary>
    /// Delegate for _NoahClass.UserUpdated event.
    /// Called when the user details have changes i.e. username.
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahClass_UserUpdatedEventHandler();

    /// <summary>
    /// _NoahModuleDoc Interface 
    /// Called by Noah.
    /// These events can be used by a document to notify Noah of user interface events.
    /// </summary>
    [ComImport, Guid("64DE032B-9B98-479E-A45D-143C68929D98")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FHidden | TypeLibTypeFlags.FNonExtensible)]
    public interface __NoahModuleDoc
    {
        /// <summary>
        ///  Called when the document is clicked, so changing the "currently focused" UI element.
        /// </summary>
        [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
        [DispId(1)]
        void DocumentClick();
    }

    /// <summary>
    /// Delegate for _NoahModuleDoc.DocumentClick event.
    /// Called when the document is clicked, so changing the "currently focused" UI element..
    /// </summary>
    [ComVisible(false)]
    public delegate void __NoahModuleDoc_DocumentClickEventHandler();

}
