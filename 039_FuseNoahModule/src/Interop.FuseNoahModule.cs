/*
 * Routes incoming event calls to .NET delegates. __NoahClass_SinkHelper is declared as a
 * __NoahClass and has one public method per event. Each method checks a matching public delegate
 * field and, when that field is set, calls it with the same arguments. Code holding the helper
 * subscribes by assigning delegates to those fields, and any event whose field is null is ignored
 * without error. Data moves one way, from caller to handler, except in SafeToClose, whose ref
 * arguments let a handler write values back.
 */
namespace FuseNoahModule {
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    
    
    /// <summary>
    /// FHidden marks the type as hidden in an exported type library. ClassInterfaceType.None stops
    /// COM interop from generating a class interface, so COM clients reach the type only through
    /// the interfaces it implements. Being sealed, it cannot be subclassed to change how events are
    /// forwarded.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FHidden)]
    [System.Runtime.InteropServices.ClassInterfaceAttribute(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public sealed class __NoahClass_SinkHelper : __NoahClass {
        
        /// <summary>
        /// Each public delegate field holds the handler for the event method of the same name, and
        /// assigning null unsubscribes it. Delegates are multicast, so a field built up with +=
        /// runs every combined handler in order. An exception from one handler skips the rest and
        /// propagates out of the event method to whoever called it.
        /// </summary>
        public __NoahClass_UnBoundActionPurgedIDEventHandler m_UnBoundActionPurgedIDDelegate;
        
        public __NoahClass_UnBoundActionRemovedEventHandler m_UnBoundActionRemovedDelegate;
        
        public __NoahClass_UnBoundActionRemovedIDEventHandler m_UnBoundActionRemovedIDDelegate;
        
        public __NoahClass_UnBoundActionRestoredEventHandler m_UnBoundActionRestoredDelegate;
        
        public __NoahClass_UnBoundActionRestoredIDEventHandler m_UnBoundActionRestoredIDDelegate;
        
        public __NoahClass_UnBoundActionUpdatedEventHandler m_UnBoundActionUpdatedDelegate;
        
        public __NoahClass_UnBoundActionUpdatedIDEventHandler m_UnBoundActionUpdatedIDDelegate;
        
        public __NoahClass_UserUpdatedEventHandler m_UserUpdatedDelegate;
        
        /// <summary>
        /// Setting this field to null does not stop DocumentClosing from being called; the call
        /// simply does nothing.
        /// </summary>
        public __NoahClass_DocumentClosingEventHandler m_DocumentClosingDelegate;
        
        public __NoahClass_ActionAddedEventHandler m_ActionAddedDelegate;
        
        public __NoahClass_ActionAddedIDEventHandler m_ActionAddedIDDelegate;
        
        public __NoahClass_ActionCategoriesUpdatedEventHandler m_ActionCategoriesUpdatedDelegate;
        
        public __NoahClass_ActionRemovedEventHandler m_ActionRemovedDelegate;
        
        public __NoahClass_ActionRemovedIDEventHandler m_ActionRemovedIDDelegate;
        
        public __NoahClass_ActionRestoredEventHandler m_ActionRestoredDelegate;
        
        public __NoahClass_ActionRestoredIDEventHandler m_ActionRestoredIDDelegate;
        
        public __NoahClass_ActionUpdatedEventHandler m_ActionUpdatedDelegate;
        
        public __NoahClass_ActionUpdatedIDEventHandler m_ActionUpdatedIDDelegate;
        
        public __NoahClass_ClientUpdatedEventHandler m_ClientUpdatedDelegate;
        
        /// <summary>
        /// This is the only handler whose event carries a string, and the argument reaches it
        /// unchanged, null included.
        /// </summary>
        public __NoahClass_EnableEtonaDeclinedEventHandler m_EnableEtonaDeclinedDelegate;
        
        public __NoahClass_EtonaDisabledEventHandler m_EtonaDisabledDelegate;
        
        public __NoahClass_EtonaEnabledEventHandler m_EtonaEnabledDelegate;
        
        public __NoahClass_LanguageChangedEventHandler m_LanguageChangedDelegate;
        
        public __NoahClass_ManufacturersUpdatedEventHandler m_ManufacturersUpdatedDelegate;
        
        public __NoahClass_ModuleFilterChangedEventHandler m_ModuleFilterChangedDelegate;
        
        public __NoahClass_ProductAddedEventHandler m_ProductAddedDelegate;
        
        public __NoahClass_ProductFilterChangedEventHandler m_ProductFilterChangedDelegate;
        
        public __NoahClass_ProductPurgedEventHandler m_ProductPurgedDelegate;
        
        public __NoahClass_ProductRemovedEventHandler m_ProductRemovedDelegate;
        
        public __NoahClass_ProductRestoredEventHandler m_ProductRestoredDelegate;
        
        public __NoahClass_ProductUpdatedEventHandler m_ProductUpdatedDelegate;
        
        /// <summary>
        /// This is the only handler type here with ref parameters, so its signature must declare
        /// both shorts as ref for SafeToClose to pass them through.
        /// </summary>
        public __NoahClass_SafeToCloseEventHandler m_SafeToCloseDelegate;
        
        public __NoahClass_SessionAddedEventHandler m_SessionAddedDelegate;
        
        public __NoahClass_SessionAddedIDEventHandler m_SessionAddedIDDelegate;
        
        public __NoahClass_SessionFilterChangedEventHandler m_SessionFilterChangedDelegate;
        
        public __NoahClass_SessionRemovedEventHandler m_SessionRemovedDelegate;
        
        public __NoahClass_SessionRemovedIDEventHandler m_SessionRemovedIDDelegate;
        
        public __NoahClass_UnBoundActionAddedEventHandler m_UnBoundActionAddedDelegate;
        
        public __NoahClass_UnBoundActionAddedIDEventHandler m_UnBoundActionAddedIDDelegate;
        
        public __NoahClass_UnBoundActionPurgedEventHandler m_UnBoundActionPurgedDelegate;
        
        /// <summary>
        /// The constructor sets this to 0. Because it is public, code holding the helper can store
        /// a value here and read it back later, and no event method here depends on it.
        /// </summary>
        public int m_dwCookie;
        
        /// <summary>
        /// Forwards a and b unchanged to the delegate when one is set, and otherwise returns
        /// without doing anything; every event method below follows this pattern.
        /// </summary>
        public void UnBoundActionPurgedID(int a, int b) {
            if ((this.m_UnBoundActionPurgedIDDelegate != null)) {
                // The handler runs on the thread that called this method, because the helper calls
                // it directly with no queuing or marshalling of its own.
                this.m_UnBoundActionPurgedIDDelegate(a, b);
                return;
            }
        }
        
        public void UnBoundActionRemoved(int a) {
            if ((this.m_UnBoundActionRemovedDelegate != null)) {
                this.m_UnBoundActionRemovedDelegate(a);
                return;
            }
        }
        
        public void UnBoundActionRemovedID(int a, int b) {
            if ((this.m_UnBoundActionRemovedIDDelegate != null)) {
                this.m_UnBoundActionRemovedIDDelegate(a, b);
                return;
            }
        }
        
        public void UnBoundActionRestored(int a) {
            if ((this.m_UnBoundActionRestoredDelegate != null)) {
                this.m_UnBoundActionRestoredDelegate(a);
                return;
            }
        }
        
        public void UnBoundActionRestoredID(int a, int b) {
            if ((this.m_UnBoundActionRestoredIDDelegate != null)) {
                this.m_UnBoundActionRestoredIDDelegate(a, b);
                return;
            }
        }
        
        public void UnBoundActionUpdated(int a) {
            if ((this.m_UnBoundActionUpdatedDelegate != null)) {
                this.m_UnBoundActionUpdatedDelegate(a);
                return;
            }
        }
        
        public void UnBoundActionUpdatedID(int a, int b) {
            if ((this.m_UnBoundActionUpdatedIDDelegate != null)) {
                this.m_UnBoundActionUpdatedIDDelegate(a, b);
                return;
            }
        }
        
        /// <summary>
        /// Parameterless events like this one pass no data, so the handler learns only that the
        /// call happened.
        /// </summary>
        public void UserUpdated() {
            if ((this.m_UserUpdatedDelegate != null)) {
                this.m_UserUpdatedDelegate();
                return;
            }
        }
        
        public void DocumentClosing() {
            if ((this.m_DocumentClosingDelegate != null)) {
                this.m_DocumentClosingDelegate();
                return;
            }
        }
        
        public void ActionAdded(int a, int b) {
            if ((this.m_ActionAddedDelegate != null)) {
                this.m_ActionAddedDelegate(a, b);
                return;
            }
        }
        
        /// <summary>
        /// The ID variants of the action events carry four ints rather than the two of ActionAdded.
        /// The helper neither checks nor reorders them, so the handler receives a, b, c, d in the
        /// order given.
        /// </summary>
        public void ActionAddedID(int a, int b, int c, int d) {
            if ((this.m_ActionAddedIDDelegate != null)) {
                this.m_ActionAddedIDDelegate(a, b, c, d);
                return;
            }
        }
        
        public void ActionCategoriesUpdated() {
            if ((this.m_ActionCategoriesUpdatedDelegate != null)) {
                this.m_ActionCategoriesUpdatedDelegate();
                return;
            }
        }
        
        public void ActionRemoved(int a, int b) {
            if ((this.m_ActionRemovedDelegate != null)) {
                this.m_ActionRemovedDelegate(a, b);
                return;
            }
        }
        
        public void ActionRemovedID(int a, int b, int c, int d) {
            if ((this.m_ActionRemovedIDDelegate != null)) {
                this.m_ActionRemovedIDDelegate(a, b, c, d);
                return;
            }
        }
        
        public void ActionRestored(int a, int b) {
            if ((this.m_ActionRestoredDelegate != null)) {
                this.m_ActionRestoredDelegate(a, b);
                return;
            }
        }
        
        public void ActionRestoredID(int a, int b, int c, int d) {
            if ((this.m_ActionRestoredIDDelegate != null)) {
                this.m_ActionRestoredIDDelegate(a, b, c, d);
                return;
            }
        }
        
        public void ActionUpdated(int a, int b) {
            if ((this.m_ActionUpdatedDelegate != null)) {
                this.m_ActionUpdatedDelegate(a, b);
                return;
            }
        }
        
        public void ActionUpdatedID(int a, int b, int c, int d) {
            if ((this.m_ActionUpdatedIDDelegate != null)) {
                this.m_ActionUpdatedIDDelegate(a, b, c, d);
                return;
            }
        }
        
        public void ClientUpdated() {
            if ((this.m_ClientUpdatedDelegate != null)) {
                this.m_ClientUpdatedDelegate();
                return;
            }
        }
        
        /// <summary>
        /// With no handler set, the string is dropped; otherwise the same reference goes to the
        /// handler.
        /// </summary>
        public void EnableEtonaDeclined(string a) {
            if ((this.m_EnableEtonaDeclinedDelegate != null)) {
                this.m_EnableEtonaDeclinedDelegate(a);
                return;
            }
        }
        
        public void EtonaDisabled() {
            if ((this.m_EtonaDisabledDelegate != null)) {
                this.m_EtonaDisabledDelegate();
                return;
            }
        }
        
        public void EtonaEnabled() {
            if ((this.m_EtonaEnabledDelegate != null)) {
                this.m_EtonaEnabledDelegate();
                return;
            }
        }
        
        /// <summary>
        /// The int is passed through exactly as received, with no range check, so handlers must
        /// accept any value the caller sends.
        /// </summary>
        public void LanguageChanged(int a) {
            if ((this.m_LanguageChangedDelegate != null)) {
                this.m_LanguageChangedDelegate(a);
                return;
            }
        }
        
        public void ManufacturersUpdated() {
            if ((this.m_ManufacturersUpdatedDelegate != null)) {
                this.m_ManufacturersUpdatedDelegate();
                return;
            }
        }
        
        public void ModuleFilterChanged() {
            if ((this.m_ModuleFilterChangedDelegate != null)) {
                this.m_ModuleFilterChangedDelegate();
                return;
            }
        }
        
        /// <summary>
        /// Product events pass no arguments, unlike the action and session events, so their
        /// handlers get only the fact of the call.
        /// </summary>
        public void ProductAdded() {
            if ((this.m_ProductAddedDelegate != null)) {
                this.m_ProductAddedDelegate();
                return;
            }
        }
        
        public void ProductFilterChanged() {
            if ((this.m_ProductFilterChangedDelegate != null)) {
                this.m_ProductFilterChangedDelegate();
                return;
            }
        }
        
        public void ProductPurged() {
            if ((this.m_ProductPurgedDelegate != null)) {
                this.m_ProductPurgedDelegate();
                return;
            }
        }
        
        public void ProductRemoved() {
            if ((this.m_ProductRemovedDelegate != null)) {
                this.m_ProductRemovedDelegate();
                return;
            }
        }
        
        public void ProductRestored() {
            if ((this.m_ProductRestoredDelegate != null)) {
                this.m_ProductRestoredDelegate();
                return;
            }
        }
        
        public void ProductUpdated() {
            if ((this.m_ProductUpdatedDelegate != null)) {
                this.m_ProductUpdatedDelegate();
                return;
            }
        }
        
        /// <summary>
        /// Both arguments go to the delegate by ref, so a handler's writes reach the caller. For
        /// example, if a arrives as 0 and the handler sets it to 1, the caller sees 1 after this
        /// returns. With several combined handlers, each one sees the values left by the one
        /// before. With no handler, a and b come back exactly as they were passed.
        /// </summary>
        public void SafeToClose(ref short a, ref short b) {
            if ((this.m_SafeToCloseDelegate != null)) {
                this.m_SafeToCloseDelegate(ref a, ref b);
                return;
            }
        }
        
        /// <summary>
        /// SessionAdded forwards one int and SessionAddedID forwards two. They use separate fields,
        /// so a handler assigned to one is not called for the other.
        /// </summary>
        public void SessionAdded(int a) {
            if ((this.m_SessionAddedDelegate != null)) {
                this.m_SessionAddedDelegate(a);
                return;
            }
        }
        
        public void SessionAddedID(int a, int b) {
            if ((this.m_SessionAddedIDDelegate != null)) {
                this.m_SessionAddedIDDelegate(a, b);
                return;
            }
        }
        
        public void SessionFilterChanged() {
            if ((this.m_SessionFilterChangedDelegate != null)) {
                this.m_SessionFilterChangedDelegate();
                return;
            }
        }
        
        public void SessionRemoved(int a) {
            if ((this.m_SessionRemovedDelegate != null)) {
                this.m_SessionRemovedDelegate(a);
                return;
            }
        }
        
        public void SessionRemovedID(int a, int b) {
            if ((this.m_SessionRemovedIDDelegate != null)) {
                this.m_SessionRemovedIDDelegate(a, b);
                return;
            }
        }
        
        public void UnBoundActionAdded(int a) {
            if ((this.m_UnBoundActionAddedDelegate != null)) {
                this.m_UnBoundActionAddedDelegate(a);
                return;
            }
        }
        
        /// <summary>
        /// Like the other ID variant methods, this one has its own field, so a handler must be
        /// assigned here as well as to UnBoundActionAdded to receive both events.
        /// </summary>
        public void UnBoundActionAddedID(int a, int b) {
            if ((this.m_UnBoundActionAddedIDDelegate != null)) {
                this.m_UnBoundActionAddedIDDelegate(a, b);
                return;
            }
        }
        
        /// <summary>
        /// This is the last event method; like the rest, it returns silently when its field is
        /// null.
        /// </summary>
        public void UnBoundActionPurged(int a) {
            if ((this.m_UnBoundActionPurgedDelegate != null)) {
                this.m_UnBoundActionPurgedDelegate(a);
                return;
            }
        }
        
        /// <summary>
        /// Internal, so only code in this assembly can create the helper; every instance starts
        /// with no subscribers.
        /// </summary>
        internal __NoahClass_SinkHelper() {
            // These assignments repeat the defaults the runtime already gives a new object's
            // fields. As a result, every event method does nothing until a caller assigns a
            // delegate after construction.
            this.m_dwCookie = 0;
            this.m_UnBoundActionPurgedIDDelegate = null;
            this.m_UnBoundActionRemovedDelegate = null;
            this.m_UnBoundActionRemovedIDDelegate = null;
            this.m_UnBoundActionRestoredDelegate = null;
            this.m_UnBoundActionRestoredIDDelegate = null;
            this.m_UnBoundActionUpdatedDelegate = null;
            this.m_UnBoundActionUpdatedIDDelegate = null;
            this.m_UserUpdatedDelegate = null;
            this.m_DocumentClosingDelegate = null;
            this.m_ActionAddedDelegate = null;
            this.m_ActionAddedIDDelegate = null;
            this.m_ActionCategoriesUpdatedDelegate = null;
            this.m_ActionRemovedDelegate = null;
            this.m_ActionRemovedIDDelegate = null;
            this.m_ActionRestoredDelegate = null;
            this.m_ActionRestoredIDDelegate = null;
            this.m_ActionUpdatedDelegate = null;
            this.m_ActionUpdatedIDDelegate = null;
            this.m_ClientUpdatedDelegate = null;
            this.m_EnableEtonaDeclinedDelegate = null;
            this.m_EtonaDisabledDelegate = null;
            this.m_EtonaEnabledDelegate = null;
            this.m_LanguageChangedDelegate = null;
            this.m_ManufacturersUpdatedDelegate = null;
            this.m_ModuleFilterChangedDelegate = null;
            this.m_ProductAddedDelegate = null;
            this.m_ProductFilterChangedDelegate = null;
            this.m_ProductPurgedDelegate = null;
            this.m_ProductRemovedDelegate = null;
            this.m_ProductRestoredDelegate = null;
            this.m_ProductUpdatedDelegate = null;
            this.m_SafeToCloseDelegate = null;
            this.m_SessionAddedDelegate = null;
            this.m_SessionAddedIDDelegate = null;
            this.m_SessionFilterChangedDelegate = null;
            this.m_SessionRemovedDelegate = null;
            this.m_SessionRemovedIDDelegate = null;
            this.m_UnBoundActionAddedDelegate = null;
            this.m_UnBoundActionAddedIDDelegate = null;
            this.m_UnBoundActionPurgedDelegate = null;
        }
    }
}
