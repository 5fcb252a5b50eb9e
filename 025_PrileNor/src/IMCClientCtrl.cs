namespace PrileNor
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The IMC client control's coclass interface: its commands and its events.
    /// </summary>
    [ComImport, CoClass(typeof(IMCClientCtrlClass)), Guid("F5A29CB8-037C-11D3-9651-00C04F8305AC")]
    public interface IMCClientCtrl : IIMCClientCtrl, IMCClientEvents_Event
    {
    }

    /// <summary>
    /// The control's events (the IMCClientEvents source interface), which the runtime connects
    /// through <see cref="IMCClientEvents_EventProvider"/>.
    /// </summary>
    [ComEventInterface(typeof(IMCClientEvents), typeof(IMCClientEvents_EventProvider)), TypeLibType((short)16), ComVisible(false)]
    public interface IMCClientEvents_Event
    {
        event IMCClientEvents_ServerDataReadyEventHandler ServerDataReady;

        event IMCClientEvents_IMCServerReadyEventHandler IMCServerReady;
    }

    internal sealed partial class IMCClientEvents_EventProvider
    {
        event IMCClientEvents_ServerDataReadyEventHandler IMCClientEvents_Event.ServerDataReady
        {
            add { add_ServerDataReady(value); }
            remove { remove_ServerDataReady(value); }
        }

        event IMCClientEvents_IMCServerReadyEventHandler IMCClientEvents_Event.IMCServerReady
        {
            add { add_IMCServerReady(value); }
            remove { remove_IMCServerReady(value); }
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
                    foreach (IMCClientEvents_SinkHelper sink in m_aEventSinkHelpers)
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
