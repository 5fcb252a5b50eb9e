/*
 * Internal extension of IHciLayerEx that makes ConnectInProgress settable. It adds flags for
 * whether connecting and advertising use the white list, a flag for whether advertising is
 * running, a disposal check, direct registration of a connection, and a remote version read with
 * its own wait timeout.
 */
using System;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.HCI
{
    internal interface IHciLayerInternals : IHciLayerEx
    {
        bool ConnectInProgress { get; set; }
        bool ConnectUsesWhitelist { get; set; }

        bool AdvertisingIsRunning { get; set; }
        bool AdvertisingUsesWhitelist { get; set; }

        bool IsDisposed { get; }


        void InternalAddConnection(IConnection connection);

        ReadRemoteVersionInfoResponse ReadRemoteVersionInfoInternal(ConnectionHandle connectionHandle,
                                                                    TimeSpan? waitTimeout);
    }
}
