/*
 * Declares the per-connection HCI operations: disconnecting, updating connection parameters,
 * reading transmit power, RSSI, remote version, features and channel map, starting encryption and
 * setting data length. Each call returns a typed response object, and parameter updates are also
 * raised through an event.
 */
using System;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.Communication.Base.HCI {

    /// <summary>
    /// This interface manages Low Energy connections as well as
    /// some 'Default' commands.
    /// </summary>
    public interface IHciController : IController, IDisposable {
        ConnectionHandle ConnectionHandle { get; }
        /// <summary>
        /// Takes the HCI error code to send as the reason, plus a flag named waitForDisconnect.
        /// </summary>
        DisconnectionResponse Disconnect(HciErrorCode reason, bool waitForDisconnect );

        event EventHandler<ConnectionUpdatedEventArgs> OnConnectionParametersUpdated;
        LeConnectionUpdateResponse
            LeConnectionUpdate( ushort connIntervalMin,
                                ushort connIntervalMax,
                                ushort connLatency,
                                ushort supervisionTimeout,
                                ushort minCeLength,
                                ushort maxCeLength);

        ReadTransmitPowerLevelResponse ReadTransmitPowerLevel( TransmitPowerLevelType type );
        ReadRSSIResponse ReadRSSI( );
        ReadRemoteVersionInfoResponse ReadRemoteVersionInfo();
        LeReadRemoteUserFeaturesResponse LeReadRemoteUsedFeatures();
        /// <summary>
        /// LeStartEncryption returns a CommandStatusResponse; the WaitForResponse variant takes the
        /// same random number, diversifier and ltk but returns a StartEncryptionResult instead.
        /// </summary>
        CommandStatusResponse LeStartEncryption(byte[] randomNumber, ushort encryptedDiversifier, byte[] ltk);
        StartEncryptionResult LeStartEncryptionWaitForResponse(byte[] randomNumber, ushort encryptedDiversifier, byte[] ltk);
        LeReadChannelMapResponse LeReadChannelMap();
        LeSetDataLengthResponse SetDataLength(ushort txOctets, ushort txTime);
    }
}
