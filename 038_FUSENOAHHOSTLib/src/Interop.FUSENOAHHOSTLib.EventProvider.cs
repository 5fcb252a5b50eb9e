/*
 * Lets .NET code subscribe to the COM events of the module helper object through ordinary C#
 * events. Subscribing to any of the ten events first finds the object's connection point, if that
 * has not been done yet, using the container given to the provider's constructor. It then creates
 * a new sink helper, advises it to that connection point and keeps it in a list along with its
 * cookie. Unsubscribing searches that list for the sink that holds an equal delegate in the field
 * for that event and unadvises it by its cookie. When that sink was the only one in the list, the
 * connection point is released and the list dropped, so the next subscription starts over; every
 * accessor locks on the provider while it changes this shared state.
 */
namespace FUSENOAHHOSTLib
{
    /// <summary>
    /// The CoClass attribute ties this interface to FuseNoahModuleHelperClass, so C# code can write
    /// new FuseNoahModuleHelper() to create that class. The interface combines the methods of
    /// IFuseNoahModuleHelper with the events of _IFuseNoahModuleHelperEvents_Event, so one
    /// reference serves for both calls and subscriptions.
    /// </summary>
    [System.Runtime.InteropServices.CoClassAttribute(typeof(FuseNoahModuleHelperClass))]
    [System.Runtime.InteropServices.TypeLibTypeAttribute((System.Int16)((System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)))]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("7C5DD261-5486-4058-9677-E4AB7B720B4C")]
    public interface FuseNoahModuleHelper : IFuseNoahModuleHelper, _IFuseNoahModuleHelperEvents_Event
    {
    }

    /// <summary>
    /// This empty interface inherits the source interface _IFuseNoahModuleHelperEvents, and its
    /// ComEventInterface attribute pairs that source interface with the sink helper type; it
    /// declares no members of its own.
    /// </summary>
    [System.Runtime.InteropServices.TypeLibTypeAttribute((System.Int16)(4096))]
    [System.Runtime.InteropServices.ComEventInterfaceAttribute(typeof(FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents), typeof(_IFuseNoahModuleHelperEvents_SinkHelper))]
    [System.Runtime.InteropServices.ComImport()]
    [System.Runtime.InteropServices.Guid("8EA0CE96-DCFB-3F46-8ED2-AEEB8C3CFAA2")]
    public interface FuseNoahModuleHelperCoClass : FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents
    {
    }

    /// <summary>
    /// The ComEventInterface attribute names the source interface and the provider class below. The
    /// interop runtime uses that provider to carry out subscriptions made through these events on
    /// the COM object.
    /// </summary>
    [System.Runtime.InteropServices.ComEventInterfaceAttribute(typeof(FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents), typeof(_IFuseNoahModuleHelperEvents_EventProvider))]
    public interface _IFuseNoahModuleHelperEvents_Event
    {
        /// <summary>
        /// Each event here has an add and remove pair in the provider, and each subscribed delegate
        /// is stored in its own field on a separate sink helper, named after the event.
        /// </summary>
        event FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_OnActionAddedEventHandler OnActionAdded;

        event FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_OnActionRemovedEventHandler OnActionRemoved;

        event FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_OnActionUpdatedEventHandler OnActionUpdated;

        event FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_ActionRestoredEventHandler ActionRestored;

        event FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_OnSessionAddedEventHandler OnSessionAdded;

        event FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_OnSessionRemovedEventHandler OnSessionRemoved;

        event FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_OnLanguageChangedEventHandler OnLanguageChanged;

        event FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_OnUserUpdatedEventHandler OnUserUpdated;

        event FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_OnDocumentClosingEventHandler OnDocumentClosing;

        event FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_OnApplicationClosedEventHandler OnApplicationClosed;
    }

    internal sealed partial class _IFuseNoahModuleHelperEvents_EventProvider : FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_Event, System.IDisposable
    {
        /// <summary>
        /// This is the only reference the provider keeps to the COM object. The constructor sets
        /// it, and Init reads it each time the connection point has to be looked up again after a
        /// release.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;

        /// <summary>
        /// The list holds one sink helper per subscribed delegate, across all ten events. It is
        /// null before the first subscription and again after the last one is removed. Init
        /// replaces it, so any sinks still in it at that moment would be lost from it.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;

        /// <summary>
        /// A null value means either that Init has not yet run or that the last remove released the
        /// connection point. Each add accessor tests this field to decide whether to call Init, and
        /// each remove accessor relies on it being set whenever the list is non-null.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Init looks up the connection point for the event interface and starts an empty sink
        /// list. Callers run it under the provider lock and only when the connection point field is
        /// null, so the two fields are set together.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint tempConnectionPoint = null;
            // This IID is passed to FindConnectionPoint to choose which of the object's outgoing
            // interfaces to connect to.
            System.Guid IID__IFuseNoahModuleHelperEvents = new System.Guid("96CEA08E-DCFB-463F-8ED2-AEEB8C3CFAA2");
            // FindConnectionPoint returns the connection point through the out parameter. If the
            // object has no connection point for this IID, the call fails with an exception and
            // both fields stay unset.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref IID__IFuseNoahModuleHelperEvents, out tempConnectionPoint);
            this.m_ConnectionPoint = ((System.Runtime.InteropServices.ComTypes.IConnectionPoint)(tempConnectionPoint));
            // The list is created only after the connection point has been found, so a lookup that
            // fails leaves the provider still uninitialized.
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }

        #region _IFuseNoahModuleHelperEvents_Event Members

        /// <summary>
        /// Each call to add creates a separate sink and a separate Advise, even when the same
        /// delegate is added twice. Two adds of one delegate therefore mean two callbacks per event
        /// and need two removes.
        /// </summary>
        public event FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_OnActionAddedEventHandler OnActionAdded
        {
            add
            {
                // The lock on the provider instance keeps Init, Advise and the list update atomic
                // against other subscribers and removers of any of the ten events.
                lock(this)
                {
                    // The connection point is looked up lazily on the first subscription, and
                    // again after the last remove has released it.
                    if ((this.m_ConnectionPoint == null))
                    {
                        this.Init();
                    }

                    // The new sink starts with all of its delegate fields empty; only the field
                    // for this event is filled in below, which is what lets remove pick out this
                    // event's sinks.
                    FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper sinkHelper = new FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper();
                    int cookie = 0;
                    // Advise registers the sink with the COM object and returns a cookie. If
                    // Advise throws, the sink is never added to the list, so there is nothing to
                    // undo.
                    this.m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    // The cookie is the only handle that Unadvise accepts later, so it has to be
                    // stored on the sink itself.
                    sinkHelper.m_dwCookie = cookie;
                    sinkHelper.m_OnActionAddedDelegate = value;
                    // The sink is added to the list only once it is advised, so every entry in the
                    // list has a live cookie.
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            // The remove accessor undoes at most one subscription: the first sink in list order
            // whose OnActionAdded delegate equals the value passed in. A delegate that matches no
            // sink is ignored without error.
            remove
            {
                lock(this)
                {
                    // A null list means nothing is subscribed or everything has already been
                    // released, so removing does nothing.
                    if ((this.m_aEventSinkHelpers != null))
                    {
                        // The count is taken before any removal. The 1 < cnt test below therefore
                        // asks whether other sinks will remain once this one is gone.
                        int cnt = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if ((0 < cnt))
                        {
                            do 
                            {
                                FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper sinkHelper = ((FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                                // Sinks created for other events leave this field null, so they
                                // are passed over here.
                                if ((sinkHelper.m_OnActionAddedDelegate != null))
                                {
                                    // Delegate equality compares target and method, so a freshly
                                    // built delegate for the same instance method matches the one
                                    // that was added.
                                    if ((sinkHelper.m_OnActionAddedDelegate.Equals(value) == true))
                                    {
                                        // The entry is taken out of the list before Unadvise runs.
                                        // If Unadvise throws, the sink is already gone from the
                                        // list, and the provider lock is still released as the
                                        // lock statement unwinds.
                                        this.m_aEventSinkHelpers.RemoveAt(index);
                                        this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                        // Example: with three sinks, cnt is 3, so after this
                                        // removal two remain, the loop exits, and the connection
                                        // point stays open for them. With one sink, cnt is 1, so
                                        // execution falls through and tears down the connection.
                                        if ((1 < cnt))
                                        {
                                            break;
                                        }
                                        // The runtime callable wrapper for the connection point is
                                        // released only when the last sink has just been
                                        // unadvised.
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        // Clearing both fields brings the provider back to its
                                        // starting state, so the next add calls Init again.
                                        this.m_aEventSinkHelpers = null;
                                        break;
                                    }
                                }
                                // The index moves forward only when there is no match; any match
                                // ends the loop by a break, so the shifted list is never indexed
                                // again.
                                index = (index + 1);
                            }
                            while ((index < cnt));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This add and remove pair has the same logic as OnActionAdded, but the delegate is kept
        /// in and matched against the sink's OnActionRemoved field.
        /// </summary>
        public event FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_OnActionRemovedEventHandler OnActionRemoved
        {
            add
            {
                lock(this)
                {
                    // This checks for a released or never-found connection point, exactly as the
                    // other add accessors do.
                    if ((this.m_ConnectionPoint == null))
                    {
                        this.Init();
                    }

                    FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper sinkHelper = new FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper();
                    int cookie = 0;
                    // The cookie comes back from Advise and is saved on the sink for its later
                    // Unadvise.
                    this.m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    sinkHelper.m_dwCookie = cookie;
                    sinkHelper.m_OnActionRemovedDelegate = value;
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock(this)
                {
                    // Nothing is removed when no sink list exists.
                    if ((this.m_aEventSinkHelpers != null))
                    {
                        int cnt = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if ((0 < cnt))
                        {
                            do 
                            {
                                FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper sinkHelper = ((FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                                // Only sinks whose OnActionRemoved field is set are candidates for
                                // removal.
                                if ((sinkHelper.m_OnActionRemovedDelegate != null))
                                {
                                    if ((sinkHelper.m_OnActionRemovedDelegate.Equals(value) == true))
                                    {
                                        this.m_aEventSinkHelpers.RemoveAt(index);
                                        this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                        // With cnt counted before the removal, any value above 1
                                        // means other sinks, possibly for other events, still need
                                        // the connection point.
                                        if ((1 < cnt))
                                        {
                                            break;
                                        }
                                        // When cnt was 1, the list has just become empty, so the
                                        // connection point is released and both fields are
                                        // cleared.
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                        break;
                                    }
                                }
                                index = (index + 1);
                            }
                            while ((index < cnt));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This pair follows the OnActionAdded pattern for OnActionUpdated, with the sink's
        /// OnActionUpdated field holding the delegate.
        /// </summary>
        public event FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_OnActionUpdatedEventHandler OnActionUpdated
        {
            add
            {
                lock(this)
                {
                    // The first subscriber to any event, or the first after a full release,
                    // triggers Init here.
                    if ((this.m_ConnectionPoint == null))
                    {
                        this.Init();
                    }

                    FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper sinkHelper = new FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper();
                    int cookie = 0;
                    // Each OnActionUpdated subscription gets its own Advise and cookie.
                    this.m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    sinkHelper.m_dwCookie = cookie;
                    sinkHelper.m_OnActionUpdatedDelegate = value;
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock(this)
                {
                    // A null list means there are no subscriptions to remove.
                    if ((this.m_aEventSinkHelpers != null))
                    {
                        int cnt = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if ((0 < cnt))
                        {
                            do 
                            {
                                FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper sinkHelper = ((FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                                // The null check skips sinks that belong to other events, since
                                // their OnActionUpdated field was never set.
                                if ((sinkHelper.m_OnActionUpdatedDelegate != null))
                                {
                                    if ((sinkHelper.m_OnActionUpdatedDelegate.Equals(value) == true))
                                    {
                                        this.m_aEventSinkHelpers.RemoveAt(index);
                                        // Unadvise uses the cookie saved when this sink was
                                        // advised.
                                        this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                        if ((1 < cnt))
                                        {
                                            break;
                                        }
                                        // This branch is reached only when the removed sink was
                                        // the sole entry, that is, when cnt was 1.
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                        break;
                                    }
                                }
                                index = (index + 1);
                            }
                            while ((index < cnt));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This pair handles ActionRestored in the same way, storing the delegate in the sink's
        /// ActionRestored field.
        /// </summary>
        public event FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_ActionRestoredEventHandler ActionRestored
        {
            add
            {
                lock(this)
                {
                    // The connection point is looked up again if it was released by an earlier
                    // remove.
                    if ((this.m_ConnectionPoint == null))
                    {
                        this.Init();
                    }

                    FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper sinkHelper = new FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper();
                    int cookie = 0;
                    this.m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    sinkHelper.m_dwCookie = cookie;
                    // Only the ActionRestored field is filled in, so removes for other events
                    // never match this sink.
                    sinkHelper.m_ActionRestoredDelegate = value;
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock(this)
                {
                    // The remove does nothing while no sinks exist.
                    if ((this.m_aEventSinkHelpers != null))
                    {
                        int cnt = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if ((0 < cnt))
                        {
                            do 
                            {
                                FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper sinkHelper = ((FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                                // Sinks for the other nine events have this field null and are
                                // skipped.
                                if ((sinkHelper.m_ActionRestoredDelegate != null))
                                {
                                    if ((sinkHelper.m_ActionRestoredDelegate.Equals(value) == true))
                                    {
                                        this.m_aEventSinkHelpers.RemoveAt(index);
                                        // The sink is unadvised by its own cookie after it has
                                        // been taken out of the list.
                                        this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                        if ((1 < cnt))
                                        {
                                            break;
                                        }
                                        // Here the last sink is gone, so the connection point is
                                        // released and both fields are reset.
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                        break;
                                    }
                                }
                                index = (index + 1);
                            }
                            while ((index < cnt));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This pair handles OnSessionAdded using the same advise-per-delegate scheme, with the
        /// sink's OnSessionAdded field holding the delegate.
        /// </summary>
        public event FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_OnSessionAddedEventHandler OnSessionAdded
        {
            add
            {
                lock(this)
                {
                    // Lazy initialization, repeated after any full release, as in the other add
                    // accessors.
                    if ((this.m_ConnectionPoint == null))
                    {
                        this.Init();
                    }

                    FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper sinkHelper = new FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper();
                    int cookie = 0;
                    this.m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    sinkHelper.m_dwCookie = cookie;
                    // The delegate is stored after Advise succeeds, so a failed Advise stores
                    // nothing.
                    sinkHelper.m_OnSessionAddedDelegate = value;
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock(this)
                {
                    // If there is no list, nothing has been advised and there is nothing to
                    // remove.
                    if ((this.m_aEventSinkHelpers != null))
                    {
                        int cnt = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if ((0 < cnt))
                        {
                            do 
                            {
                                FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper sinkHelper = ((FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                                // Only OnSessionAdded sinks can match here.
                                if ((sinkHelper.m_OnSessionAddedDelegate != null))
                                {
                                    if ((sinkHelper.m_OnSessionAddedDelegate.Equals(value) == true))
                                    {
                                        this.m_aEventSinkHelpers.RemoveAt(index);
                                        this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                        // When cnt is greater than 1, other sinks remain and the
                                        // connection point must stay open.
                                        if ((1 < cnt))
                                        {
                                            break;
                                        }
                                        // When cnt was 1, the connection point is released and the
                                        // provider returns to its uninitialized state.
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                        break;
                                    }
                                }
                                index = (index + 1);
                            }
                            while ((index < cnt));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This pair handles OnSessionRemoved in the same way, keyed on the sink's OnSessionRemoved
        /// field.
        /// </summary>
        public event FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_OnSessionRemovedEventHandler OnSessionRemoved
        {
            add
            {
                lock(this)
                {
                    // The connection point is obtained on demand, as for every other event.
                    if ((this.m_ConnectionPoint == null))
                    {
                        this.Init();
                    }

                    FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper sinkHelper = new FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper();
                    int cookie = 0;
                    this.m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    sinkHelper.m_dwCookie = cookie;
                    // Filling only this field marks the sink as belonging to OnSessionRemoved.
                    sinkHelper.m_OnSessionRemovedDelegate = value;
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock(this)
                {
                    // The remove does nothing while the list is null.
                    if ((this.m_aEventSinkHelpers != null))
                    {
                        int cnt = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if ((0 < cnt))
                        {
                            do 
                            {
                                FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper sinkHelper = ((FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                                // The null check filters out sinks created for other events.
                                if ((sinkHelper.m_OnSessionRemovedDelegate != null))
                                {
                                    if ((sinkHelper.m_OnSessionRemovedDelegate.Equals(value) == true))
                                    {
                                        this.m_aEventSinkHelpers.RemoveAt(index);
                                        // The matching sink's cookie ends its connection-point
                                        // registration.
                                        this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                        if ((1 < cnt))
                                        {
                                            break;
                                        }
                                        // This teardown runs only when the removed sink was the
                                        // last one in the list.
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                        break;
                                    }
                                }
                                index = (index + 1);
                            }
                            while ((index < cnt));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This pair handles OnLanguageChanged, keeping the delegate in the sink's
        /// OnLanguageChanged field.
        /// </summary>
        public event FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_OnLanguageChangedEventHandler OnLanguageChanged
        {
            add
            {
                lock(this)
                {
                    // A null connection point means Init must run before Advise can be called.
                    if ((this.m_ConnectionPoint == null))
                    {
                        this.Init();
                    }

                    FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper sinkHelper = new FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper();
                    int cookie = 0;
                    // Advise gives this subscription its own cookie.
                    this.m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    sinkHelper.m_dwCookie = cookie;
                    sinkHelper.m_OnLanguageChangedDelegate = value;
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock(this)
                {
                    // A missing list means there is nothing to unsubscribe.
                    if ((this.m_aEventSinkHelpers != null))
                    {
                        int cnt = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if ((0 < cnt))
                        {
                            do 
                            {
                                FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper sinkHelper = ((FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                                // Only sinks holding an OnLanguageChanged delegate are compared.
                                if ((sinkHelper.m_OnLanguageChangedDelegate != null))
                                {
                                    if ((sinkHelper.m_OnLanguageChangedDelegate.Equals(value) == true))
                                    {
                                        this.m_aEventSinkHelpers.RemoveAt(index);
                                        // The sink is unadvised right after it leaves the list.
                                        this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                        if ((1 < cnt))
                                        {
                                            break;
                                        }
                                        // This releases the connection point once no sinks are
                                        // left, that is, when cnt was 1.
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                        break;
                                    }
                                }
                                index = (index + 1);
                            }
                            while ((index < cnt));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This pair handles OnUserUpdated in the same way, keyed on the sink's OnUserUpdated
        /// field.
        /// </summary>
        public event FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_OnUserUpdatedEventHandler OnUserUpdated
        {
            add
            {
                lock(this)
                {
                    // Init runs here on the first subscription, or after the last remove released
                    // everything.
                    if ((this.m_ConnectionPoint == null))
                    {
                        this.Init();
                    }

                    FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper sinkHelper = new FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper();
                    int cookie = 0;
                    this.m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    sinkHelper.m_dwCookie = cookie;
                    // Setting only this field ties the sink to OnUserUpdated.
                    sinkHelper.m_OnUserUpdatedDelegate = value;
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock(this)
                {
                    // The remove does nothing when no subscriptions exist.
                    if ((this.m_aEventSinkHelpers != null))
                    {
                        int cnt = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if ((0 < cnt))
                        {
                            do 
                            {
                                FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper sinkHelper = ((FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                                // Sinks for the other events fail this null check and are skipped.
                                if ((sinkHelper.m_OnUserUpdatedDelegate != null))
                                {
                                    if ((sinkHelper.m_OnUserUpdatedDelegate.Equals(value) == true))
                                    {
                                        this.m_aEventSinkHelpers.RemoveAt(index);
                                        this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                        // Other sinks still remain whenever more than one was
                                        // present before this removal.
                                        if ((1 < cnt))
                                        {
                                            break;
                                        }
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                        break;
                                    }
                                }
                                index = (index + 1);
                            }
                            while ((index < cnt));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This pair handles OnDocumentClosing, with the sink's OnDocumentClosing field holding the
        /// delegate.
        /// </summary>
        public event FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_OnDocumentClosingEventHandler OnDocumentClosing
        {
            add
            {
                lock(this)
                {
                    // The connection point is looked up lazily, as in every add accessor.
                    if ((this.m_ConnectionPoint == null))
                    {
                        this.Init();
                    }

                    FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper sinkHelper = new FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper();
                    int cookie = 0;
                    // Each OnDocumentClosing subscriber is advised separately and gets its own
                    // cookie.
                    this.m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    sinkHelper.m_dwCookie = cookie;
                    sinkHelper.m_OnDocumentClosingDelegate = value;
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock(this)
                {
                    // The remove does nothing when the list is null.
                    if ((this.m_aEventSinkHelpers != null))
                    {
                        int cnt = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if ((0 < cnt))
                        {
                            do 
                            {
                                FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper sinkHelper = ((FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                                // Only OnDocumentClosing sinks are candidates for removal.
                                if ((sinkHelper.m_OnDocumentClosingDelegate != null))
                                {
                                    if ((sinkHelper.m_OnDocumentClosingDelegate.Equals(value) == true))
                                    {
                                        this.m_aEventSinkHelpers.RemoveAt(index);
                                        this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                        if ((1 < cnt))
                                        {
                                            break;
                                        }
                                        // The final remove releases the connection point and
                                        // clears both fields.
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                        break;
                                    }
                                }
                                index = (index + 1);
                            }
                            while ((index < cnt));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This pair handles OnApplicationClosed, using the sink's OnApplicationClosed field for
        /// the delegate.
        /// </summary>
        public event FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_OnApplicationClosedEventHandler OnApplicationClosed
        {
            add
            {
                lock(this)
                {
                    // Init runs only when no connection point is currently held.
                    if ((this.m_ConnectionPoint == null))
                    {
                        this.Init();
                    }

                    FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper sinkHelper = new FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper();
                    int cookie = 0;
                    // Advise registers this sink, and the returned cookie is kept for removal.
                    this.m_ConnectionPoint.Advise(sinkHelper, out cookie);
                    sinkHelper.m_dwCookie = cookie;
                    sinkHelper.m_OnApplicationClosedDelegate = value;
                    this.m_aEventSinkHelpers.Add(sinkHelper);
                }
            }
            remove
            {
                lock(this)
                {
                    // If no list exists, nothing is subscribed.
                    if ((this.m_aEventSinkHelpers != null))
                    {
                        int cnt = this.m_aEventSinkHelpers.Count;
                        int index = 0;
                        if ((0 < cnt))
                        {
                            do 
                            {
                                FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper sinkHelper = ((FUSENOAHHOSTLib._IFuseNoahModuleHelperEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                                // Sinks created for other events are skipped by this null check.
                                if ((sinkHelper.m_OnApplicationClosedDelegate != null))
                                {
                                    if ((sinkHelper.m_OnApplicationClosedDelegate.Equals(value) == true))
                                    {
                                        this.m_aEventSinkHelpers.RemoveAt(index);
                                        // The cookie saved at subscription time is used to
                                        // unadvise the sink.
                                        this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                        if ((1 < cnt))
                                        {
                                            break;
                                        }
                                        // When the removed sink was the only one, the connection
                                        // point is released and the provider is reset.
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                        break;
                                    }
                                }
                                index = (index + 1);
                            }
                            while ((index < cnt));
                        }
                    }
                }
            }
        }

        #endregion

        // Constructor. Takes a pointer to the ConnectionPointContainer
        public _IFuseNoahModuleHelperEvents_EventProvider(object pcont)
        {
            // The constructor only stores the container; it makes no COM calls. Passing an object
            // that does not implement IConnectionPointContainer fails here with an
            // InvalidCastException.
            this.m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(pcont));
        }

        /// <summary>
        /// Dispose runs Finalize and then calls GC.SuppressFinalize, so the garbage collector will
        /// not run the finalizer again for this instance.
        /// </summary>
        public void Dispose()
        {
            this.Finalize();
            System.GC.SuppressFinalize(this);
        }
    }
}
