using System.Runtime.InteropServices;

namespace FuseNoahModule
{
    /// <summary>
    /// The module document's events (the __NoahModuleDoc source interface), which the runtime
    /// connects through <see cref="__NoahModuleDoc_EventProvider"/>.
    /// </summary>
    [ComEventInterface(typeof(__NoahModuleDoc), typeof(__NoahModuleDoc_EventProvider)), TypeLibType((short)16), ComVisible(false)]
    public interface __NoahModuleDoc_Event
    {
        event __NoahModuleDoc_DocumentClickEventHandler DocumentClick;
    }

    internal sealed partial class __NoahModuleDoc_EventProvider
    {
        event __NoahModuleDoc_DocumentClickEventHandler __NoahModuleDoc_Event.DocumentClick
        {
            add { add_DocumentClick(value); }
            remove { remove_DocumentClick(value); }
        }

        /// <summary>
        /// Disconnects every sink still advised and releases the connection point.
        /// </summary>
        private new void Finalize()
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                if (m_ConnectionPoint != null)
                {
                    foreach (__NoahModuleDoc_SinkHelper sink in m_aEventSinkHelpers)
                    {
                        m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                    }
                    Marshal.ReleaseComObject(m_ConnectionPoint);
                    m_ConnectionPoint = null;
                    m_aEventSinkHelpers = null;
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
    }
}
