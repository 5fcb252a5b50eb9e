namespace CyveZo.Ratatosk.Communication
{
    using Ratatosk;
    using Ratatosk.NodePublishing;
    using CyveZo.XPlatform.Logging;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Arrival is 0, so a result that was never set reads as an arrival.
    /// </summary>
    public enum CommunicationDeviceScanResult
    {
        Arrival,
        Removal,
    }

    /// <summary>
    /// This enum defines instructions for the communication device.
    /// </summary>
    public enum CommunicationInstruction
    {
        /// <summary>
        /// A bluetooth connect is like a reset
        /// </summary>
        Reset,
        /// <summary>
        /// Access a Memory Space using the Peripheral Interface
        /// </summary>
        Peripheral,
        /// <summary>
        /// Access NVRam
        /// </summary>
        Nvram,
        /// <summary>
        /// Modify and readback from Nvram
        /// </summary>
        NvramModify,
        /// <summary>
        /// Commit next nonvolatile block
        /// </summary>
        NvramCommit,
        /// <summary>
        /// Access the Platform RAM
        /// </summary>
        Pram,
        /// <summary>
        /// Access the X RAM
        /// </summary>
        Xram,
        /// <summary>
        /// Access the Y RAM
        /// </summary>
        Yram,

        WriteToNvramMemoryAreadRA4mini2,
    }

    /// <summary>
    /// This enum defines communication strategy overloads.
    /// </summary>
    [Flags]
    public enum DetectionDeviceType
    {
        /// <summary>
        /// None is 0 and sets no bit. HasFlag(None) is true for every value, so test for no type
        /// with == None.
        /// </summary>
        None,
        HearingInstrument = 0x01,
        Accessory = 0x02,
        /// <summary>
        /// All is 0x03. A new device kind needs the next free bit (0x04), and it must also be OR-ed
        /// into All for All to cover every kind.
        /// </summary>
        All = HearingInstrument | Accessory
    }

    /// <summary>
    /// This enum defines commands for the fitting dongle.
    /// </summary>
    public enum FittingDongleCommand : byte
    {
        //Hi Dongle low-level commands

        LowCommandClearFifo = 0x01,
        /// <summary>
        /// The low-level group runs from LowCommandClearFifo (0x01) to LowCommandTransmitDone
        /// (0x1A) with no gaps. It shares byte values with the groups below, so a name is unique
        /// only within its own group.
        /// </summary>
        LowCommandLowPower = 0x02,
        LowCommandBcAddresss = 0x03,
        LowCommandEnableBc = 0x04,
        LowCommandHighPower = 0x05,
        LowCommandFdAddresss = 0x06,
        LowCommandEnableFd = 0x07,
        LowCommandDisableBoth = 0x08,
        LowResponseGetInfo = 0x09,
        LowCommandLockFrequency = 0x0A,
        LowCommandUnlockFrequency = 0x0B,
        LowCommandGetFrequency = 0x0C,
        LowCommandLeftAddress = 0x0D,
        LowCommandRightAddress = 0x0E,
        LowCommandFittingTiming = 0x0F,
        LowCommandUnconnectedTiming = 0x10,
        LowCommandGetWirelessStatus = 0x11,
        /// <summary>
        /// 0x12 is also SetBuffer.
        /// </summary>
        LowCommandUseFixedFreqNotAllowed = 0x12,
        LowCommandUseFixedFreqAllowed = 0x13,
        /// <summary>
        /// 0x14 is also CommandAirlink2Specials.
        /// </summary>
        LowCommandMultiplyFactor = 0x14,
        LowCommandTimeoutFactor = 0x15,
        LowCommandTransmitOnlyOnce = 0x16,
        LowCommandTransmitNormally = 0x17,
        LowCommandTransmitManually = 0x18,
        LowCommandTransmitClear = 0x19,
        LowCommandTransmitDone = 0x1A,

        /// <summary>
        /// SetBuffer has the same value as LowCommandUseFixedFreqNotAllowed. C# allows duplicate
        /// enum values, but a received 0x12 maps to one value that ToString may print under either
        /// name. A switch cannot have case labels for both names, so read a byte together with the
        /// group it was sent in.
        /// </summary>
        SetBuffer = 0x12,
        GetBuffer = 0x22,
        Transmit = 0x32,
        TransmitDone = 0x33,
        TransmitClear = 0x34,
        TransmitDoneDebug = 0x35,
        Write = 0x52,
        Disconnect = 0x26,
        GotoFittingMode = 0x72,
        LowLevelCommand = 0x82,
        LowLevelRequest = 0x83,
        DiscoverStop = 0x92,
        GetBcInfo = 0xA2,
        GetInfo = 0xC2,
        Unconnected = 0xD2,
        UnconnectedDone = 0xD3,
        UnconnectedClear = 0xD4,
        GetFwName = 0xFF,

        SearchOtherHi = 0x84,
        FittingMode = 0x85,
        Beep = 0x87,
        ExtendedInfo = 0x89,
        GetRssi = 0xF3,
        BootloadAirlink = 0xF2,

        /// <summary>
        /// The test and debug commands fill 0xF9 to 0xFE; 0xFD has no name.
        /// </summary>
        TestmodeCmd = 0xF9,
        DbgReadRamCmd = 0xFA,
        DbgReadFlashCmd = 0xFB,
        DbgWriteSpiCmd = 0xFC,
        DbgReadSpiCmd = 0xFE,

        //Hi Dongle low-level commands subcommand

        CommandAirlink2Specials = 0x14,
        /// <summary>
        /// The subcommand values overlap earlier members: 0x14 is LowCommandMultiplyFactor and 0x03
        /// is LowCommandBcAddresss.
        /// </summary>
        Airlink2Subcommand = 0x03,
        Airlink2JallerixConnected = 0x20,
        Airlink2JallerixDisconnected = 0x21,

        /// <summary>
        /// Airlink2TestMode, GetHugeRxBuffer and LowCommandClearFifo all equal 0x01.
        /// SetLargeTxBuffer equals LowCommandLowPower, and EnterTestMode equals
        /// LowCommandDisableBoth.
        /// </summary>
        Airlink2TestMode = 0x01,
        /// <summary>
        /// LeaveTestMode is the only zero member, so default(FittingDongleCommand) and an unset
        /// field both read as LeaveTestMode.
        /// </summary>
        LeaveTestMode = 0x00,
        EnterTestMode = 0x08,
        GetHugeRxBuffer = 0x01,
        SetLargeTxBuffer = 0x02,
        /// <summary>
        /// 0x22 is also GetBuffer.
        /// </summary>
        HearingInstrumentStatus = 0x22,
        RebootRadio = 0xF5
    }

    /// <summary>
    /// This enum defines i2c speeds.
    /// </summary>
    public enum I2CSpeed
    {
        /// <summary>
        /// The numbers are codes and do not follow the rate. Speed180KHz (4) compares greater than
        /// Speed400Khz (3), so map to kHz before comparing speeds.
        /// </summary>
        Speed25Khz = 0,
        Speed50Khz = 1,
        Speed100Khz = 2,
        Speed400Khz = 3,
        Speed180KHz = 4,
        Speed800KHz = 5,
        Speed1000KHz = 6,
        // The names the programmer drivers and the chip platforms use. Where the code or the I2C
        // bus's own standard gives a name's rate, callers name that rate's code:
        // Standard is Standard-mode (100 kHz); Fast and I2CFast are Fast-mode (400 kHz, the rate
        // Coyote6's "Fast mode(400KHz)" device mode names). Ultra is the "high I2C frequency"
        // Coyote6 sets after a reset, the one after its bootstrapping: its fast device mode, so
        // 400 kHz. SpeedLink (Slow, Medium, Fast) opens at Medium, the bus's default speed, so
        // Medium is Standard-mode; Slow is slower than that, at a rate no file gives.
        // No file gives the rates of the other names, so they keep codes of their own (in order).
        Low = 7,
        High = 8,
        Slow = 9,
        LowSpeed = 12,
        HighSpeed = 13,
        MediumHighSpeed = 14,
        UltraSpeed = 15,
        ClassicSpeed = 16,
        NormalSpeed = 17,
        Half = 19,
        I2C = 20,
        Fast35 = 22,
        SlowMode = 23,
        Super = 24,
    }

    /// <summary>
    /// Unknown is 0, which is what an unset field holds.
    /// </summary>
    public enum DetectedMode
    {
        Unknown = 0,
        Dfu = 1,
        Service = 2,
        Normal = 3,
        // A boot indicator no mode has, such as a boot left unfinished.
        Error = 4,
        // A BLE node running its hearing-device-interface firmware.
        Hdi = 5,
        // A Coyote 4 ARM node running its mass-production application, and one in its bootloader.
        Inotana = 6,
        Bootloader = 7,
        // The names the chip platforms' boot strategies use.
    }

    /// <summary>
    /// This is the BLE transport contract. Binaural calls take params nodes and monaural calls take
    /// a Side. A characteristic is named either by string or by Uuid, and the interface is marked
    /// not CLS-compliant.
    /// </summary>
    [CLSCompliant(false)]
    public interface IBluetoothLowEnergyDevice
    {
        /// <summary>
        /// A handler attached here stays referenced by the implementing device until it is removed.
        /// </summary>
        event EventHandler<FittingNetworkNodeConnectionEstablishedEventArgs> OnConnectionEstablished;

        event EventHandler<FittingNetworkNodeConnectionLostEventArgs> OnConnectionLost;

        /// <summary>
        /// Gets the connected node from the wireless device on the specified side
        /// </summary>
        /// <param name="side">The side.</param>
        /// <returns>The fitting network node that were the device is connected to</returns>
        FittingNetworkNode GetConnectedNode(Side side);
        
        /// <summary>
        /// Sends the gatt characteristicname.
        /// </summary>
        /// <param name="gattCharacteristicName">Name of the gatt characteristic.</param>
        /// <param name="data">The data.</param>
        /// <param name="nodes">The nodes.</param>
        void GattSend(string gattCharacteristicName, byte[] data, params FittingNetworkNode[] nodes);

        /// <summary>
        /// Sends the and wait.
        /// </summary>
        /// <param name="sendGattCharacteristic">The send gatt characteristic.</param>
        /// <param name="sendData">The send data.</param>
        /// <param name="waitGattCharacteristic">The wait gatt characteristic.</param>
        /// <param name="waitResult">The wait result.</param>
        /// <param name="nodes">The nodes.</param>
        void GattSendAndWait(string sendGattCharacteristic, byte[] sendData, string waitGattCharacteristic, byte[] waitResult, params FittingNetworkNode[] nodes);

        /// <summary>
        /// Does a monaural transfer to the node on the specified side.
        /// SEnds the specified data on the gatt characteristic.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="gattCharacteristicName">Name of the gatt characteristic.</param>
        /// <param name="data">The data.</param>
        void MonauralGattSend(Side side, string gattCharacteristicName, byte[] data);

        /// <summary>
        /// This is the Uuid overload of MonauralGattSend. The contract is the same, but the
        /// characteristic is addressed by Uuid instead of by name.
        /// </summary>
        void MonauralGattSend(Side side, XPlatform.Ble.Contracts.Uuid uuid, byte[] data);

        /// <summary>
        /// Does a monaural transfer to the node on the specified side.
        /// SEnds the specified data on the gatt characteristic without using resend
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="gattCharacteristicName">Name of the gatt characteristic.</param>
        /// <param name="data">The data.</param>
        void MonauralGattSendWithoutResponse(Side side, string gattCharacteristicName, byte[] data);

        /// <summary>
        /// Does a monaural transfer to the node on the specified side and waits for the result to be available.
        /// SEnds the specified data on the gatt characteristic.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="sendGattCharacteristic">The send gatt characteristic.</param>
        /// <param name="sendData">The send data.</param>
        /// <param name="waitGattCharacteristic">The wait gatt characteristic.</param>
        /// <param name="waitResult">The wait result.</param>
        void MonauralGattSendAndWait(Side side, string sendGattCharacteristic, byte[] sendData, string waitGattCharacteristic, byte[] waitResult);

        /// <summary>
        /// Does a monaural transfer to the node on the specified side and waits for the result to be available.
        /// SEnds the specified data on the gatt characteristic.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="sendGattCharacteristic">The send gatt characteristic.</param>
        /// <param name="sendData">The send data.</param>
        /// <param name="waitGattCharacteristic">The wait gatt characteristic.</param>
        /// <param name="waitResult">The wait result.</param>
        /// <param name="timeOut">The time out.</param>
        void MonauralGattSendAndWait(Side side, string sendGattCharacteristic, byte[] sendData, string waitGattCharacteristic, byte[] waitResult, int timeOut);
        
        /// <summary>
        /// Monaural gatt send and wait.
        /// </summary>
        /// <param name="side">Side.</param>
        /// <param name="uuid">Send UUID.</param>
        /// <param name="sendData">Send data.</param>
        /// <param name="waitGattCharacteristic">Wait UUID.</param>
        /// <param name="waitResult">Wait result.</param>
        /// <param name="timeOut">Time out.</param>
        [CLSCompliant(false)]
        void MonauralGattSendAndWait(Side side, XPlatform.Ble.Contracts.Uuid uuid, byte[] sendData, XPlatform.Ble.Contracts.Uuid waitGattCharacteristic, byte[] waitResult, int timeOut);

        /// <summary>
        /// Does a gatt receive on the specified node.
        /// Retrieves the specified data from the gatt characteristic.
        /// </summary>
        /// <param name="gattCharacteristicName">Name of the gatt characteristic.</param>
        /// <param name="data">The data.</param>
        /// <param name="node">The node.</param>
        [Obsolete("This method is deprecated, please use byte[] GattReceive(string gattCharacteristicName, FittingNetworkNode node) instead.", true)]
        void GattReceive(string gattCharacteristicName, byte[] data, FittingNetworkNode node); // obsolete

        /// <summary>
        /// Gatt Receive
        /// </summary>
        /// <param name="gattCharacteristicName">Gatt Characteristic</param>
        /// <param name="node">node</param>
        /// <returns>gatt receive data</returns>
        byte[] GattReceive(string gattCharacteristicName, FittingNetworkNode node);

        /// <summary>
        /// Does a monaural gatt receive on the specified node.
        /// Retrieves the specified data from the gatt characteristic.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="gattCharacteristicName">Name of the gatt characteristic.</param>
        /// <param name="data">The data.</param>
        [Obsolete("This method is deprecated, please use byte[] MonuaralGattReceive(Side side, string gattCharacteristicName) instead.", true)]
        void MonuaralGattReceive(Side side, string gattCharacteristicName, byte[] data); // obsolete

        /// <summary>
        /// Monaural gatt receive
        /// </summary>
        /// <param name="side">Side</param>
        /// <param name="gattCharacteristicName">Gatt Characteristic</param>
        /// <returns>Monaural gatt receive data</returns>
        byte[] MonuaralGattReceive(Side side, string gattCharacteristicName);

        /// <summary>
        /// Gatts the await notification.
        /// </summary>
        /// <param name="gattCharacteristicName">Name of the gatt characteristic.</param>
        /// <param name="expectedValue">The expected value.</param>
        /// <param name="timeOut">The time out.</param>
        /// <param name="nodes">The nodes.</param>
        void GattAwaitNotification(string gattCharacteristicName, byte[] expectedValue, int timeOut, params FittingNetworkNode[] nodes);

        /// <summary>
        /// Does a monaural gatt await notification on the node on the specified side.
        /// Waits for the speciefied value on the gatt characteristic.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="gattCharacteristicName">Name of the gatt characteristic.</param>
        /// <param name="expectedValue">The expected value.</param>
        /// <param name="timeOut">The time out.</param>
        void MonauralGattAwaitNotification(Side side, string gattCharacteristicName, byte[] expectedValue, int timeOut);

        /// <summary>
        /// Connects the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        void Connect(FittingNetworkNode node);

        /// <summary>
        /// Connects the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        void BleConnectNode(FittingNetworkNode node);

        /// <summary>
        /// Connects the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        void AssignConnectedNode(FittingNetworkNode node);

        /// <summary>
        /// Directly connects the specified node
        /// </summary>
        /// <param name="node">The node.</param>
        void BleDirectConnectNode(FittingNetworkNode node);

        /// <summary>
        /// Authenticates the specified node.
        /// </summary>
        /// <param name="node">The node.</param>
        void BleAuthenticate(FittingNetworkNode node);

        /// <summary>
        /// Call the method to let the device preform a BLE FindServices from the outside.
        /// </summary>
        /// <param name="node">The node on which to perform FindServices.</param>
        void BleFindServices(FittingNetworkNode node);

        /// <summary>
        /// Disconnects the specified device.
        /// </summary>
        /// <param name="node">The node.</param>
        void Disconnect(FittingNetworkNode node);

        // Monaural Notification, universal for BLE devices

        /// <summary>
        /// Subscribes to notification.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="gattCharacteristic">The gatt characteristic.</param>
        /// <param name="callback">The callback.</param>
        void SubscribeNotification(Side side, string gattCharacteristic, EventHandler<BleNotificationEventArgs> callback);

        /// <summary>
        /// This is the Uuid overload of the string variant. To detach, pass UnsubscribeNotification
        /// the same side, characteristic and callback.
        /// </summary>
        void SubscribeNotification(Side side, XPlatform.Ble.Contracts.Uuid gattCharacteristic, EventHandler<BleNotificationEventArgs> callback);

        /// <summary>
        /// Unsubscribes the notification.
        /// </summary>
        /// <param name="side">The side.</param>
        /// <param name="gattCharacteristic">The gatt characteristic.</param>
        /// <param name="callback">The callback.</param>
        void UnsubscribeNotification(Side side, string gattCharacteristic, EventHandler<BleNotificationEventArgs> callback);

        /// <summary>
        /// This is the Uuid counterpart of the string UnsubscribeNotification.
        /// </summary>
        void UnsubscribeNotification(Side side, XPlatform.Ble.Contracts.Uuid gattCharacteristic, EventHandler<BleNotificationEventArgs> callback);

        /// <summary>
        /// Unlike SubscribeNotification, this names both the characteristic and its service by UUID
        /// string, so the characteristic is sought in that service.
        /// </summary>
        void SubscribeSpecialNotification(Side side, string gattCharacteristicUuid, string gattServiceUuid, EventHandler<BleNotificationEventArgs> callback);

        /// <summary>
        /// This is the counterpart of SubscribeSpecialNotification and takes the same
        /// characteristic and service pair.
        /// </summary>
        void UnsubscribeSpecialNotification(Side side, string gattCharacteristicUuid, string gattServiceUuid, EventHandler<BleNotificationEventArgs> callback);

        /// <summary>
        /// Gets the node's security token (if authentication was enabled).
        /// </summary>
        /// <param name="side">the side of the device</param>
        /// <returns>The security token generated at authentication time.</returns>
        BleAuthenticationToken GetToken(Side side);

        /// <summary>
        /// If the ble themedaccessory uses the NS1.2 protocol, the token is used instead of the public address 
        /// to identify the node
        /// </summary>
        /// <param name="side">the side of the device</param>
        /// <param name="token">the payload to set as the token</param>
        void SetToken(Side side, BleAuthenticationToken token);

        /// <summary>
        /// Before sending and receiving you must know the maximum allowable packet length for the ATT packet
        /// The Bluetooth standard sets a limit of 512 bytes on the length of a characteristic value sent in a GATT
        /// message, but the OS supported by CyveZo have a limit of 256. This method will return the maximum allowable
        /// length based on the MTU and the type of the message. 
        /// The default value for the MTU is 27, which indicates that your packet size can be 23
        /// bytes at most (if you remove the header bits from the MTU).
        /// In modern software setups the MTU is often found to be 256. In some cases, where the devices are jailbroken, 
        /// the MTU may be 512. 
        /// On the device, the MTU is negociated between the client and server when they are connecting, so the MTU
        /// is the lowest negociable MTU supported by the client and the server. The MTU for a connection can be
        /// retrieved as a property on the FittingNetworkNode.
        /// GattWrite packet: MTU-16
        /// GattWriteWithoutResponse packet: MTU-3
        /// GattNotification packet: MTU-3
        /// </summary>
        /// <param name="side">the side of the device</param>
        int GetMaxGattPacketDataLength(Side side);

        /// <summary>
        /// Checks whether a service and corresponding characteristic is available.
        /// </summary>
        /// <param name="side">The side on which to check.</param>
        /// <param name="serviceUuId">The GATT service UUID.</param>
        /// <param name="characteristicUuid">The GATT characteristics UUID.</param>
        bool IsCharacteristicAvailable(Side side, string serviceUuId, string characteristicUuid);

        /// <summary>
        /// Force BLE bonding with a peer. 
        /// </summary>
        /// <param name="fittingNetworkNode">The node to bond.</param>
        /// <returns>Whether the device is already bonded(true, otherwise false.)</returns>
        bool BleBondDevice(FittingNetworkNode fittingNetworkNode);
    }

    /// <summary>
    /// This adds node detection with a timeout and an optional filter. It also adds a disconnect
    /// overload for a node that is already down while still counted as connected.
    /// </summary>
    [CLSCompliant(false)]
    public interface IBluetoothLowEnergyDeviceEx : IBluetoothLowEnergyDevice
    {
        /// <summary>
        /// Does a device detecting and the specified node.
        /// Retrieves the node's device type, device side and address from the hardware.
        /// </summary>
        /// <param name="node">The node which is to be detected and updated.</param>
        /// <param name="timeout">The maximum time interval the detection process may last before it times out.</param>
        void DetectAndUpdateNode(FittingNetworkNode node, TimeSpan timeout);
        /// <summary>
        /// Does a device detecting with filter and the specified node.
        /// Retrieves the node's device  side and address from the hardware.
        /// </summary>
        /// <param name="node">The node which is to be detected and updated.</param>
        /// <param name="timeout">The maximum time interval the detection process may last before it times out.</param>
        /// <param name="predicate">Sets a predicate filter condition for the discovered node to be updated </param>
        void DetectAndUpdateNode(FittingNetworkNode node, TimeSpan timeout, Predicate<FittingNetworkNode> predicate);

        /// <summary>
        /// Disconnects the specified device.
        /// </summary>
        /// <param name="node">The node that should be disconnected.</param>
        /// <param name="alreadyDisconnected">Indicates that the hi eyes is already in a disconnected state but the communication system thinks otherwise.</param>
        void Disconnect(FittingNetworkNode node, bool alreadyDisconnected);
    }

    /// <summary>
    /// The Public interface for monaural batch write operations support for BLE devices.
    /// </summary>
    [CLSCompliant(false)]
    public interface IBluetoothLowEnergyBatchDevice : IBluetoothLowEnergyDevice
    {
        /// <summary>
        /// This property specifies if the Hi Ble device supports monaural batch write operation. 
        /// In case of the NS1.2 EMSP/EpsilonL Ble devices this is specified in the GATT service an application can read.
        /// In other cases the restriction indirectly comes from the Android GATT layer.
        /// </summary>
        bool IsWriteBatchSupported { get; }

        /// <summary>
        /// Do a batch write operation with a prior start batch write operation and wait a notification.
        /// </summary>
        /// <param name="side">Side.</param>
        /// <param name="writeGattCharacteristicName">Name of the gatt characteristic which is to be written with the concatenated batch write array.</param>
        /// <param name="batches">The batch write data.</param>
        /// <param name="timeout">The timeout to wait before the method returns.</param>
        /// <param name="waitGattCharacteristicName">Name of the gatt characteristic to register a notification.</param>
        /// <param name="waitResult">Data at the notification which represents the response of the batch write operation.</param>
        void GattWriteBatchAndAwaitNotification(Side side, string writeGattCharacteristicName, List<byte[]> batches, TimeSpan timeout, string waitGattCharacteristicName, byte[] waitResult);

        /// <summary>
        /// Do a batch write operation with a prior start batch write operation.
        /// </summary>
        /// <param name="side">Side.</param>
        /// <param name="writeGattCharacteristicName">Name of the gatt characteristic which is to be written with the concatenated batch write array.</param>
        /// <param name="batches">The batch write data.</param>
        /// <param name="timeout">The timeout to wait before the method returns.</param>
        void GattWriteBatch(Side side, string writeGattCharacteristicName, List<byte[]> batches, TimeSpan timeout);
    }
}
