/*
 * Wraps a COM module-helper object and relays its callbacks to .NET delegates. The sink class
 * implements the event interface: each callback checks its matching delegate field and, if one is
 * set, calls it with the same arguments, so the COM caller sees its call end normally whether or
 * not anyone handles it. The COM class has no managed bodies; its methods, write-only property and
 * events are extern and carry dispatch ids, so the runtime forwards each call to the underlying
 * COM object. Events on that class are tied to the source interface named in its
 * ComSourceInterfaces attribute.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace FUSENOAHHOSTLib {
    /// <summary>
    /// ClassInterfaceType.None keeps the runtime from exposing a class interface, so COM sees this
    /// object only through the interfaces it implements.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _IFuseNoahModuleHelperEvents_SinkHelper : _IFuseNoahModuleHelperEvents {
    
        /// <summary>
        /// Each delegate field matches one callback below. A null field means the callback is
        /// ignored, and a multicast delegate runs all its handlers in order.
        /// </summary>
        public _IFuseNoahModuleHelperEvents_OnActionAddedEventHandler m_OnActionAddedDelegate;
    
        public _IFuseNoahModuleHelperEvents_OnActionRemovedEventHandler m_OnActionRemovedDelegate;
    
        public _IFuseNoahModuleHelperEvents_OnActionUpdatedEventHandler m_OnActionUpdatedDelegate;
    
        public _IFuseNoahModuleHelperEvents_ActionRestoredEventHandler m_ActionRestoredDelegate;
    
        public _IFuseNoahModuleHelperEvents_OnSessionAddedEventHandler m_OnSessionAddedDelegate;
    
        public _IFuseNoahModuleHelperEvents_OnSessionRemovedEventHandler m_OnSessionRemovedDelegate;
    
        public _IFuseNoahModuleHelperEvents_OnLanguageChangedEventHandler m_OnLanguageChangedDelegate;
    
        public _IFuseNoahModuleHelperEvents_OnUserUpdatedEventHandler m_OnUserUpdatedDelegate;
    
        public _IFuseNoahModuleHelperEvents_OnDocumentClosingEventHandler m_OnDocumentClosingDelegate;
    
        public _IFuseNoahModuleHelperEvents_OnApplicationClosedEventHandler m_OnApplicationClosedDelegate;
    
        /// <summary>
        /// Starts at zero in the constructor and is neither read nor changed anywhere else in this
        /// class.
        /// </summary>
        public int m_dwCookie;
    
        /// <summary>
        /// Passes both ints through unchanged. If a handler throws, the exception leaves this
        /// method toward the COM caller instead of being caught here.
        /// </summary>
        public void OnActionAdded(int a, int b) {
            if (m_OnActionAddedDelegate != null) {
                m_OnActionAddedDelegate(a, b);
                return;
            }

        }
    
        public void OnActionRemoved(int a, int b) {
            if (m_OnActionRemovedDelegate != null) {
                m_OnActionRemovedDelegate(a, b);
                return;
            }

        }
    
        public void OnActionUpdated(int a, int b) {
            if (m_OnActionUpdatedDelegate != null) {
                m_OnActionUpdatedDelegate(a, b);
                return;
            }

        }
    
        public void ActionRestored(int a, int b) {
            if (m_ActionRestoredDelegate != null) {
                m_ActionRestoredDelegate(a, b);
                return;
            }

        }
    
        /// <summary>
        /// Single-argument callbacks follow the same rule: no delegate, no effect.
        /// </summary>
        public void OnSessionAdded(int a) {
            if (m_OnSessionAddedDelegate != null) {
                m_OnSessionAddedDelegate(a);
                return;
            }

        }
    
        public void OnSessionRemoved(int a) {
            if (m_OnSessionRemovedDelegate != null) {
                m_OnSessionRemovedDelegate(a);
                return;
            }

        }
    
        /// <summary>
        /// Callbacks with no arguments only signal that something happened, so handlers must query
        /// the helper for any details they need.
        /// </summary>
        public void OnLanguageChanged() {
            if (m_OnLanguageChangedDelegate != null) {
                m_OnLanguageChangedDelegate();
                return;
            }

        }
    
        public void OnUserUpdated() {
            if (m_OnUserUpdatedDelegate != null) {
                m_OnUserUpdatedDelegate();
                return;
            }

        }
    
        public void OnDocumentClosing() {
            if (m_OnDocumentClosingDelegate != null) {
                m_OnDocumentClosingDelegate();
                return;
            }

        }
    
        public void OnApplicationClosed() {
            if (m_OnApplicationClosedDelegate != null) {
                m_OnApplicationClosedDelegate();
                return;
            }

        }
    
        /// <summary>
        /// Internal, so only code in this assembly can create a sink. Setting every field to null
        /// and the cookie to zero leaves it with no handlers until delegates are assigned.
        /// </summary>
        internal _IFuseNoahModuleHelperEvents_SinkHelper() {
            m_dwCookie = 0;
            m_OnActionAddedDelegate = null;
            m_OnActionRemovedDelegate = null;
            m_OnActionUpdatedDelegate = null;
            m_ActionRestoredDelegate = null;
            m_OnSessionAddedDelegate = null;
            m_OnSessionRemovedDelegate = null;
            m_OnLanguageChangedDelegate = null;
            m_OnUserUpdatedDelegate = null;
            m_OnDocumentClosingDelegate = null;
            m_OnApplicationClosedDelegate = null;
        }
    }
    /// <summary>
    /// ComImport with a Guid means constructing this class creates the COM object registered under
    /// that class id. The source-interface string is a list of names ended by null characters,
    /// which is why it closes with two of them.
    /// </summary>
    [ComImport()]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [Guid("7C69BDCF-0C92-4A06-8359-37B3457B03F8")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents\0\0")]
    public class FuseNoahModuleHelperClass : IFuseNoahModuleHelper, FuseNoahModuleHelper, _IFuseNoahModuleHelperEvents_Event {
        
        // IFuseNoahModuleHelper.Initialize
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        public virtual extern void Initialize(int lModuleId);

        // IFuseNoahModuleHelper.OpenModule
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern ModuleServer.ModuleServer OpenModule();

        // IFuseNoahModuleHelper.GetLaunchAction
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern ModuleServer.Action GetLaunchAction();

        // IFuseNoahModuleHelper.SaveAction
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(4)]
        public virtual extern int SaveAction([In, MarshalAs(UnmanagedType.Interface)] ModuleServer.Action pVal);

        // IFuseNoahModuleHelper.CloseModule
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(5)]
        public virtual extern void CloseModule();

        // IFuseNoahModuleHelper.GetJournalAction
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(6)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern ModuleServer.Action GetJournalAction();

        // IFuseNoahModuleHelper.GetAction
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(7)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern ModuleServer.Action GetAction([In] short shType);

        // IFuseNoahModuleHelper.CloseApplication
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(9)]
        public virtual extern void CloseApplication();

        // IFuseNoahModuleHelper.HasValidFittingSession
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(10)]
        public virtual extern int HasValidFittingSession();
        /// <summary>
        /// Dispatch id 8 sits between the method ids 7 and 9. The property has a setter only, so
        /// managed code can hand the COM object a value but cannot read it back through this class.
        /// </summary>
        [DispId(8)]
        public virtual extern int AppCanClose { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(8)] set; }
        /// <summary>
        /// Each event pairs with one member of the event interface. Adding or removing a handler is
        /// done by the runtime on the COM object, not by managed code in this class.
        /// </summary>
        public virtual extern event _IFuseNoahModuleHelperEvents_OnActionAddedEventHandler OnActionAdded;
        public virtual extern event _IFuseNoahModuleHelperEvents_OnActionRemovedEventHandler OnActionRemoved;
        public virtual extern event _IFuseNoahModuleHelperEvents_OnActionUpdatedEventHandler OnActionUpdated;
        public virtual extern event _IFuseNoahModuleHelperEvents_ActionRestoredEventHandler ActionRestored;
        public virtual extern event _IFuseNoahModuleHelperEvents_OnSessionAddedEventHandler OnSessionAdded;
        public virtual extern event _IFuseNoahModuleHelperEvents_OnSessionRemovedEventHandler OnSessionRemoved;
        public virtual extern event _IFuseNoahModuleHelperEvents_OnLanguageChangedEventHandler OnLanguageChanged;
        public virtual extern event _IFuseNoahModuleHelperEvents_OnUserUpdatedEventHandler OnUserUpdated;
        public virtual extern event _IFuseNoahModuleHelperEvents_OnDocumentClosingEventHandler OnDocumentClosing;
        public virtual extern event _IFuseNoahModuleHelperEvents_OnApplicationClosedEventHandler OnApplicationClosed;
    }
}
