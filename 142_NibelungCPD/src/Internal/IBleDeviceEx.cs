/*
 * Extends IBleDevice with members hidden from editor completion: lookup by type, the connection
 * handle, marking USB as disconnected or connected, applying channel settings, a raw MTU exchange,
 * and a disconnect that carries a reason byte.
 */
using System.ComponentModel;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using Nibelung.CPD.Device;

namespace Nibelung.CPD.Internal
{
    public interface IBleDeviceEx : IBleDevice
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        T GetByType<T>() where T : class;

        [EditorBrowsable(EditorBrowsableState.Never)]
        ConnectionHandle ConnectionHandle { get; }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        void MarkUsbDisconnected();

        [EditorBrowsable(EditorBrowsableState.Never)]
        void MarkUsbConnected();
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        void SetCoCSettings(ConnectionOrientedChannelSettings settings);

        /// <summary>
        /// Unlike NegotiateMTU, the caller chooses the requested size.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        int ExchangeMtuRequest(ushort requestedMtuSize);

        [EditorBrowsable(EditorBrowsableState.Never)]
        void Disconnect(byte reason);
    }
}
