/*
 * Connects .NET handlers for five events to a COM source through one shared connection point. Each
 * add_ method, under a lock on the instance, calls Init if no connection point is held, advises a
 * new sink helper, stores the returned cookie and the handler on it and appends it to
 * m_aEventSinkHelpers. Each remove_ method unadvises and drops the first sink whose field for that
 * event equals the handler. When the last sink goes, the connection point is released and both
 * fields are nulled, so the next add runs Init again.
 */
#pragma warning disable 1591

namespace MitaRo
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Collections;


    internal sealed partial class _INotificationEvents6_EventProvider : _INotificationEvents6_Event, IDisposable
    {
        /// <summary>
        /// Set once by the constructor; Init queries it each time the connection point has to be
        /// found again.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// One entry per add_ call, and each sink carries one handler; the list is null before the
        /// first add and again after the last remove.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null means no subscription is active; the add_ methods test it to decide whether Init
        /// must run.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Called from each add_ method under the instance lock; if FindConnectionPoint throws,
        /// m_ConnectionPoint stays null and the add fails before any sink is advised.
        /// </summary>
        private void Init()
        {
            IConnectionPoint tmpConnectionPoint = null;
            Guid tmpIID = new Guid(0xB290D20E, 0xB6EB, 0x4824, 0xA3, 0x90, 0x97, 0xDF, 0x8A, 0x75, 0x41, 0xEF);
            m_ConnectionPointContainer.FindConnectionPoint(ref tmpIID, out tmpConnectionPoint);
            m_ConnectionPoint = (IConnectionPoint)tmpConnectionPoint;
            m_aEventSinkHelpers = new ArrayList();
        }

        public void add_OnDownloadBegin(_INotificationEvents6_OnDownloadBeginEventHandler value)
        {
            // Locking on the instance keeps Init, Advise and the list append from interleaving
            // with another add or remove.
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                // Every call gets its own sink, so adding the same handler twice advises two sinks
                // and needs two removes.
                _INotificationEvents6_SinkHelper sink = new _INotificationEvents6_SinkHelper();
                int cookie = 0;
                // Advise hooks the sink to the COM source and returns the cookie that Unadvise
                // needs later; if it throws, the sink is never added to the list.
                m_ConnectionPoint.Advise(sink, out cookie);
                sink.m_dwCookie = cookie;
                sink.m_OnDownloadBeginDelegate = value;
                m_aEventSinkHelpers.Add(sink);
            }
        }

        public void remove_OnDownloadBegin(_INotificationEvents6_OnDownloadBeginEventHandler value)
        {
            // Lookup is first match: for sinks [A with h1 for this event, B with h2 for another
            // event] and value h1, sinkCount is 2 and index 0 matches. A is removed and unadvised,
            // and the connection point is kept because sinkCount was not 1.
            lock (this)
            {
                // A null list means nothing was added or the last sink was already removed, so the
                // call does nothing.
                if (m_aEventSinkHelpers != null)
                {
                    int sinkCount = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < sinkCount; index++)
                    {
                        _INotificationEvents6_SinkHelper sink = (_INotificationEvents6_SinkHelper)m_aEventSinkHelpers[index];
                        // Sinks made for other events leave this field null and are skipped. A
                        // null value therefore matches nothing, and an unknown handler leaves
                        // everything unchanged.
                        if ((sink.m_OnDownloadBeginDelegate != null) && (sink.m_OnDownloadBeginDelegate.Equals(value)))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                            // sinkCount was read before RemoveAt, so 1 here means the list is now
                            // empty; releasing the COM reference and nulling both fields makes the
                            // next add start from Init.
                            if (sinkCount == 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            // Returning right away removes one sink per call even when several
                            // hold an equal handler, and stops the loop before it reads past the
                            // shortened list.
                            return;
                        }
                    }
                }
            }
        }

        public void add_OnProgressChanged(_INotificationEvents6_OnProgressChangedEventHandler value)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                // Same sequence as add_OnDownloadBegin, but the new sink carries just the
                // OnProgressChanged handler, so remove_OnProgressChanged matches it and the other
                // removers skip it.
                _INotificationEvents6_SinkHelper sink = new _INotificationEvents6_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sink, out cookie);
                sink.m_dwCookie = cookie;
                sink.m_OnProgressChangedDelegate = value;
                m_aEventSinkHelpers.Add(sink);
            }
        }

        public void remove_OnProgressChanged(_INotificationEvents6_OnProgressChangedEventHandler value)
        {
            // Same first-match search as remove_OnDownloadBegin, but on
            // m_OnProgressChangedDelegate; it also closes the connection point when it removes the
            // last sink of any event kind.
            lock (this)
            {
                if (m_aEventSinkHelpers != null)
                {
                    int sinkCount = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < sinkCount; index++)
                    {
                        _INotificationEvents6_SinkHelper sink = (_INotificationEvents6_SinkHelper)m_aEventSinkHelpers[index];
                        if ((sink.m_OnProgressChangedDelegate != null) && (sink.m_OnProgressChangedDelegate.Equals(value)))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                            if (sinkCount == 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Advises a sink holding the OnDownloadComplete handler; the cookie is stored before the
        /// sink joins the list so a later remove can unadvise it.
        /// </summary>
        public void add_OnDownloadComplete(_INotificationEvents6_OnDownloadCompleteEventHandler value)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _INotificationEvents6_SinkHelper sink = new _INotificationEvents6_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sink, out cookie);
                sink.m_dwCookie = cookie;
                sink.m_OnDownloadCompleteDelegate = value;
                m_aEventSinkHelpers.Add(sink);
            }
        }

        /// <summary>
        /// Matches on m_OnDownloadCompleteDelegate, so the same delegate added for a different
        /// event is not found here.
        /// </summary>
        public void remove_OnDownloadComplete(_INotificationEvents6_OnDownloadCompleteEventHandler value)
        {
            lock (this)
            {
                if (m_aEventSinkHelpers != null)
                {
                    int sinkCount = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < sinkCount; index++)
                    {
                        _INotificationEvents6_SinkHelper sink = (_INotificationEvents6_SinkHelper)m_aEventSinkHelpers[index];
                        if ((sink.m_OnDownloadCompleteDelegate != null) && (sink.m_OnDownloadCompleteDelegate.Equals(value)))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                            if (sinkCount == 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shares the connection point with the other four events, so adding here after all sinks
        /// were removed triggers a fresh Init.
        /// </summary>
        public void add_OnUpdateBegin(_INotificationEvents6_OnUpdateBeginEventHandler value)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _INotificationEvents6_SinkHelper sink = new _INotificationEvents6_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sink, out cookie);
                sink.m_dwCookie = cookie;
                sink.m_OnUpdateBeginDelegate = value;
                m_aEventSinkHelpers.Add(sink);
            }
        }

        /// <summary>
        /// Searches for an equal OnUpdateBegin handler; delegate Equals compares target and method,
        /// so a separately created delegate for the same method on the same object still matches.
        /// </summary>
        public void remove_OnUpdateBegin(_INotificationEvents6_OnUpdateBeginEventHandler value)
        {
            lock (this)
            {
                if (m_aEventSinkHelpers != null)
                {
                    int sinkCount = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < sinkCount; index++)
                    {
                        _INotificationEvents6_SinkHelper sink = (_INotificationEvents6_SinkHelper)m_aEventSinkHelpers[index];
                        if ((sink.m_OnUpdateBeginDelegate != null) && (sink.m_OnUpdateBeginDelegate.Equals(value)))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                            if (sinkCount == 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same advise-and-append steps as the other add_ methods, storing the handler in
        /// m_OnUpdateCompleteDelegate.
        /// </summary>
        public void add_OnUpdateComplete(_INotificationEvents6_OnUpdateCompleteEventHandler value)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _INotificationEvents6_SinkHelper sink = new _INotificationEvents6_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sink, out cookie);
                sink.m_dwCookie = cookie;
                sink.m_OnUpdateCompleteDelegate = value;
                m_aEventSinkHelpers.Add(sink);
            }
        }

        /// <summary>
        /// Removes the first sink with an equal OnUpdateComplete handler and unadvises its cookie;
        /// when it was the last sink, the connection point is released.
        /// </summary>
        public void remove_OnUpdateComplete(_INotificationEvents6_OnUpdateCompleteEventHandler value)
        {
            lock (this)
            {
                if (m_aEventSinkHelpers != null)
                {
                    int sinkCount = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < sinkCount; index++)
                    {
                        _INotificationEvents6_SinkHelper sink = (_INotificationEvents6_SinkHelper)m_aEventSinkHelpers[index];
                        if ((sink.m_OnUpdateCompleteDelegate != null) && (sink.m_OnUpdateCompleteDelegate.Equals(value)))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                            if (sinkCount == 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the container; the connection point is looked up later, when the first add_ runs
        /// Init.
        /// </summary>
        public _INotificationEvents6_EventProvider(object container)
        {
            m_ConnectionPointContainer = (IConnectionPointContainer)container;
        }

        /// <summary>
        /// Runs Finalize directly, then GC.SuppressFinalize stops the runtime from calling the
        /// finalizer again for this instance.
        /// </summary>
        public void Dispose()
        {
            this.Finalize();
            GC.SuppressFinalize(this);
        }
    }
}
#pragma warning restore 1591
