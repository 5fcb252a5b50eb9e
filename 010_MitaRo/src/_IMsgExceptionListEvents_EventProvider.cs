/*
 * Keeps what is needed to attach handlers to a COM source's event interface: the source as
 * IConnectionPointContainer, the IConnectionPoint looked up from it, and an ArrayList of sink
 * helpers.
 */
#pragma warning disable 1591

namespace MitaRo
{
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Collections;


    internal sealed partial class _IMsgExceptionListEvents_EventProvider : _IMsgExceptionListEvents_Event, IDisposable
    {
        private IConnectionPointContainer m_ConnectionPointContainer;
        private ArrayList m_aEventSinkHelpers;
        private IConnectionPoint m_ConnectionPoint;

        private void Init()
        {
            IConnectionPoint tmpConnectionPoint = null;
            Guid tmpIID = new Guid(0x6FE1CFAA, 0x5739, 0x4E16, 0xB9, 0x44, 0xCA, 0x52, 0x29, 0x08, 0x49, 0x7B);
            m_ConnectionPointContainer.FindConnectionPoint(ref tmpIID, out tmpConnectionPoint);
            m_ConnectionPoint = (IConnectionPoint)tmpConnectionPoint;
            m_aEventSinkHelpers = new ArrayList();
        }

        public _IMsgExceptionListEvents_EventProvider(object container)
        {
            // The cast throws InvalidCastException if container does not expose
            // IConnectionPointContainer, so a wrong source fails here rather than at first use.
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
