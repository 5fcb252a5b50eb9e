/*
 * Connects handlers for one event of a COM source through a connection point that is looked up
 * lazily. add_OnFinishNotificationRetrieval runs Init when no connection point is held, advises a
 * new sink and keeps it with its cookie. The remove method unadvises the first sink with an equal
 * handler and, after the last one, releases the connection point and nulls the list.
 */
#pragma warning disable 1591

namespace MitaRo
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Collections;


    internal sealed partial class _IUSAgentEventsEx_EventProvider : _IUSAgentEventsEx_Event, IDisposable
    {
        private IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Null until the first add and again after the last remove; holds one sink per add call.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        private IConnectionPoint m_ConnectionPoint;

        private void Init()
        {
            IConnectionPoint tmpConnectionPoint = null;
            Guid tmpIID = new Guid(0x87BAEF32, 0x0C38, 0x410B, 0xA0, 0x43, 0x86, 0x5B, 0x5E, 0x7B, 0x87, 0x9B);
            m_ConnectionPointContainer.FindConnectionPoint(ref tmpIID, out tmpConnectionPoint);
            m_ConnectionPoint = (IConnectionPoint)tmpConnectionPoint;
            m_aEventSinkHelpers = new ArrayList();
        }

        public void add_OnFinishNotificationRetrieval(_IUSAgentEventsEx_OnFinishNotificationRetrievalEventHandler value)
        {
            // The instance lock keeps the lazy Init and the list update consistent when adds and
            // removes run on several threads.
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IUSAgentEventsEx_SinkHelper sink = new _IUSAgentEventsEx_SinkHelper();
                int cookie = 0;
                // The cookie returned by Advise is the key Unadvise needs later, so it is kept on
                // the sink.
                m_ConnectionPoint.Advise(sink, out cookie);
                sink.m_dwCookie = cookie;
                sink.m_OnFinishNotificationRetrievalDelegate = value;
                m_aEventSinkHelpers.Add(sink);
            }
        }

        public void remove_OnFinishNotificationRetrieval(_IUSAgentEventsEx_OnFinishNotificationRetrievalEventHandler value)
        {
            lock (this)
            {
                if (m_aEventSinkHelpers != null)
                {
                    int sinkCount = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < sinkCount; index++)
                    {
                        _IUSAgentEventsEx_SinkHelper sink = (_IUSAgentEventsEx_SinkHelper)m_aEventSinkHelpers[index];
                        // A null value never matches because null fields are skipped; with two
                        // sinks holding the same handler, one call removes just the first.
                        if ((sink.m_OnFinishNotificationRetrievalDelegate != null) && (sink.m_OnFinishNotificationRetrievalDelegate.Equals(value)))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                            // sinkCount is the count before RemoveAt, so 1 means the list just
                            // became empty and the COM reference can be released.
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

        public _IUSAgentEventsEx_EventProvider(object container)
        {
            m_ConnectionPointContainer = (IConnectionPointContainer)container;
        }

        public void Dispose()
        {
            this.Finalize();
            GC.SuppressFinalize(this);
        }
    }
}
#pragma warning restore 1591
