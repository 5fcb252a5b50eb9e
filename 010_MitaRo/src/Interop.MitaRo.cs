/*
 * Bridges .NET event subscriptions to a COM connection point. Each of the five events adds or
 * removes a handler by registering or unregistering a separate sink helper object with the
 * connection point. Init looks up the connection point lazily, on the first add after construction
 * or after the last helper was removed. It is released again when the last helper goes away, so
 * the connection point and the helper list are either both null or both set. Every accessor runs
 * under a monitor lock on this instance, which keeps the helper list and the Advise cookies in
 * step when handlers are added or removed from several threads.
 */
namespace MitaRo {
    
    
    internal sealed partial class _IUpdateEvents_EventProvider : _IUpdateEvents_Event, System.IDisposable {
        
        /// <summary>
        /// Source of connection points, supplied by the constructor; Init asks it for the one event
        /// interface this class serves, and it is never cleared.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        
        /// <summary>
        /// One sink helper per successful add, in subscription order, shared by all five events;
        /// each helper keeps the cookie from Advise and the delegate in the field of the event it
        /// was added through. Null until Init runs and again after the last helper is removed.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        /// <summary>
        /// Connection point found by Init; null means no sink is currently registered and the next
        /// add must call Init first.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        
        /// <summary>
        /// Resolves the connection point for the event interface identified by the GUID below and
        /// starts an empty helper list. Callers hold the lock and call it only when
        /// m_ConnectionPoint is null; if FindConnectionPoint throws, neither field is set, so a
        /// later add simply tries again.
        /// </summary>
        private void Init() {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint pICP = null;
            // The byte-array constructor of System.Guid requires exactly 16 bytes and reads them
            // in this order to form the interface identifier passed to FindConnectionPoint.
            System.Guid g = new System.Guid(((System.Byte[])(new System.Byte[] {
                        37, 
                        17, 
                        79, 
                        122, 
                        76, 
                        44, 
                        134, 
                        79, 
                        159, 
                        98, 
                        213, 
                        241, 
                        220, 
                        83, 
                        206, 
                        242})));
            this.m_ConnectionPointContainer.FindConnectionPoint(ref g, out pICP);
            this.m_ConnectionPoint = ((System.Runtime.InteropServices.ComTypes.IConnectionPoint)(pICP));
            // Created only after the connection point was found, so a non-null list always comes
            // with a non-null connection point.
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        
        public event _IUpdateEvents_OnDownloadBeginEventHandler OnDownloadBegin {
            add {
                bool lockTaken = false;
                try {
                    // lockTaken records whether Enter really acquired the lock, so the finally
                    // block calls Exit only when there is a lock to release.
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    // First subscriber, or first one after the last handler was removed: the
                    // connection point was released then and must be looked up again.
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    // Each subscription gets its own helper and cookie, so one COM registration
                    // exists per handler added, even when the same delegate is added twice.
                    _IUpdateEvents_SinkHelper helper = new _IUpdateEvents_SinkHelper();
                    int cookie = 0;
                    // Advise runs before the helper is stored; if it throws, the list is left
                    // unchanged and nothing needs undoing.
                    this.m_ConnectionPoint.Advise(helper, out cookie);
                    // The cookie is kept so remove can pass it to Unadvise for exactly this
                    // registration.
                    helper.m_dwCookie = cookie;
                    helper.m_OnDownloadBeginDelegate = value;
                    this.m_aEventSinkHelpers.Add(helper);
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
            remove {
                bool lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    // Nothing to do if no handler was ever added or all were removed, since the
                    // list is null in both cases.
                    if ((this.m_aEventSinkHelpers != null)) {
                        // count is read before the loop and reused after RemoveAt, so count == 1
                        // below means the helper just removed was the last one in the list.
                        // Example: with two helpers, removing one sees count 2 and keeps the
                        // connection point; removing the other sees count 1 and releases it.
                        int count = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if ((0 < count)) {
                            // Linear search for the first helper whose delegate for this event
                            // equals value; helpers added through other events leave this field
                            // unset and fail the null check. A handler that was never added, or a
                            // null value, matches nothing and the call returns without change.
                            do {
                                _IUpdateEvents_SinkHelper helper = ((_IUpdateEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                                if (((helper.m_OnDownloadBeginDelegate != null) 
                                            && helper.m_OnDownloadBeginDelegate.Equals(value))) {
                                    // The break right after this removal stops the loop before it
                                    // can index past the shortened list using the stale count.
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    // Unregisters only this helper's callback, using the cookie
                                    // saved by add.
                                    this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                    // Because the list is shared, this fires only when no handler
                                    // of any of the five events remains, not merely the last
                                    // OnDownloadBegin handler.
                                    if ((count == 1)) {
                                        // Last sink gone: the COM reference is released and both
                                        // fields are reset, so the next add goes through Init
                                        // again.
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                                index = (index + 1);
                            }
                            while ((index < count));
                        }
                    }
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
        }
        
        /// <summary>
        /// Same add and remove scheme as OnDownloadBegin, with the handler kept in
        /// m_OnProgressChangedDelegate.
        /// </summary>
        public event _IUpdateEvents_OnProgressChangedEventHandler OnProgressChanged {
            add {
                bool lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    _IUpdateEvents_SinkHelper helper = new _IUpdateEvents_SinkHelper();
                    int cookie = 0;
                    this.m_ConnectionPoint.Advise(helper, out cookie);
                    helper.m_dwCookie = cookie;
                    // Only this field is set, which is what lets remove tell OnProgressChanged
                    // helpers apart from those of other events.
                    helper.m_OnProgressChangedDelegate = value;
                    this.m_aEventSinkHelpers.Add(helper);
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
            remove {
                bool lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if ((this.m_aEventSinkHelpers != null)) {
                        // Count covers helpers of every event, so a progress handler removed while
                        // others are subscribed keeps the connection point alive.
                        int count = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if ((0 < count)) {
                            do {
                                _IUpdateEvents_SinkHelper helper = ((_IUpdateEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                                if (((helper.m_OnProgressChangedDelegate != null) 
                                            && helper.m_OnProgressChangedDelegate.Equals(value))) {
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                    if ((count == 1)) {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                                index = (index + 1);
                            }
                            while ((index < count));
                        }
                    }
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
        }
        
        /// <summary>
        /// Same add and remove scheme as OnDownloadBegin, with the handler kept in
        /// m_OnDownloadCompleteDelegate.
        /// </summary>
        public event _IUpdateEvents_OnDownloadCompleteEventHandler OnDownloadComplete {
            add {
                bool lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    _IUpdateEvents_SinkHelper helper = new _IUpdateEvents_SinkHelper();
                    int cookie = 0;
                    this.m_ConnectionPoint.Advise(helper, out cookie);
                    helper.m_dwCookie = cookie;
                    helper.m_OnDownloadCompleteDelegate = value;
                    this.m_aEventSinkHelpers.Add(helper);
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
            remove {
                bool lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if ((this.m_aEventSinkHelpers != null)) {
                        // As above, count == 1 below means the whole shared list is now empty, not
                        // just the OnDownloadComplete handlers.
                        int count = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if ((0 < count)) {
                            do {
                                _IUpdateEvents_SinkHelper helper = ((_IUpdateEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                                if (((helper.m_OnDownloadCompleteDelegate != null) 
                                            && helper.m_OnDownloadCompleteDelegate.Equals(value))) {
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                    if ((count == 1)) {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                                index = (index + 1);
                            }
                            while ((index < count));
                        }
                    }
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
        }
        
        /// <summary>
        /// Same add and remove scheme as OnDownloadBegin, with the handler kept in
        /// m_OnUpdateBeginDelegate.
        /// </summary>
        public event _IUpdateEvents_OnUpdateBeginEventHandler OnUpdateBegin {
            add {
                bool lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    _IUpdateEvents_SinkHelper helper = new _IUpdateEvents_SinkHelper();
                    int cookie = 0;
                    this.m_ConnectionPoint.Advise(helper, out cookie);
                    helper.m_dwCookie = cookie;
                    helper.m_OnUpdateBeginDelegate = value;
                    this.m_aEventSinkHelpers.Add(helper);
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
            remove {
                bool lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if ((this.m_aEventSinkHelpers != null)) {
                        // Only the first matching helper is removed, so a delegate added twice
                        // needs two removals to drop both registrations.
                        int count = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if ((0 < count)) {
                            do {
                                _IUpdateEvents_SinkHelper helper = ((_IUpdateEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                                if (((helper.m_OnUpdateBeginDelegate != null) 
                                            && helper.m_OnUpdateBeginDelegate.Equals(value))) {
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                    if ((count == 1)) {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                                index = (index + 1);
                            }
                            while ((index < count));
                        }
                    }
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
        }
        
        /// <summary>
        /// Same add and remove scheme as OnDownloadBegin, with the handler kept in
        /// m_OnUpdateCompleteDelegate.
        /// </summary>
        public event _IUpdateEvents_OnUpdateCompleteEventHandler OnUpdateComplete {
            add {
                bool lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    _IUpdateEvents_SinkHelper helper = new _IUpdateEvents_SinkHelper();
                    int cookie = 0;
                    this.m_ConnectionPoint.Advise(helper, out cookie);
                    helper.m_dwCookie = cookie;
                    helper.m_OnUpdateCompleteDelegate = value;
                    this.m_aEventSinkHelpers.Add(helper);
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
            remove {
                bool lockTaken = false;
                try {
                    System.Threading.Monitor.Enter(this, ref lockTaken);
                    if ((this.m_aEventSinkHelpers != null)) {
                        // Removing the final handler of any event here releases the connection
                        // point shared by all five events.
                        int count = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if ((0 < count)) {
                            do {
                                _IUpdateEvents_SinkHelper helper = ((_IUpdateEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                                if (((helper.m_OnUpdateCompleteDelegate != null) 
                                            && helper.m_OnUpdateCompleteDelegate.Equals(value))) {
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                    if ((count == 1)) {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    }
                                    break;
                                }
                                index = (index + 1);
                            }
                            while ((index < count));
                        }
                    }
                }
                finally {
                    if (lockTaken) {
                        System.Threading.Monitor.Exit(this);
                    }
                }
            }
        }
        
        /// <summary>
        /// Takes the COM object as object and casts it here, so an object without
        /// IConnectionPointContainer fails at construction rather than at the first add. No
        /// connection point is looked up until a handler is added.
        /// </summary>
        public _IUpdateEvents_EventProvider(object container) {
            this.m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(container));
        }
        
        /// <summary>
        /// Looks up a non-public instance method named Finalize on the runtime type by reflection
        /// and invokes it directly. It then tells the garbage collector not to call the finalizer
        /// for this object, so that code does not run a second time.
        /// </summary>
        public void Dispose() {
            this.GetType().GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
            System.GC.SuppressFinalize(this);
        }
    }
}
