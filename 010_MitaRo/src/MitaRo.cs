/*
 * Bridges .NET event subscriptions to COM connection points. Each provider keeps the object it was
 * given as an IConnectionPointContainer, and its Init looks up one connection point by a fixed
 * interface ID. In _IUpdateEventsEx_EventProvider, each handler added creates a new sink helper,
 * registers it with Advise, and stores it with its cookie in a shared list. Removing a handler
 * unregisters the first helper whose delegate is equal. When the last helper goes, the connection
 * point is released and the list is cleared, so the next add runs Init again. Every add and remove
 * locks on the provider instance, and the constructor does no COM work.
 */
namespace MitaRo {
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    
    
    /// <summary>
    /// The _IUpdateEventsEx sink events.
    /// </summary>
    [ComVisibleAttribute(false)]
    internal sealed partial class _IUpdateEventsEx_EventProvider : _IUpdateEventsEx_Event, System.IDisposable {
        
        /// <summary>
        /// Set once by the constructor and never cleared here; Init queries it each time the
        /// connection point has to be found again.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        
        /// <summary>
        /// Holds one sink helper per successful add. It is null both before the first add and after
        /// the last helper is removed, and it is null or non-null together with m_ConnectionPoint.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        /// <summary>
        /// Null means "not connected". Every add accessor checks this field to decide whether Init
        /// must run first.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;
        
        /// <summary>
        /// Runs under the caller's lock, only when m_ConnectionPoint is null. It both connects and
        /// resets the helper list, so a provider that was fully unsubscribed starts over with an
        /// empty list.
        /// </summary>
        private void Init() {
            IConnectionPoint pCP = null;
            // These sixteen bytes form the interface ID of the outgoing interface that this
            // provider listens on; FindConnectionPoint matches against it.
            System.Guid g = new System.Guid(new byte[] {
                        244,
                        132,
                        233,
                        120,
                        188,
                        189,
                        224,
                        67,
                        128,
                        228,
                        231,
                        198,
                        62,
                        107,
                        204,
                        23});
            // The out value is copied into the field only after the call returns. If the lookup
            // fails with an exception, m_ConnectionPoint stays null and the list is not created,
            // so a later add tries Init again.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref g, out pCP);
            this.m_ConnectionPoint = ((IConnectionPoint)(pCP));
            // A fresh list is created on every Init, so helpers from an earlier connection are
            // never carried over.
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        
        /// <summary>
        /// The OnDownloadBegin event.
        /// </summary>
        public event _IUpdateEventsEx_OnDownloadBeginEventHandler OnDownloadBegin {
            // Each add creates its own helper and COM connection, even for a delegate already
            // subscribed. Subscribing the same handler twice gives two helpers, and it must be
            // removed twice.
            add {
                _IUpdateEventsEx_SinkHelper helper;
                int cookie;
                lock (this) {
                    // This lazy connect is the only path that creates m_ConnectionPoint and the
                    // list. Without it, the first add, or any add after the last remove, would
                    // dereference null.
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    helper = new _IUpdateEventsEx_SinkHelper();
                    // If Advise throws, the helper is never stored, so the list never holds a
                    // helper without a valid cookie.
                    this.m_ConnectionPoint.Advise(helper, out cookie);
                    // The cookie is the only handle Unadvise accepts. The remove accessor reads it
                    // from the helper, so it must be saved before the helper goes into the list.
                    helper.m_dwCookie = cookie;
                    helper.m_OnDownloadBeginDelegate = value;
                    // Only helpers that reached this line can be found and unadvised by the remove
                    // accessors.
                    this.m_aEventSinkHelpers.Add(helper);
                    return;
                }
            }
            // Removing a handler that was never added, or removing after full teardown, does
            // nothing. The list is null or holds no equal delegate, so no COM call is made.
            remove {
                lock (this) {
                    if ((this.m_aEventSinkHelpers != null)) {
                        // This is the count before removal. The loop breaks right after RemoveAt,
                        // so iterating over a shrinking list never goes past its end.
                        int helperCount = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; (i < helperCount); i = (i + 1)) {
                            _IUpdateEventsEx_SinkHelper helper = ((_IUpdateEventsEx_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            // Helpers are shared across all events of this provider, so helpers
                            // made for other events have null in this field and are skipped.
                            // Delegate Equals compares target and method, so a new delegate built
                            // from the same method and object still matches.
                            if ((helper.m_OnDownloadBeginDelegate != null)
                                        && helper.m_OnDownloadBeginDelegate.Equals(value)) {
                                // Only the first match is removed. For example, with two equal
                                // delegates subscribed, the list goes from 2 helpers to 1, and one
                                // COM connection remains.
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                // helperCount was taken before RemoveAt, so 1 here means the list
                                // is now empty. For example, a count of 1 before removal leads to
                                // 0 after it, which triggers release.
                                if ((helperCount == 1)) {
                                    // Drops the runtime's reference to the connection point.
                                    // Setting both fields to null afterwards makes the next add go
                                    // through Init.
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                // Stopping after one match keeps the index in range, because the
                                // list has shrunk and helperCount is now stale.
                                break;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// The OnProgressChanged event.
        /// </summary>
        public event _IUpdateEventsEx_OnProgressChangedEventHandler OnProgressChanged {
            // Same pattern as the download-begin accessor. Only the delegate field on the helper
            // differs, so the helper's callback can tell which handler to call.
            add {
                _IUpdateEventsEx_SinkHelper helper;
                int cookie;
                lock (this) {
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    helper = new _IUpdateEventsEx_SinkHelper();
                    this.m_ConnectionPoint.Advise(helper, out cookie);
                    helper.m_dwCookie = cookie;
                    helper.m_OnProgressChangedDelegate = value;
                    this.m_aEventSinkHelpers.Add(helper);
                    return;
                }
            }
            // This matches only on the progress-changed field, so a helper added for another event
            // is never removed here, even if it holds the same delegate instance.
            remove {
                lock (this) {
                    if ((this.m_aEventSinkHelpers != null)) {
                        int helperCount = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; (i < helperCount); i = (i + 1)) {
                            _IUpdateEventsEx_SinkHelper helper = ((_IUpdateEventsEx_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if ((helper.m_OnProgressChangedDelegate != null)
                                        && helper.m_OnProgressChangedDelegate.Equals(value)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if ((helperCount == 1)) {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// The OnDownloadComplete event.
        /// </summary>
        public event _IUpdateEventsEx_OnDownloadCompleteEventHandler OnDownloadComplete {
            // A new Advise connection is made for each subscription to this event. Nothing is
            // shared with helpers that other events already registered.
            add {
                _IUpdateEventsEx_SinkHelper helper;
                int cookie;
                lock (this) {
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    helper = new _IUpdateEventsEx_SinkHelper();
                    this.m_ConnectionPoint.Advise(helper, out cookie);
                    helper.m_dwCookie = cookie;
                    helper.m_OnDownloadCompleteDelegate = value;
                    this.m_aEventSinkHelpers.Add(helper);
                    return;
                }
            }
            // Same teardown rule: removing the last helper of any event releases the connection
            // point, whichever event it belonged to.
            remove {
                lock (this) {
                    if ((this.m_aEventSinkHelpers != null)) {
                        int helperCount = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; (i < helperCount); i = (i + 1)) {
                            _IUpdateEventsEx_SinkHelper helper = ((_IUpdateEventsEx_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if ((helper.m_OnDownloadCompleteDelegate != null)
                                        && helper.m_OnDownloadCompleteDelegate.Equals(value)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if ((helperCount == 1)) {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// The OnUpdateBegin event.
        /// </summary>
        public event _IUpdateEventsEx_OnUpdateBeginEventHandler OnUpdateBegin {
            // The lock covers Init, Advise and the list update together. Two concurrent adds on
            // this provider therefore cannot both run Init or interleave list changes.
            add {
                _IUpdateEventsEx_SinkHelper helper;
                int cookie;
                lock (this) {
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    helper = new _IUpdateEventsEx_SinkHelper();
                    this.m_ConnectionPoint.Advise(helper, out cookie);
                    helper.m_dwCookie = cookie;
                    helper.m_OnUpdateBeginDelegate = value;
                    this.m_aEventSinkHelpers.Add(helper);
                    return;
                }
            }
            // Removal is keyed only on this event's delegate field. helperCount counts helpers for
            // every event, so releasing happens only when the list as a whole empties.
            remove {
                lock (this) {
                    if ((this.m_aEventSinkHelpers != null)) {
                        int helperCount = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; (i < helperCount); i = (i + 1)) {
                            _IUpdateEventsEx_SinkHelper helper = ((_IUpdateEventsEx_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if ((helper.m_OnUpdateBeginDelegate != null)
                                        && helper.m_OnUpdateBeginDelegate.Equals(value)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if ((helperCount == 1)) {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// The OnUpdateComplete event.
        /// </summary>
        public event _IUpdateEventsEx_OnUpdateCompleteEventHandler OnUpdateComplete {
            // The helper is advised before its delegate field is set. Which callback it can route
            // to depends on this field once the assignment completes.
            add {
                _IUpdateEventsEx_SinkHelper helper;
                int cookie;
                lock (this) {
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    helper = new _IUpdateEventsEx_SinkHelper();
                    this.m_ConnectionPoint.Advise(helper, out cookie);
                    helper.m_dwCookie = cookie;
                    helper.m_OnUpdateCompleteDelegate = value;
                    this.m_aEventSinkHelpers.Add(helper);
                    return;
                }
            }
            // If the connection point is not null, the list is not null either, so the Unadvise
            // call below always has a live connection point.
            remove {
                lock (this) {
                    if ((this.m_aEventSinkHelpers != null)) {
                        int helperCount = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; (i < helperCount); i = (i + 1)) {
                            _IUpdateEventsEx_SinkHelper helper = ((_IUpdateEventsEx_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if ((helper.m_OnUpdateCompleteDelegate != null)
                                        && helper.m_OnUpdateCompleteDelegate.Equals(value)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if ((helperCount == 1)) {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// The OnUpdateNotification event.
        /// </summary>
        public event _IUpdateEventsEx_OnUpdateNotificationEventHandler OnUpdateNotification {
            // Same add path as the other events. The notification delegate is kept on its own
            // helper with its own cookie.
            add {
                _IUpdateEventsEx_SinkHelper helper;
                int cookie;
                lock (this) {
                    if ((this.m_ConnectionPoint == null)) {
                        this.Init();
                    }
                    helper = new _IUpdateEventsEx_SinkHelper();
                    this.m_ConnectionPoint.Advise(helper, out cookie);
                    helper.m_dwCookie = cookie;
                    helper.m_OnUpdateNotificationDelegate = value;
                    this.m_aEventSinkHelpers.Add(helper);
                    return;
                }
            }
            // A handler for this event is removed as the last step of a shared list. After that,
            // any event's add reconnects by running Init.
            remove {
                lock (this) {
                    if ((this.m_aEventSinkHelpers != null)) {
                        int helperCount = this.m_aEventSinkHelpers.Count;
                        for (int i = 0; (i < helperCount); i = (i + 1)) {
                            _IUpdateEventsEx_SinkHelper helper = ((_IUpdateEventsEx_SinkHelper)(this.m_aEventSinkHelpers[i]));
                            if ((helper.m_OnUpdateNotificationDelegate != null)
                                        && helper.m_OnUpdateNotificationDelegate.Equals(value)) {
                                this.m_aEventSinkHelpers.RemoveAt(i);
                                this.m_ConnectionPoint.Unadvise(helper.m_dwCookie);
                                if ((helperCount == 1)) {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Only casts and stores the container, with no connection-point lookup here. A container
        /// that does not implement IConnectionPointContainer fails the cast at construction time.
        /// </summary>
        public _IUpdateEventsEx_EventProvider(object container) {
            this.m_ConnectionPointContainer = ((IConnectionPointContainer)(container));
        }
        
        /// <summary>
        /// SuppressFinalize comes after the call above, so the runtime does not run finalization
        /// again for this instance once Dispose has done it.
        /// </summary>
        public void Dispose() {
            this.Finalize();
            System.GC.SuppressFinalize(this);
        }
    }
    
    /// <summary>
    /// The _IProductEvents sink events.
    /// </summary>
    [ComVisibleAttribute(false)]
    internal sealed partial class _IProductEvents_EventProvider : _IProductEvents_Event, System.IDisposable {
        
        /// <summary>
        /// Stored by the constructor; Init looks up this provider's own connection point through
        /// it.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        private IConnectionPoint m_ConnectionPoint;
        
        /// <summary>
        /// Same lookup as the update-events provider, but keyed by a different interface ID. It
        /// leaves a new empty helper list alongside the connection point.
        /// </summary>
        private void Init() {
            IConnectionPoint pCP = null;
            System.Guid g = new System.Guid(new byte[] {
                        183,
                        159,
                        31,
                        211,
                        43,
                        196,
                        14,
                        71,
                        181,
                        64,
                        122,
                        159,
                        132,
                        76,
                        92,
                        221});
            this.m_ConnectionPointContainer.FindConnectionPoint(ref g, out pCP);
            this.m_ConnectionPoint = ((IConnectionPoint)(pCP));
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        
        /// <summary>
        /// Casts the given object to the container interface without contacting the connection
        /// point. The lookup waits until Init runs.
        /// </summary>
        public _IProductEvents_EventProvider(object container) {
            this.m_ConnectionPointContainer = ((IConnectionPointContainer)(container));
        }
        
        /// <summary>
        /// Finalization is suppressed after the explicit call, so it is not repeated by the garbage
        /// collector.
        /// </summary>
        public void Dispose() {
            this.Finalize();
            System.GC.SuppressFinalize(this);
        }
    }
    
    /// <summary>
    /// The _IProductListEvents sink events.
    /// </summary>
    [ComVisibleAttribute(false)]
    internal sealed partial class _IProductListEvents_EventProvider : _IProductListEvents_Event, System.IDisposable {
        
        /// <summary>
        /// Kept as given at construction; each run of Init searches this container for the
        /// product-list connection point.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        
        private System.Collections.ArrayList m_aEventSinkHelpers;
        
        private IConnectionPoint m_ConnectionPoint;
        
        /// <summary>
        /// Connects to the product-list outgoing interface by its own interface ID and resets the
        /// helper list, just like the other two providers.
        /// </summary>
        private void Init() {
            IConnectionPoint pCP = null;
            System.Guid g = new System.Guid(new byte[] {
                        26,
                        141,
                        65,
                        8,
                        246,
                        236,
                        5,
                        75,
                        163,
                        117,
                        17,
                        33,
                        183,
                        151,
                        204,
                        150});
            this.m_ConnectionPointContainer.FindConnectionPoint(ref g, out pCP);
            this.m_ConnectionPoint = ((IConnectionPoint)(pCP));
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        
        /// <summary>
        /// Stores the container only. A wrong object type fails here with a cast error, not later
        /// during subscription.
        /// </summary>
        public _IProductListEvents_EventProvider(object container) {
            this.m_ConnectionPointContainer = ((IConnectionPointContainer)(container));
        }
        
        /// <summary>
        /// Same disposal order as the other providers: run finalization work first, then tell the
        /// runtime to skip the finalizer.
        /// </summary>
        public void Dispose() {
            this.Finalize();
            System.GC.SuppressFinalize(this);
        }
    }
}
