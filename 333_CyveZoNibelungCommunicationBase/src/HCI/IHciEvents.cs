/*
 * Declares a disposable hub of HCI event notifications: disconnections, connection updates,
 * advertising reports, hardware errors, buffer overflows, data echo, data length changes,
 * encryption changes, key refreshes and authenticated payload timeouts.
 */
using System;
using CyveZo.Nibelung.Communication.Base.HCI.Events;

namespace CyveZo.Nibelung.Communication.Base.HCI
{
    public interface IHciEvents : IDisposable
    {
        void ClearAll();
        event EventHandler<DisconnectEventArgs>                 OnDisconnect;
        event EventHandler<ConnectionUpdateEventArgs>           OnConnectionUpdate;
        /// <summary>
        /// Unlike IHciController, this interface holds no ConnectionHandle, so its events are not
        /// tied to one connection here.
        /// </summary>
        event EventHandler<AdvertisingReportEventArgs>          OnReceivingAdvertisingReports;
        event EventHandler<HardwareErrorEventArgs>              OnHardwareError;
        event EventHandler<DataBufferOverflowEventArgs>         OnDataBufferOverflow;
        event EventHandler<DataEchoEventArgs>                   OnDataEcho;
        event EventHandler<LeDataLengthChangeEventArgs>         OnLeDataLengthChange;
        event EventHandler<EncryptionChangedEventArgs>          OnEncryptionChanged;
        event EventHandler<EncryptionKeyRefreshCompleteEventArgs> OnEncryptionKeyRefreshComplete;
        event EventHandler<AuthenticatedPayloadTimeoutExpiredEventArgs> OnAuthenticatedPayloadTimeoutExpired;
    }
}
