/*
 * Lets handlers for three upload events of a COM source share one connection point. Any add_
 * method runs Init when no connection point is held, then advises a new sink helper, records its
 * cookie and handler and appends it to m_aEventSinkHelpers, all under a lock on the instance. The
 * matching remove_ method unadvises the first sink whose field for that event equals the handler.
 * Removing the last sink of any kind releases the connection point and nulls the list, so the next
 * add starts again from Init.
 */
#pragma warning disable 1591

namespace MitaRo
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Collections;


    internal sealed partial class _IUploadEvents_EventProvider : _IUploadEvents_Event, IDisposable
    {
        private IConnectionPointContainer m_ConnectionPointContainer;
        private ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null signals that Init has to run before the next Advise.
        /// </summary>
        private IConnectionPoint m_ConnectionPoint;

        private void Init()
        {
            IConnectionPoint tmpConnectionPoint = null;
            // Init looks up the point for the fixed interface id in tmpIID and starts an empty
            // sink list; a failure inside FindConnectionPoint leaves m_ConnectionPoint null.
            Guid tmpIID = new Guid(0xBF38D663, 0xEBA3, 0x41C5, 0x8E, 0x74, 0x0C, 0x33, 0x85, 0xA6, 0x84, 0xB5);
            m_ConnectionPointContainer.FindConnectionPoint(ref tmpIID, out tmpConnectionPoint);
            m_ConnectionPoint = (IConnectionPoint)tmpConnectionPoint;
            m_aEventSinkHelpers = new ArrayList();
        }

        public void add_OnUploadBegin(_IUploadEvents_OnUploadBeginEventHandler value)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                // A separate sink per call: two adds of the same handler produce two sinks and two
                // cookies.
                _IUploadEvents_SinkHelper sink = new _IUploadEvents_SinkHelper();
                int cookie = 0;
                // If Advise throws, nothing is appended, so a sink that was not advised does not
                // enter the list.
                m_ConnectionPoint.Advise(sink, out cookie);
                sink.m_dwCookie = cookie;
                sink.m_OnUploadBeginDelegate = value;
                m_aEventSinkHelpers.Add(sink);
            }
        }

        public void remove_OnUploadBegin(_IUploadEvents_OnUploadBeginEventHandler value)
        {
            lock (this)
            {
                // With no list, because nothing was added yet or everything was removed, the call
                // returns without effect.
                if (m_aEventSinkHelpers != null)
                {
                    int sinkCount = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < sinkCount; index++)
                    {
                        _IUploadEvents_SinkHelper sink = (_IUploadEvents_SinkHelper)m_aEventSinkHelpers[index];
                        // Sinks made by other add_ methods leave this field null and are skipped.
                        // For value h and list [x for OnUploadProgress, y for OnUploadBegin
                        // holding h], index 0 is skipped and index 1 is removed and unadvised.
                        if ((sink.m_OnUploadBeginDelegate != null) && (sink.m_OnUploadBeginDelegate.Equals(value)))
                        {
                            m_aEventSinkHelpers.RemoveAt(index);
                            m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                            // Because sinkCount was read before RemoveAt, the release happens
                            // exactly when the removed sink was the last one.
                            if (sinkCount == 1)
                            {
                                Marshal.ReleaseComObject(m_ConnectionPoint);
                                m_ConnectionPoint = null;
                                m_aEventSinkHelpers = null;
                            }
                            // Just the first equal handler is removed per call.
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same lazy Init, Advise and append steps as add_OnUploadBegin, storing the handler in
        /// m_OnUploadProgressDelegate.
        /// </summary>
        public void add_OnUploadProgress(_IUploadEvents_OnUploadProgressEventHandler value)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IUploadEvents_SinkHelper sink = new _IUploadEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sink, out cookie);
                sink.m_dwCookie = cookie;
                sink.m_OnUploadProgressDelegate = value;
                m_aEventSinkHelpers.Add(sink);
            }
        }

        /// <summary>
        /// Removes the first sink whose progress handler equals value; delegate Equals matches on
        /// target and method, not on delegate identity.
        /// </summary>
        public void remove_OnUploadProgress(_IUploadEvents_OnUploadProgressEventHandler value)
        {
            lock (this)
            {
                if (m_aEventSinkHelpers != null)
                {
                    int sinkCount = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < sinkCount; index++)
                    {
                        _IUploadEvents_SinkHelper sink = (_IUploadEvents_SinkHelper)m_aEventSinkHelpers[index];
                        if ((sink.m_OnUploadProgressDelegate != null) && (sink.m_OnUploadProgressDelegate.Equals(value)))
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
        /// The completion sink counts toward the shared list, so the connection point stays open
        /// while this handler is attached.
        /// </summary>
        public void add_OnUploadComplete(_IUploadEvents_OnUploadCompleteEventHandler value)
        {
            lock (this)
            {
                if (m_ConnectionPoint == null)
                {
                    Init();
                }
                _IUploadEvents_SinkHelper sink = new _IUploadEvents_SinkHelper();
                int cookie = 0;
                m_ConnectionPoint.Advise(sink, out cookie);
                sink.m_dwCookie = cookie;
                sink.m_OnUploadCompleteDelegate = value;
                m_aEventSinkHelpers.Add(sink);
            }
        }

        /// <summary>
        /// Removing the completion handler releases the connection point when it was the last sink,
        /// even if the other two events were never used.
        /// </summary>
        public void remove_OnUploadComplete(_IUploadEvents_OnUploadCompleteEventHandler value)
        {
            lock (this)
            {
                if (m_aEventSinkHelpers != null)
                {
                    int sinkCount = m_aEventSinkHelpers.Count;
                    for (int index = 0; index < sinkCount; index++)
                    {
                        _IUploadEvents_SinkHelper sink = (_IUploadEvents_SinkHelper)m_aEventSinkHelpers[index];
                        if ((sink.m_OnUploadCompleteDelegate != null) && (sink.m_OnUploadCompleteDelegate.Equals(value)))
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

        public _IUploadEvents_EventProvider(object container)
        {
            // The cast throws InvalidCastException when container lacks IConnectionPointContainer;
            // no connection point is looked up until the first add.
            m_ConnectionPointContainer = (IConnectionPointContainer)container;
        }

        public void Dispose()
        {
            // Runs Finalize directly, then GC.SuppressFinalize keeps the runtime from finalizing
            // this instance a second time.
            this.Finalize();
            GC.SuppressFinalize(this);
        }
    }
}
#pragma warning restore 1591
