using Nibelung.CPD;
using Nibelung.Domain;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Advertising;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.HCI.Domain;
using System;
using System.Collections.Generic;
using CyveZo.Nibelung.HCI.Manager;

namespace CyveZo.Nibelung.HCI
{
    /// <summary>
    /// Public command surface of the HCI layer. Most methods send one controller command and return
    /// its response.
    /// </summary>
    public interface IHciLayer
    {
        /// <summary>
        /// Raised for one removed connection. OnResetAllConnections covers the case where every
        /// connection is dropped together.
        /// </summary>
        event EventHandler<ConnectionRemovedEventArgs> OnConnectionRemoved;
        event EventHandler OnResetAllConnections;

        /// <summary>
        /// Indicate if the reader is running or not
        /// </summary>
        bool IsReaderRunning { get; }

        /// <summary>
        /// Indicates if an Hci-LeCreateConnection command is currently ongoing
        /// </summary>
        bool ConnectInProgress { get; }

        /// <summary>
        /// Maximum data packet length supported for ACL on private devices.
        /// For public devices this parameter must be ignored.
        /// </summary>
        int AclDataPacketLength { get; }

        /// <summary>
        /// Maximum number of data packets that can be buffered for ACL on private devices.
        /// For public devices this parameter must be ignored
        /// </summary>
        int AclTotalDataPackets { get; }

        /// <summary>
        /// Indicates whether scanning is running or not
        /// </summary>
        bool ScanIsRunning { get; }

        /// <summary>
        /// Indicates whether the address resolution is enabled
        /// </summary>
        bool AddressResolutionEnabled { get; }

        IHciEvents HciEvents { get; }

        /// <summary>
        /// Number of open hci connections (signaled or not)
        /// </summary>
        int NumberOfOpenConnections { get; }

        /// <summary>
        /// Tells whether a handle belongs to a connection this layer knows about.
        /// </summary>
        bool IsKnownConnectionHandle(ConnectionHandle connectionHandle);

        /// <summary>
        /// Start reading HID data. 
        /// Note: The reader is automatically started on communicator initialization.
        /// </summary>
        void StartReader();

        /// <summary>
        /// Stop reading HID data.
        /// Note: The reader is automatically stopped on communicator disposal.
        /// </summary>
        /// <returns>True if the reader was running and is now stopped; otherwise false.</returns>
        bool StopReader();

        /// <summary>
        /// GetConnection and TryGetConnection both look up a connection by handle. The Try form is
        /// the one to use when the handle may be unknown.
        /// </summary>
        IConnection GetConnection(ConnectionHandle connectionHandle);
        IConnection TryGetConnection(ConnectionHandle connectionHandle);

        /// <summary>
        /// Prepares the layer for use. The returned flag reports whether that succeeded.
        /// </summary>
        bool Initialize();

        /// <summary>
        /// Used to create a connection with a specific peer device.
        /// </summary>
        /// <param name="leScanInterval">
        /// Scan Interval is recommended to be initialized as 9600 (0x60) for BLE.
        /// This value defines how often the device will look for connections with other
        /// devices by scanning its channels.
        /// </param>
        /// <param name="leScanWindow">
        /// Scan Window defines the time interval of each scan.
        /// Recommended value = 4800 (0x30)
        ///
        /// Please consult Table 2.6 from the bluetooth specs for additional help in setting
        /// the right values for Scan Interval and Window.
        /// </param>
        /// <param name="initiatorFilterPolicy">
        /// The Initiator Filter Policy is used to determine whether or not a White Device List is used
        ///
        /// A White Device List is internally kept as a cache on the controller and recordes all Bluetooth
        /// MAC addresses approved for connection.
        /// </param>
        /// <param name="peerAddress">The address of the device will be connecting to</param>
        /// <param name="ownAddressType">What type of own address to use (Public or StaticRandom)</param>
        /// <param name="connIntervalMin">
        /// Settings range from 6 (0x06) to 0xC80.
        /// It defines minimum length of a En-Connection event.
        /// One En-Connection event can contain multiple data channel events.
        ///
        /// It is recommended to use the minimum allowed value if connection requirements
        /// are to be as permissive as possible.
        /// </param>
        /// <param name="connIntervalMax">
        /// Defines maximum length of a Connection event.
        /// The value range for this parameter is the same as Conn Interval Min.
        /// </param>
        /// <param name="connLatency">
        /// Values range from 0x0000 to 0x01F3.
        /// Defines how many Connection events can be skipped if the controller has no data to send.
        ///
        /// Note: The Connection Interval Min should be equal or larger than
        /// Connection Interval Max and Connection Latency should be chosen that the
        /// condition (Conn Interval max * (Conn Latency + 1) * 2) <= Supervision Timeout * 8
        /// </param>
        /// <param name="supervisionTimeout">
        /// The value of this parameter ranges from 0x000A (100 ms) to 0x0C80 (32s).
        /// It defines maximum length between using or syncing link before terminating it.
        /// </param>
        /// <param name="minCeLength">
        /// Used to indicate minimum length between two successive BLE transmission
        /// or reception in System ticks.
        ///
        /// Values from 0x0000 to 0xFFFF are allowed. However in order to have equal
        /// sharing opportunity between BLE and peers that are using the shared RF antenna
        /// it is recommended that this value be set to the lowest possible value - 0x0001 (0,625ms)
        /// </param>
        /// <param name="maxCeLength">
        /// Used to indicate maximum length between two successive BLE transmissions or receptions in
        /// System ticks.
        ///
        /// Sending packages at long intervals can be chosen to use as much of the
        /// allowed time as possible and leave only small gaps between packets and negotiations.
        /// </param>
        /// <param name="connectionPrepare">
        /// Can be used to setup attributes on the yet-to-be-opened connection
        /// </param>
        /// <returns>Whether the call to le create was a success or not</returns>
        CreateConnectionResponse LeCreateConnection(ushort leScanInterval,
                                                      ushort leScanWindow,
                                                      ConnectFilterPolicy initiatorFilterPolicy,
                                                      Address peerAddress,
                                                      OwnAddressType ownAddressType,
                                                      ushort connIntervalMin,
                                                      ushort connIntervalMax,
                                                      ushort connLatency,
                                                      ushort supervisionTimeout,
                                                      ushort minCeLength,
                                                      ushort maxCeLength,
                                                      CreateConnectionFlags createConnectionFlags = CreateConnectionFlags.NegotiateAttMtuSize,
                                                      ConnectionPrepare connectionPrepare = null);

        /// <summary>
        /// Same operation as the long overload, with the arguments grouped in one object.
        /// </summary>
        CreateConnectionResponse LeCreateConnection(CreateConnectionParameters parameters);

        /// <summary>
        /// Used after a connection has already been established.
        /// Used to update the connection parameters.
        /// 
        /// Controller returns either:
        /// * Connection Complete event if Connection Update was initiated while currently there is no open connection.
        /// * HCI_LE_Connection_Update_Complete event upon failure or success for Connection Update procedure.
        /// </summary>
        LeConnectionUpdateResponse LeConnectionUpdate(ConnectionHandle connectionHandle,
                                                      ushort connIntervalMin,
                                                      ushort connIntervalMax,
                                                      ushort connLatency,
                                                      ushort supervisionTimeout,
                                                      ushort minCeLength,
                                                      ushort maxCeLength);

        /// <summary>
        /// Used to terminate an existing connection.
        /// When link layer is terminated a Disconnection Complete event is received
        /// </summary>
        /// <param name="connectionHandle">The connection to disconnect</param>
        /// <param name="reason">The reason for disconnecting</param>
        /// <param name="waitForDisconnect">Wait for the disconnect complete event or not</param>
        DisconnectionResponse Disconnect(ConnectionHandle connectionHandle,
                                         HciErrorCode reason,
                                         bool waitForDisconnect);

        /// <summary>
        /// Use this to cancel a pending BLE connection,
        /// where the pending LeCreateConnection gets interupped
        /// with an disconnect complete event so resources gets released
        /// </summary>
        void CancelPendingConnect();

        /// <summary>
        /// Resets the lower layers
        /// </summary>
        /// <returns>The result of the reset operation</returns>
        HciStatusResponse Reset();

        /// <summary>
        /// Resets the lower layers, between CSR and QCA there are some diffrences to be
        /// aware of.
        /// </summary>
        HciStatusResponse StandardReset();

        /// <summary>
        /// Resets the lower-layers with extended/quirky handling which is used for initial
        /// 
        /// QCA-Hw integration with CPD.
        /// 
        /// QCAs loaded BD-addr has LAP = 0xFF which means that no inquiry access code is correct.
        /// 
        /// In HCI-UART mode the number of APP may exceed the hw-capability.  The HCI-layers then
        /// decides not to collect any more data from the compression in order not tor exceed capability.
        /// </summary>
        HciStatusResponse ExtendedReset();

        /// <summary>
        /// Used to set Bluetooth device scanning parameters
        /// </summary>
        /// <param name="leScanType">
        /// Scan type. Valid choices are:
        /// * ScanType.PassiveScanning = 0, or
        /// * ScanType.ActiveScanning = 1
        ///
        /// Passive scanning means that the controller only processes incoming advertisements, but does not send out
        /// scan requests. Thus it is exclusively listening to responses coming from peer devices.
        ///
        /// Active scanning means that the controller will send out scan requests and process all incoming advertisements.
        /// </param>
        /// <param name="leScanInterval">
        /// Scan Interval is recommended to be initialized as 9600 (0x60) for BLE.
        /// This value defines how often the device will look for connections with other
        /// devices by scanning its channels.
        /// </param>
        /// <param name="leScanWindow">
        /// Scan Window defines the time interval of each scan.
        /// Recommended value = 4800 (0x30)
        ///
        /// Please consult Table 2.6 from the bluetooth specs for additional help in setting
        /// the right values for Scan Interval and Window.
        /// </param>
        /// <param name="ownAddressType">What type of own address to use (Public or StaticRandom)</param>
        /// <param name="scanningFilterPolicy">Filter policy to use while scanning</param>
        /// <returns>The result of the HciSetScanParameters operation</returns>
        HciStatusResponse LeSetScanParameters(ScanType leScanType,
                                                 ushort leScanInterval,
                                                 ushort leScanWindow,
                                                 OwnAddressType ownAddressType,
                                                 FilterPolicy scanningFilterPolicy);

        /// <summary>
        /// Used to start/stop active scanning on the controller
        /// </summary>
        /// <param name="enable">Set to true to enable scanning on controller and false to disable</param>
        /// <param name="duplicateFiltering">
        /// Set to true to enable duplicate filtering.
        /// This filtering is used to reduce the number of advertisements which gets forwarded to the host.
        /// When set to true only one advertisement per peer address is sent to the host during the scanning.
        /// When set to false hos will get all incomming advertisements and scan responses
        /// </param>
        /// <returns>The result of the "Set scan enable" operation</returns>
        HciStatusResponse LeSetScanEnable(bool enable,
                                             bool duplicateFiltering);

        /// <summary>
        /// Used to load the scan response PDU used in advertisement packet response to active scanner
        /// </summary>
        /// <param name="scanResponseData">The scan response data</param>
        /// <returns>The result of the "Set scan response data" operation</returns>
        HciStatusResponse LeSetScanResponseData(byte[] scanResponseData);

        /// <summary>
        /// Used for starting a test where the DUT generates test reference packets at a fixed interval.
        /// The IUT shall disable Bluetooth radio transmitter upon receiving the fixed carrier test mode.
        /// LE Test End command can be used to stop any test and report the number of packets transmitted.
        /// </summary>
        /// <param name="txChannel">Channel_Number for BLE only (N = (F-2402)/2)</param>
        /// <param name="lengthOfTestData">
        /// Length in bytes of payload data in each packet
        /// Range: 0x25 (37) to 0xFF (255)
        /// </param>
        /// <param name="packetPayload">Type of packet payload</param>
        /// <returns>The result of the transmitter test</returns>
        HciStatusResponse LeTransmitterTest(byte txChannel,
                                               byte lengthOfTestData,
                                               PacketPayload packetPayload);

        /// <summary>
        /// Used for starting a test where the DUT receives test reference packets at a fixed interval.
        /// The tester generates the test reference packets.
        /// The IUT shall count all the received packets that use the correct access code.
        /// The Number of packets received may be requested using the LE Test End command.
        /// </summary>
        /// <param name="rxChannel">Channel_Number for BLE only (N = (F-2402)/2)</param>
        /// <returns>The result of the receiver test</returns>
        HciStatusResponse LeReceiverTest(byte rxChannel);

        /// <summary>
        /// Used to set advertising parameters on the controller
        ///
        /// Advertising requires advertising data to be loaded, and enable command to be sent
        /// </summary>
        /// <param name="advertisingIntervalMin">
        /// Minimum advertising interval in milliseconds between 20ms and 10 seconds.
        ///
        /// If no timing limitation then use 20ms.
        ///
        /// </param>
        /// <param name="advertisingIntervalMax">
        /// Maximum advertising interval in milliseconds between 20ms and 10 seconds.
        ///
        /// If no timing limitation then use 20ms.
        /// </param>
        /// <param name="advertisingType">Describes what type of advertising is used</param>
        /// <param name="ownAddressType">What type of own address to use</param>
        /// <param name="directAddress">Direct address is used when advertisingType is ConnectableDirectedAdvertising</param>
        /// <param name="advertisingChannelMap">
        /// Bit 0 Advertising channel index number 37 use
        /// Bit 1 Advertising channel index number 38 use
        /// Bit 2 Advertising channel index number 39 use
        ///
        /// Bits 7-3 Reserved for future use
        /// </param>
        /// <param name="advertisingFilterPolicy">Type of the aptly named the advertising filter policy</param>
        /// <returns>The status of the "Set advertising parameters" operation</returns>
        HciStatusResponse LeSetAdvertisingParameters(ushort advertisingIntervalMin,
                                                        ushort advertisingIntervalMax,
                                                        AdvertisingType advertisingType,
                                                        AddressType ownAddressType,
                                                        Address directAddress,
                                                        byte advertisingChannelMap,
                                                        AdvertisingFilterPolicies advertisingFilterPolicy);

        /// <summary>
        /// Used to write advertising data to the controller to be used in advertising responses.
        ///
        /// Please refer to the Specification Supplement Version 6 for a detailed explanation
        /// of how advertisement data are built out of Length bytes followed by data bytes.
        /// </summary>
        /// <param name="advertisingDataLength">
        /// Number of data bytes in advertising data.
        /// The length includes the advertising data and advertising flag bytes.
        /// </param>
        /// <param name="advertisingData">Up to 31 bytes of advertising data</param>
        /// <returns>The status of the "Set advertising data" operation</returns>
        HciStatusResponse LeSetAdvertisingData(byte advertisingDataLength,
                                                  byte[] advertisingData);

        /// <summary>
        /// Is used to control beginning and end of advertising
        /// 
        /// Before sending this command "Set advertising data" and "Set advertising parameters" must(!)
        /// be called at least once. Otherwise an command disallowed is received as a response.
        /// </summary>
        /// <param name="enable">Pass <c>true</c> to enable advertising on the controller; false to disable</param>
        /// <returns>The result of the le advertise enable</returns>
        HciStatusResponse LeSetAdvertiseEnable(bool enable);


        /// <summary>
        /// Clears the current whitelist from controller and builds/replaces the it
        /// with new items on the controller.
        /// </summary>
        BleStatusResponse SetWhiteList(params Address[] addresses);

        /// <summary>
        /// Clears the list first and then adds each address in order. It stops at the first
        /// failure, so the controller may be left with only part of the list.
        /// </summary>
        BleStatusResponse SetWhiteList(IEnumerable<Address> addresses);

        /// <summary>
        /// Use this to clear the whitelist on the controller
        /// </summary>
        /// <returns>The result of the clear operation</returns>
        HciStatusResponse LeClearWhiteList();

        /// <summary>
        /// To Add a single device to the White list stored in the Controller.
        /// Addresses added to the White List are identified by type (PublicDeviceAddress or RandomDeviceAddress)
        /// and device address (BD_ADDR).  Up to 8 addresses can be stored on the Controller.*
        /// </summary>
        /// <param name="address">The address to add to the white list</param>
        /// <returns>The response to the LeAddDeviceToWhiteList command</returns>
        HciStatusResponse LeAddDeviceToWhiteList(Address address);

        /// <summary>
        /// To Remove a single device from the White list stored in the Controller.
        /// </summary>
        /// <param name="address">The peer's identity or public device address</param>
        /// <returns>The response to the LeRemoveDeviceToWhiteList command</returns>
        HciStatusResponse LeRemoveDeviceFromWhiteList(Address address);

        /// <summary>
        /// Reads the total number of white list entries that can be stored in the Controller.
        /// </summary>
        /// <returns>The result of the white list size operation</returns>
        LeReadWhiteListSizeResponse LeReadWhiteListSize();

        /// <summary>
        /// Reads the controller's default data length. LeWriteDefaultDataLength sets the TX octets
        /// and time suggested for new connections.
        /// </summary>
        LeReadDefaultDataLengthResponse LeReadDefaultDataLength();

        HciStatusResponse LeWriteDefaultDataLength(ushort suggestedMaxTxOctets,
                                                      ushort suggestedMaxTxTime);

        /// <summary>
        /// Clears the resolving list. Address Resolution Disabling will be disabled as well if it is enabled.
        /// </summary>
        /// <returns>The result of the clear operation on the resolving list</returns>
        HciStatusResponse LeClearResolvingList();

        /// <summary>
        /// To enable/disable Resolution on Controller
        /// </summary>
        /// <param name="enable"><c>true</c> to enable Resolution on Controller, <c>false</c> to disable it.</param>
        /// <returns>The result of the enable operation</returns>
        HciStatusResponse LeSetAddressResolutionEnable(bool enable);

        /// <summary>
        /// Adds or replaces peer device(s) identity addresses in the resolving list
        /// </summary>
        /// <param name="peerIdentityAddress">The peer device address</param>
        /// <param name="peerIrk">Peer device IRK; used to generate local and peer resolvable addresses</param>
        /// <param name="localIrk">Local IRK; used to generate a local resolvable address</param>
        /// <returns>The result of the add operation</returns>
        HciStatusResponse LeAddDeviceToResolvingList(Address peerIdentityAddress,
                                                        byte[] peerIrk,
                                                        byte[] localIrk);

        /// <summary>
        /// This command is used to set the TX power level used by the controller for a connection handle.
        /// The call to this command must be issued after the Connection Complete event is received.
        /// It will apply the given TX Power to the identified connection.
        /// </summary>
        /// <param name="level">The TX Power Level to set</param>
        /// <returns>The result of the command.</returns>
        HciStatusResponse SetTxPowerLevel(TxPowerLeveldBm level);

        /// <summary>
        /// Initiates Read Remote Version Info procedure. The controller queries for the features
        /// and version information of the link layer of the remote device.
        /// </summary>
        /// <param name="connectionHandle">The connection handle</param>
        /// <returns>The result of the ReadRemoteVersionInfo command</returns>
        ReadRemoteVersionInfoResponse ReadRemoteVersionInfo(ConnectionHandle connectionHandle);

        /// <summary>
        /// Requests the features that be supported by the peer device.
        /// If the peer device does not understand this command the request is rejected.
        /// </summary>
        /// <param name="connectionHandle">The connection handle for the peer connection</param>
        /// <returns>The features supported by the peer uses</returns>
        LeReadRemoteUserFeaturesResponse LeReadRemoteUsedFeatures(ConnectionHandle connectionHandle);

        /// <summary>
        /// Reports the controller's LE buffer sizes.
        /// </summary>
        LeReadBufferSizeResponse LeReadBufferSize();

        /// <summary>
        /// Attempts to set the random address on the controller.
        /// This command can only be used when the Host does not have any activity (no connections, scanning, advertising, etc.).
        /// If advertising is enabled, then there should be no connections with the device and the Host should first disable
        /// advertising then set the random network address and then enable advertising.
        ///
        /// Note: A random address cannot be constant. The second most significant bit has to be set to 0.
        /// The random address needs to be valid (e.g. cannot contain all 0s or all 1s).
        /// An invalid address can cause future connection establishments to fail.
        /// This means that the peer dedvice may not be able to connect to the BM1400.
        /// 
        /// From the Bluetooth spec 5.1 :
        /// Three types of random device addresses are defined: static, non-resolvable, and resolvable.
        ///
        /// Static device address: (48 bit address)
        ///   - Has a constant value (i.e. a fixed device address)
        ///   - Both of 2 most significant bits of random_device_address shall be set to 0b11
        ///   - A static device address will not change until the next power cycle and can be changed between power cycles
        ///
        /// Non-resolvable and resolvable device address: (24-bit address)
        ///   - Composed of a random prefix and random hash part.
        ///      Most significant 2 bits of random prefix shall be 0b00
        ///   - non-resolvable device address 24 bit hash shall not equal to 0.
        ///
        /// Any combination of static, non-resolvable and resolvable addresses are allowed.
        /// </summary>
        /// <param name="randomAddress">The address to set</param>
        /// <returns>The result of the command</returns>
        HciStatusResponse LeSetRandomAddress(Address randomAddress);

        /// <summary>
        /// Reads the controller's own Bluetooth device address.
        /// </summary>
        ReadBDAddrResponse ReadBluetoothControllerAddress();

        ReadLocalVersionInfoResponse ReadLocalVersionInfo();

        LeReadLocalSupportedFeaturesResponse LeReadLocalSupportedFeatures();
        ReadLocalSupportedFeaturesResponse ReadLocalSupportedFeatures();

        LeReadSupportedStatesResponse LeReadSupportedStates();

        ReadLocalSupportedCommandsResponse ReadLocalSupportedCommands();

        /// <param name="channelMap">
        /// An 40-bit bit field that contains the channel classification for channels 0-36
        /// 
        /// `channelMap` is a value for each channel
        /// 
        /// 0 - Bad Channel
        /// 1 - Good Channel
        /// 
        /// Channel 37 is the leftmost bit of the byte at index 0.
        /// 
        /// A channel is unknown if there currently is no information about the channel.
        /// </param>
        HciStatusResponse LeSetHostChannelClassification(byte[] channelMap);

        /// <summary>
        /// Each set bit in the mask enables one HCI event. LeSetEventMask does the same for LE
        /// sub-events.
        /// </summary>
        HciStatusResponse SetEventMask(EventMasks eventMask);

        HciStatusResponse LeSetEventMask(LeEventMasks leEventMask);

        /// <summary>
        /// A null value for either side is accepted.
        /// </summary>
        void SetLedPattern(LedPattern? left,
                           LedPattern? right);

        HciStatusResponse SetSchedulingRate(byte baseTime);

        /// <summary>
        /// Maps a raw 16-bit value to the registered opcode object.
        /// </summary>
        CommandOpcode GetRegisteredOpcode(ushort opcodeValue);

        /// <summary>
        /// Registers the handler that builds the response for a custom opcode.
        /// RemoveCustomHciCommand reports whether a registration existed.
        /// </summary>
        void RegisterCustomHciCommand(CommandOpcode opcode,
                                      CreateFromDataHandler commandCompleteHandler);

        bool RemoveCustomHciCommand(CommandOpcode opcode);

        void RemoveCustomHciCommands(params CommandOpcode[] opcodes);

        bool IsHciCommandRegistered(CommandOpcode opcode);

        /// <summary>
        /// The customAfterSendHandler overload has no defaults, so it does not clash with the
        /// shorter overload.
        /// </summary>
        SendResult<T> SendHciCommand<T>(CommandOpcode commandOpcode,
                                        byte[] data,
                                        TimeSpan? timeout,
                                        string extraInfo,
                                        CustomAfterSendHandler customAfterSendHandler)
            where T : CommandResponseBase;

        SendResult<T> SendHciCommand<T>(CommandOpcode commandOpcode,
                                        byte[] data,
                                        TimeSpan? timeout = null,
                                        string extraInfo = null)
            where T : CommandResponseBase;

        PendingCommand PrepareSecondaryResponse(CommandOpcode commandOpcode,
                                                int connectionHandleValue);

        /// <summary>
        /// This overload ties the response to a connection handle.
        /// </summary>
        SendResult<T> SendHciCommand<T>(CommandOpcode commandOpcode,
                                        byte[] data,
                                        int connectionHandleValue,
                                        TimeSpan? timeout = null)
            where T : CommandResponseBase;

        /// <summary>
        /// Records which connection is running LE Start Encryption. Reset clears that record.
        /// </summary>
        void SetLeStartEncryptionConnectionHandle(ConnectionHandle connectionHandle);

        void ResetLeStartEncryptionConnectionHandle();
    }
}
