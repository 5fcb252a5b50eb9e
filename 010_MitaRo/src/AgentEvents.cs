namespace MitaRo
{
    using System.Collections;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;

    // The agent's event (source) interfaces, as their event providers advise them: each source
    // interface with the id its provider looks up, its managed event interface, delegates and sink
    // helper. OnUpdateNotification, OnFinishNotificationRetrieval and OnUploadBegin take no
    // parameters, and the upload's completion passes its result as a notification's download does.
    // No dispatch ids are given: the runtime numbers the methods in their order.

    /// <summary>
    /// The source interface of the agent coclass's update events.
    /// </summary>
    [ComImport, Guid("7A4F1125-2C4C-4F86-9F62-D5F1DC53CEF2"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IUpdateEvents
    {
        void OnDownloadBegin();
        void OnProgressChanged(int nBytes, int nPercent, string strTransferRate, string strTimeRemaining);
        void OnDownloadComplete(int nResultCode);
        void OnUpdateBegin();
        void OnUpdateComplete(int nReturnCode);
    }

    [ComEventInterface(typeof(_IUpdateEvents), typeof(_IUpdateEvents_EventProvider)), ComVisible(false)]
    public interface _IUpdateEvents_Event
    {
        event _IUpdateEvents_OnDownloadBeginEventHandler OnDownloadBegin;
        event _IUpdateEvents_OnProgressChangedEventHandler OnProgressChanged;
        event _IUpdateEvents_OnDownloadCompleteEventHandler OnDownloadComplete;
        event _IUpdateEvents_OnUpdateBeginEventHandler OnUpdateBegin;
        event _IUpdateEvents_OnUpdateCompleteEventHandler OnUpdateComplete;
    }

    [ComVisible(false)]
    public delegate void _IUpdateEvents_OnDownloadBeginEventHandler();

    [ComVisible(false)]
    public delegate void _IUpdateEvents_OnProgressChangedEventHandler(int nBytes, int nPercent, string strTransferRate, string strTimeRemaining);

    [ComVisible(false)]
    public delegate void _IUpdateEvents_OnDownloadCompleteEventHandler(int nResultCode);

    [ComVisible(false)]
    public delegate void _IUpdateEvents_OnUpdateBeginEventHandler();

    [ComVisible(false)]
    public delegate void _IUpdateEvents_OnUpdateCompleteEventHandler(int nReturnCode);

    [ClassInterface(ClassInterfaceType.None)]
    internal sealed class _IUpdateEvents_SinkHelper : EventSinkHelper, _IUpdateEvents
    {
        public _IUpdateEvents_OnDownloadBeginEventHandler m_OnDownloadBeginDelegate;
        public _IUpdateEvents_OnProgressChangedEventHandler m_OnProgressChangedDelegate;
        public _IUpdateEvents_OnDownloadCompleteEventHandler m_OnDownloadCompleteDelegate;
        public _IUpdateEvents_OnUpdateBeginEventHandler m_OnUpdateBeginDelegate;
        public _IUpdateEvents_OnUpdateCompleteEventHandler m_OnUpdateCompleteDelegate;

        public void OnDownloadBegin()
        {
            m_OnDownloadBeginDelegate?.Invoke();
        }

        public void OnProgressChanged(int nBytes, int nPercent, string strTransferRate, string strTimeRemaining)
        {
            m_OnProgressChangedDelegate?.Invoke(nBytes, nPercent, strTransferRate, strTimeRemaining);
        }

        public void OnDownloadComplete(int nResultCode)
        {
            m_OnDownloadCompleteDelegate?.Invoke(nResultCode);
        }

        public void OnUpdateBegin()
        {
            m_OnUpdateBeginDelegate?.Invoke();
        }

        public void OnUpdateComplete(int nReturnCode)
        {
            m_OnUpdateCompleteDelegate?.Invoke(nReturnCode);
        }
    }

    internal sealed partial class _IUpdateEvents_EventProvider
    {
        private new void Finalize()
        {
            EventSinkHelper.Disconnect(this, ref m_ConnectionPoint, ref m_aEventSinkHelpers);
        }
    }

    /// <summary>
    /// The source interface of the second agent coclass's update events.
    /// </summary>
    [ComImport, Guid("78E984F4-BDBC-43E0-80E4-E7C63E6BCC17"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IUpdateEventsEx
    {
        void OnDownloadBegin();
        void OnProgressChanged(int nBytes, int nPercent, string strTransferRate, string strTimeRemaining);
        void OnDownloadComplete(int nResultCode);
        void OnUpdateBegin();
        void OnUpdateComplete(int nReturnCode);
        void OnUpdateNotification();
    }

    [ComEventInterface(typeof(_IUpdateEventsEx), typeof(_IUpdateEventsEx_EventProvider)), ComVisible(false)]
    public interface _IUpdateEventsEx_Event
    {
        event _IUpdateEventsEx_OnDownloadBeginEventHandler OnDownloadBegin;
        event _IUpdateEventsEx_OnProgressChangedEventHandler OnProgressChanged;
        event _IUpdateEventsEx_OnDownloadCompleteEventHandler OnDownloadComplete;
        event _IUpdateEventsEx_OnUpdateBeginEventHandler OnUpdateBegin;
        event _IUpdateEventsEx_OnUpdateCompleteEventHandler OnUpdateComplete;
        event _IUpdateEventsEx_OnUpdateNotificationEventHandler OnUpdateNotification;
    }

    [ComVisible(false)]
    public delegate void _IUpdateEventsEx_OnDownloadBeginEventHandler();

    [ComVisible(false)]
    public delegate void _IUpdateEventsEx_OnProgressChangedEventHandler(int nBytes, int nPercent, string strTransferRate, string strTimeRemaining);

    [ComVisible(false)]
    public delegate void _IUpdateEventsEx_OnDownloadCompleteEventHandler(int nResultCode);

    [ComVisible(false)]
    public delegate void _IUpdateEventsEx_OnUpdateBeginEventHandler();

    [ComVisible(false)]
    public delegate void _IUpdateEventsEx_OnUpdateCompleteEventHandler(int nReturnCode);

    [ComVisible(false)]
    public delegate void _IUpdateEventsEx_OnUpdateNotificationEventHandler();

    [ClassInterface(ClassInterfaceType.None)]
    internal sealed class _IUpdateEventsEx_SinkHelper : EventSinkHelper, _IUpdateEventsEx
    {
        public _IUpdateEventsEx_OnDownloadBeginEventHandler m_OnDownloadBeginDelegate;
        public _IUpdateEventsEx_OnProgressChangedEventHandler m_OnProgressChangedDelegate;
        public _IUpdateEventsEx_OnDownloadCompleteEventHandler m_OnDownloadCompleteDelegate;
        public _IUpdateEventsEx_OnUpdateBeginEventHandler m_OnUpdateBeginDelegate;
        public _IUpdateEventsEx_OnUpdateCompleteEventHandler m_OnUpdateCompleteDelegate;
        public _IUpdateEventsEx_OnUpdateNotificationEventHandler m_OnUpdateNotificationDelegate;

        public void OnDownloadBegin()
        {
            m_OnDownloadBeginDelegate?.Invoke();
        }

        public void OnProgressChanged(int nBytes, int nPercent, string strTransferRate, string strTimeRemaining)
        {
            m_OnProgressChangedDelegate?.Invoke(nBytes, nPercent, strTransferRate, strTimeRemaining);
        }

        public void OnDownloadComplete(int nResultCode)
        {
            m_OnDownloadCompleteDelegate?.Invoke(nResultCode);
        }

        public void OnUpdateBegin()
        {
            m_OnUpdateBeginDelegate?.Invoke();
        }

        public void OnUpdateComplete(int nReturnCode)
        {
            m_OnUpdateCompleteDelegate?.Invoke(nReturnCode);
        }

        public void OnUpdateNotification()
        {
            m_OnUpdateNotificationDelegate?.Invoke();
        }
    }

    internal sealed partial class _IUpdateEventsEx_EventProvider
    {
        private new void Finalize()
        {
            EventSinkHelper.Disconnect(this, ref m_ConnectionPoint, ref m_aEventSinkHelpers);
        }
    }

    /// <summary>
    /// The source interface of a notification's download and update events.
    /// </summary>
    [ComImport, Guid("B290D20E-B6EB-4824-A390-97DF8A7541EF"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _INotificationEvents6
    {
        void OnDownloadBegin();
        void OnProgressChanged(int nBytes, int nPercent, string strTransferRate, string strTimeRemaining);
        void OnDownloadComplete(int nResultCode);
        void OnUpdateBegin();
        void OnUpdateComplete(int nReturnCode);
    }

    [ComEventInterface(typeof(_INotificationEvents6), typeof(_INotificationEvents6_EventProvider)), ComVisible(false)]
    public interface _INotificationEvents6_Event
    {
        event _INotificationEvents6_OnDownloadBeginEventHandler OnDownloadBegin;
        event _INotificationEvents6_OnProgressChangedEventHandler OnProgressChanged;
        event _INotificationEvents6_OnDownloadCompleteEventHandler OnDownloadComplete;
        event _INotificationEvents6_OnUpdateBeginEventHandler OnUpdateBegin;
        event _INotificationEvents6_OnUpdateCompleteEventHandler OnUpdateComplete;
    }

    [ComVisible(false)]
    public delegate void _INotificationEvents6_OnDownloadBeginEventHandler();

    [ComVisible(false)]
    public delegate void _INotificationEvents6_OnProgressChangedEventHandler(int nBytes, int nPercent, string strTransferRate, string strTimeRemaining);

    [ComVisible(false)]
    public delegate void _INotificationEvents6_OnDownloadCompleteEventHandler(int nResultCode);

    [ComVisible(false)]
    public delegate void _INotificationEvents6_OnUpdateBeginEventHandler();

    [ComVisible(false)]
    public delegate void _INotificationEvents6_OnUpdateCompleteEventHandler(int nReturnCode);

    [ClassInterface(ClassInterfaceType.None)]
    internal sealed class _INotificationEvents6_SinkHelper : EventSinkHelper, _INotificationEvents6
    {
        public _INotificationEvents6_OnDownloadBeginEventHandler m_OnDownloadBeginDelegate;
        public _INotificationEvents6_OnProgressChangedEventHandler m_OnProgressChangedDelegate;
        public _INotificationEvents6_OnDownloadCompleteEventHandler m_OnDownloadCompleteDelegate;
        public _INotificationEvents6_OnUpdateBeginEventHandler m_OnUpdateBeginDelegate;
        public _INotificationEvents6_OnUpdateCompleteEventHandler m_OnUpdateCompleteDelegate;

        public void OnDownloadBegin()
        {
            m_OnDownloadBeginDelegate?.Invoke();
        }

        public void OnProgressChanged(int nBytes, int nPercent, string strTransferRate, string strTimeRemaining)
        {
            m_OnProgressChangedDelegate?.Invoke(nBytes, nPercent, strTransferRate, strTimeRemaining);
        }

        public void OnDownloadComplete(int nResultCode)
        {
            m_OnDownloadCompleteDelegate?.Invoke(nResultCode);
        }

        public void OnUpdateBegin()
        {
            m_OnUpdateBeginDelegate?.Invoke();
        }

        public void OnUpdateComplete(int nReturnCode)
        {
            m_OnUpdateCompleteDelegate?.Invoke(nReturnCode);
        }
    }

    internal sealed partial class _INotificationEvents6_EventProvider
    {
        event _INotificationEvents6_OnDownloadBeginEventHandler _INotificationEvents6_Event.OnDownloadBegin
        {
            add { add_OnDownloadBegin(value); }
            remove { remove_OnDownloadBegin(value); }
        }

        event _INotificationEvents6_OnProgressChangedEventHandler _INotificationEvents6_Event.OnProgressChanged
        {
            add { add_OnProgressChanged(value); }
            remove { remove_OnProgressChanged(value); }
        }

        event _INotificationEvents6_OnDownloadCompleteEventHandler _INotificationEvents6_Event.OnDownloadComplete
        {
            add { add_OnDownloadComplete(value); }
            remove { remove_OnDownloadComplete(value); }
        }

        event _INotificationEvents6_OnUpdateBeginEventHandler _INotificationEvents6_Event.OnUpdateBegin
        {
            add { add_OnUpdateBegin(value); }
            remove { remove_OnUpdateBegin(value); }
        }

        event _INotificationEvents6_OnUpdateCompleteEventHandler _INotificationEvents6_Event.OnUpdateComplete
        {
            add { add_OnUpdateComplete(value); }
            remove { remove_OnUpdateComplete(value); }
        }

        private new void Finalize()
        {
            EventSinkHelper.Disconnect(this, ref m_ConnectionPoint, ref m_aEventSinkHelpers);
        }
    }

    /// <summary>
    /// The source interface of the agent's end of a notification retrieval.
    /// </summary>
    [ComImport, Guid("87BAEF32-0C38-410B-A043-865B5E7B879B"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IUSAgentEventsEx
    {
        void OnFinishNotificationRetrieval();
    }

    [ComEventInterface(typeof(_IUSAgentEventsEx), typeof(_IUSAgentEventsEx_EventProvider)), ComVisible(false)]
    public interface _IUSAgentEventsEx_Event
    {
        event _IUSAgentEventsEx_OnFinishNotificationRetrievalEventHandler OnFinishNotificationRetrieval;
    }

    [ComVisible(false)]
    public delegate void _IUSAgentEventsEx_OnFinishNotificationRetrievalEventHandler();

    [ClassInterface(ClassInterfaceType.None)]
    internal sealed class _IUSAgentEventsEx_SinkHelper : EventSinkHelper, _IUSAgentEventsEx
    {
        public _IUSAgentEventsEx_OnFinishNotificationRetrievalEventHandler m_OnFinishNotificationRetrievalDelegate;

        public void OnFinishNotificationRetrieval()
        {
            m_OnFinishNotificationRetrievalDelegate?.Invoke();
        }
    }

    internal sealed partial class _IUSAgentEventsEx_EventProvider
    {
        event _IUSAgentEventsEx_OnFinishNotificationRetrievalEventHandler _IUSAgentEventsEx_Event.OnFinishNotificationRetrieval
        {
            add { add_OnFinishNotificationRetrieval(value); }
            remove { remove_OnFinishNotificationRetrieval(value); }
        }

        private new void Finalize()
        {
            EventSinkHelper.Disconnect(this, ref m_ConnectionPoint, ref m_aEventSinkHelpers);
        }
    }

    /// <summary>
    /// The source interface of a profile upload's events.
    /// </summary>
    [ComImport, Guid("BF38D663-EBA3-41C5-8E74-0C3385A684B5"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IUploadEvents
    {
        void OnUploadBegin();
        void OnUploadProgress(int nBytes, int nPercent, int TotalBytes);
        void OnUploadComplete(int nResultCode);
    }

    [ComEventInterface(typeof(_IUploadEvents), typeof(_IUploadEvents_EventProvider)), ComVisible(false)]
    public interface _IUploadEvents_Event
    {
        event _IUploadEvents_OnUploadBeginEventHandler OnUploadBegin;
        event _IUploadEvents_OnUploadProgressEventHandler OnUploadProgress;
        event _IUploadEvents_OnUploadCompleteEventHandler OnUploadComplete;
    }

    [ComVisible(false)]
    public delegate void _IUploadEvents_OnUploadBeginEventHandler();

    [ComVisible(false)]
    public delegate void _IUploadEvents_OnUploadCompleteEventHandler(int nResultCode);

    [ClassInterface(ClassInterfaceType.None)]
    internal sealed class _IUploadEvents_SinkHelper : EventSinkHelper, _IUploadEvents
    {
        public _IUploadEvents_OnUploadBeginEventHandler m_OnUploadBeginDelegate;
        public _IUploadEvents_OnUploadProgressEventHandler m_OnUploadProgressDelegate;
        public _IUploadEvents_OnUploadCompleteEventHandler m_OnUploadCompleteDelegate;

        public void OnUploadBegin()
        {
            m_OnUploadBeginDelegate?.Invoke();
        }

        public void OnUploadProgress(int nBytes, int nPercent, int TotalBytes)
        {
            m_OnUploadProgressDelegate?.Invoke(nBytes, nPercent, TotalBytes);
        }

        public void OnUploadComplete(int nResultCode)
        {
            m_OnUploadCompleteDelegate?.Invoke(nResultCode);
        }
    }

    internal sealed partial class _IUploadEvents_EventProvider
    {
        event _IUploadEvents_OnUploadBeginEventHandler _IUploadEvents_Event.OnUploadBegin
        {
            add { add_OnUploadBegin(value); }
            remove { remove_OnUploadBegin(value); }
        }

        event _IUploadEvents_OnUploadProgressEventHandler _IUploadEvents_Event.OnUploadProgress
        {
            add { add_OnUploadProgress(value); }
            remove { remove_OnUploadProgress(value); }
        }

        event _IUploadEvents_OnUploadCompleteEventHandler _IUploadEvents_Event.OnUploadComplete
        {
            add { add_OnUploadComplete(value); }
            remove { remove_OnUploadComplete(value); }
        }

        private new void Finalize()
        {
            EventSinkHelper.Disconnect(this, ref m_ConnectionPoint, ref m_aEventSinkHelpers);
        }
    }

    // The product, product-list and message-exception events: no file names one.

    [ComVisible(false)]
    public interface _IProductEvents_Event
    {
    }

    internal sealed partial class _IProductEvents_EventProvider
    {
        private new void Finalize()
        {
            EventSinkHelper.Disconnect(this, ref m_ConnectionPoint, ref m_aEventSinkHelpers);
        }
    }

    [ComVisible(false)]
    public interface _IProductListEvents_Event
    {
    }

    internal sealed partial class _IProductListEvents_EventProvider
    {
        private new void Finalize()
        {
            EventSinkHelper.Disconnect(this, ref m_ConnectionPoint, ref m_aEventSinkHelpers);
        }
    }

    [ComVisible(false)]
    public interface _IMsgExceptionEvents_Event
    {
    }

    internal sealed partial class _IMsgExceptionEvents_EventProvider
    {
        private new void Finalize()
        {
            EventSinkHelper.Disconnect(this, ref m_ConnectionPoint, ref m_aEventSinkHelpers);
        }
    }

    [ComVisible(false)]
    public interface _IMsgExceptionListEvents_Event
    {
    }

    internal sealed partial class _IMsgExceptionListEvents_EventProvider
    {
        private new void Finalize()
        {
            EventSinkHelper.Disconnect(this, ref m_ConnectionPoint, ref m_aEventSinkHelpers);
        }
    }

    /// <summary>
    /// A sink advised to an event source, with the cookie that unadvises it.
    /// </summary>
    internal abstract class EventSinkHelper
    {
        public int m_dwCookie;

        /// <summary>
        /// An event provider's finalization: unadvises every sink still advised and releases the
        /// connection point.
        /// </summary>
        internal static void Disconnect(object provider, ref IConnectionPoint connectionPoint, ref ArrayList sinks)
        {
            lock (provider)
            {
                if (connectionPoint != null)
                {
                    foreach (EventSinkHelper sink in sinks)
                    {
                        connectionPoint.Unadvise(sink.m_dwCookie);
                    }
                    Marshal.ReleaseComObject(connectionPoint);
                    connectionPoint = null;
                    sinks = null;
                }
            }
        }
    }
}
