/*
 * Bridges a COM connection point to .NET delegates. Each add_ call lazily finds one connection
 * point on the wrapped container, advises a new sink helper that carries the delegate, and stores
 * the helper and its cookie in a list. Each remove_ call unadvises and drops the first helper
 * whose delegate of that kind matches. If the list held only one helper, the connection point is
 * released and both fields go back to null, so the next add starts again through Init. All add and
 * remove calls lock on the provider instance.
 */
namespace PrileNor
{
    internal sealed partial class IMCClientEvents_EventProvider : IMCClientEvents_Event, System.IDisposable
    {
        /// <summary>
        /// The wrapper must implement IConnectionPointContainer, or this cast throws
        /// InvalidCastException before any event is wired.
        /// </summary>
        public IMCClientEvents_EventProvider(object RCWObject)
        {
            m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)RCWObject;
        }
        
        public void Dispose()
        {
            // Runs the class's Finalize cleanup now, then stops the runtime from calling it again
            // later.
            this.Finalize();
            System.GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Called only under the lock, and only when m_ConnectionPoint is null. It also replaces
        /// the helper list with an empty one.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint pCP = null;
            // These bytes form the interface ID of the outgoing event interface that the container
            // is asked for.
            System.Guid tmp_guid = new System.Guid(new byte[] {177, 125, 90, 109, 74, 4, 211, 17, 150, 82, 0, 192, 79, 131, 5, 172});
            // A failed lookup comes out as an exception through the calling add_ method, whose
            // finally still releases the lock.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref tmp_guid, out pCP);
            this.m_ConnectionPoint = (System.Runtime.InteropServices.ComTypes.IConnectionPoint)pCP;
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }
        
        public void add_ServerDataReady(IMCClientEvents_ServerDataReadyEventHandler eventDelegate)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                // Each subscription gets its own sink and cookie, even for a delegate already
                // added. Adding the same delegate twice advises twice and needs two removes.
                IMCClientEvents_SinkHelper SinkHelper = new IMCClientEvents_SinkHelper();
                int cookie = 0;
                // The helper is added to the list only after Advise returns the cookie that
                // Unadvise needs later, so a failed Advise leaves the list unchanged.
                this.m_ConnectionPoint.Advise(SinkHelper, out cookie);
                SinkHelper.m_dwCookie = cookie;
                SinkHelper.m_ServerDataReadyDelegate = eventDelegate;
                this.m_aEventSinkHelpers.Add(SinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        public void remove_ServerDataReady(IMCClientEvents_ServerDataReadyEventHandler eventDelegate)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    // eventCount is taken before removal, so eventCount <= 1 means the match was
                    // the last helper of either event kind. With [A, B], removing A keeps B and
                    // the connection point. With [A] alone, removing A also releases the
                    // connection point.
                    int eventCount = this.m_aEventSinkHelpers.Count;
                    int count = 0;
                    if (0 < eventCount)
                    {
                        do
                        {
                            IMCClientEvents_SinkHelper SinkHelper = (IMCClientEvents_SinkHelper)this.m_aEventSinkHelpers[count];
                            // Helpers registered for the other event have null here and are
                            // skipped.
                            if ((SinkHelper.m_ServerDataReadyDelegate != null) && SinkHelper.m_ServerDataReadyDelegate.Equals(eventDelegate))
                            {
                                // Only the first match is removed; the break follows right after,
                                // so the shifted indexes are never read.
                                this.m_aEventSinkHelpers.RemoveAt(count);
                                this.m_ConnectionPoint.Unadvise(SinkHelper.m_dwCookie);
                                if (eventCount <= 1)
                                {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            count = (count + 1);
                        }
                        while (count < eventCount);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Same flow as add_ServerDataReady, but the delegate goes into the helper's IMCServerReady
        /// field.
        /// </summary>
        public void add_IMCServerReady(IMCClientEvents_IMCServerReadyEventHandler eventDelegate)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                IMCClientEvents_SinkHelper SinkHelper = new IMCClientEvents_SinkHelper();
                int cookie = 0;
                this.m_ConnectionPoint.Advise(SinkHelper, out cookie);
                SinkHelper.m_dwCookie = cookie;
                SinkHelper.m_IMCServerReadyDelegate = eventDelegate;
                this.m_aEventSinkHelpers.Add(SinkHelper);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        
        /// <summary>
        /// Same flow as remove_ServerDataReady, matching on the IMCServerReady field instead.
        /// </summary>
        public void remove_IMCServerReady(IMCClientEvents_IMCServerReadyEventHandler eventDelegate)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int eventCount = this.m_aEventSinkHelpers.Count;
                    int count = 0;
                    if (0 < eventCount)
                    {
                        do
                        {
                            IMCClientEvents_SinkHelper SinkHelper = (IMCClientEvents_SinkHelper)this.m_aEventSinkHelpers[count];
                            if ((SinkHelper.m_IMCServerReadyDelegate != null) && SinkHelper.m_IMCServerReadyDelegate.Equals(eventDelegate))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(count);
                                this.m_ConnectionPoint.Unadvise(SinkHelper.m_dwCookie);
                                if (eventCount <= 1)
                                {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                break;
                            }
                            count = (count + 1);
                        }
                        while (count < eventCount);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
        /// <summary>
        /// Kept for the provider's lifetime, so Init can look the connection point up again after a
        /// full release.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Null until the first add and after the last removal. remove_ methods then do nothing.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// Null means not yet initialized or fully released, and add_ methods test it to decide
        /// whether to call Init.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
    }
}
