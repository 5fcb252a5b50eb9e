/*
 * Holds the state used to hook handlers onto a COM source's outgoing interface: the source cast to
 * IConnectionPointContainer, the connection point found in it and a list of sink helpers, with
 * Init filling in the latter two.
 */
#pragma warning disable 1591

namespace MitaRo
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Collections;


    internal sealed partial class _IMsgExceptionEvents_EventProvider : _IMsgExceptionEvents_Event, IDisposable
    {
        private IConnectionPointContainer m_ConnectionPointContainer;
        private ArrayList m_aEventSinkHelpers;
        private IConnectionPoint m_ConnectionPoint;

        private void Init()
        {
            IConnectionPoint tmpConnectionPoint = null;
            // FindConnectionPoint looks up the point for the fixed interface id in tmpIID, and
            // Init also replaces the sink list with a new empty one.
            Guid tmpIID = new Guid(0xEEED571F, 0x0E18, 0x4B72, 0xAD, 0x41, 0x1C, 0x29, 0x87, 0xD1, 0x9F, 0x6D);
            m_ConnectionPointContainer.FindConnectionPoint(ref tmpIID, out tmpConnectionPoint);
            m_ConnectionPoint = (IConnectionPoint)tmpConnectionPoint;
            m_aEventSinkHelpers = new ArrayList();
        }

        public _IMsgExceptionEvents_EventProvider(object container)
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
