/*
 * Bridges a COM connection point to .NET handlers for a document click event. Each added handler
 * gets its own sink helper, registered with Advise, and the returned cookie is kept so remove can
 * later Unadvise it. The connection point is looked up on the first add and released when the last
 * handler is removed, so a later add looks it up again. Adds and removes lock on the instance, so
 * the sink list and the connection point always change together.
 */
using FuseNoahModule;
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;
namespace FuseNoahModule
{
    internal sealed partial class __NoahModuleDoc_EventProvider : __NoahModuleDoc_Event, IDisposable
    {
        /// <summary>
        /// Set once by the constructor from the object passed in; the cast throws there if the
        /// object lacks this interface.
        /// </summary>
        private IConnectionPointContainer m_ConnectionPointContainer;
        private ArrayList m_aEventSinkHelpers;
        private IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// Called by add, under its lock, whenever the connection point is null; it fetches the
        /// connection point and starts an empty sink list.
        /// </summary>
        private void Init()
        {
            IConnectionPoint result = null;
            // Interface ID of the event interface whose connection point is requested from the
            // container.
            Guid rIID = new Guid(new byte[]
			{
				43,
				3,
				222,
				100,
				152,
				155,
				158,
				71,
				164,
				93,
				20,
				60,
				104,
				146,
				157,
				152
			});
            this.m_ConnectionPointContainer.FindConnectionPoint(ref rIID, out result);
            this.m_ConnectionPoint = result;
            this.m_aEventSinkHelpers = new ArrayList();
        }
        public void add_DocumentClick(__NoahModuleDoc_DocumentClickEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                // One sink helper per handler, so adding the same handler twice makes two
                // advisories, each undone by its own remove call.
                __NoahModuleDoc_SinkHelper _NoahModuleDoc_SinkHelper = new __NoahModuleDoc_SinkHelper();
                int dwCookie = 0;
                this.m_ConnectionPoint.Advise(_NoahModuleDoc_SinkHelper, out dwCookie);
                // The cookie is stored with the sink because Unadvise in remove needs it.
                _NoahModuleDoc_SinkHelper.m_dwCookie = dwCookie;
                _NoahModuleDoc_SinkHelper.m_DocumentClickDelegate = handler;
                this.m_aEventSinkHelpers.Add(_NoahModuleDoc_SinkHelper);
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
        public void remove_DocumentClick(__NoahModuleDoc_DocumentClickEventHandler handler)
        {
            Monitor.Enter(this);
            try
            {
                if (this.m_aEventSinkHelpers != null)
                {
                    int count = this.m_aEventSinkHelpers.Count;
                    // count is read before removal, and the loop breaks right after RemoveAt, so
                    // the shifted indexes are never visited; only the first matching helper is
                    // removed.
                    for (int i = 0; i < count; i++)
                    {
                        __NoahModuleDoc_SinkHelper _NoahModuleDoc_SinkHelper = (__NoahModuleDoc_SinkHelper)this.m_aEventSinkHelpers[i];
                        if (_NoahModuleDoc_SinkHelper.m_DocumentClickDelegate != null && _NoahModuleDoc_SinkHelper.m_DocumentClickDelegate.Equals(handler))
                        {
                            this.m_aEventSinkHelpers.RemoveAt(i);
                            this.m_ConnectionPoint.Unadvise(_NoahModuleDoc_SinkHelper.m_dwCookie);
                            // A count of 1 means the list is now empty, so the connection point is
                            // released and both fields are nulled; the next add then runs Init
                            // again.
                            if (count == 1)
                            {
                                Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                this.m_ConnectionPoint = null;
                                this.m_aEventSinkHelpers = null;
                            }
                            break;
                        }
                    }
                }
            }
            finally
            {
                Monitor.Exit(this);
            }
        }
        /// <summary>
        /// No lookup happens here; the connection point is first requested when a handler is added.
        /// </summary>
        public __NoahModuleDoc_EventProvider(object container)
        {
            this.m_ConnectionPointContainer = (IConnectionPointContainer)container;
        }
        public void Dispose()
        {
            this.Finalize();
            GC.SuppressFinalize(this);
        }
    }
}
