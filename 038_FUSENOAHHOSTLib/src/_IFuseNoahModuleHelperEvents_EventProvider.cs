namespace FUSENOAHHOSTLib
{
    internal sealed partial class _IFuseNoahModuleHelperEvents_EventProvider
    {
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
                    foreach (_IFuseNoahModuleHelperEvents_SinkHelper sink in m_aEventSinkHelpers)
                    {
                        m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                    }
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(m_ConnectionPoint);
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
