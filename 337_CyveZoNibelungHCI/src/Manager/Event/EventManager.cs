using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using CyveZo.Nibelung.Communication.Base;
using CyveZo.Nibelung.Communication.Base.HCI;
using CyveZo.Nibelung.Communication.Base.HCI.Advertising;
using CyveZo.Nibelung.Communication.Base.HCI.Response;
using CyveZo.Nibelung.Communication.Base.SMP;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.HCI.Domain;
using CyveZo.Nibelung.HCI.Events;

namespace CyveZo.Nibelung.HCI.Manager.Event
{
    /// <summary>
    /// Turns the controller's HCI events into command responses for the waiting commands and into
    /// the events of the upper layers.
    /// </summary>
    public class EventManager : IEventManager
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly ICommunicationManager _communicationManager;
        private readonly ICommandManager _commandManager;
        private readonly IHciEventSender _hciEventSender;
        private readonly ScanReportMerger _scanReportMerger;
        private readonly IConnectionList _connectionList;
        private readonly EventDataParser _eventDataParser;
        private readonly object _registrationLock = new object();
        private readonly Dictionary<CommandOpcode, CreateFromDataHandler> _commandCompleteHandlers;
        private readonly Dictionary<CommandOpcode, CreateFromDataHandler> _customHandlers = new Dictionary<CommandOpcode, CreateFromDataHandler>();
        private ConnectionHandle? _leStartEncryptionConnectionHandle;
        private bool _scanMergingEnabled;

        public event EventHandler<VendorDataEventArgs> OnVendorEventReceived;

        public EventManager(ICommunicationManager communicationManager, ICommandManager commandManager, IHciEventSender hciEventSender, ScanReportMerger scanReportMerger, IConnectionList connectionList)
        {
            _communicationManager = communicationManager ?? throw new ArgumentNullException(nameof(communicationManager));
            _commandManager = commandManager ?? throw new ArgumentNullException(nameof(commandManager));
            _hciEventSender = hciEventSender ?? throw new ArgumentNullException(nameof(hciEventSender));
            _scanReportMerger = scanReportMerger ?? throw new ArgumentNullException(nameof(scanReportMerger));
            _connectionList = connectionList ?? throw new ArgumentNullException(nameof(connectionList));
            _eventDataParser = new EventDataParser(new DataTypeDecoder(), null);

            // Commands whose Command Complete carries more than a status; every other command
            // gets an HciStatusResponse.
            _commandCompleteHandlers = new Dictionary<CommandOpcode, CreateFromDataHandler>
            {
                { CommandOpcode.ReadBluetoothControllerAddress, ReadBDAddrResponse.CreateFromData },
                { CommandOpcode.ReadLocalVersionInfo, ReadLocalVersionInfoResponse.CreateFromData },
                { CommandOpcode.ReadLocalSupportedCommands, ReadLocalSupportedCommandsResponse.CreateFromData },
                { CommandOpcode.ReadLocalSupportedFeatures, ReadLocalSupportedFeaturesResponse.CreateFromData },
                { CommandOpcode.ReadRSSI, ReadRSSIResponse.CreateFromData },
                { CommandOpcode.ReadTransmitPowerLevel, ReadTransmitPowerLevelResponse.CreateFromData },
                { CommandOpcode.LeReadBufferSize, LeReadBufferSizeResponse.CreateFromData },
                { CommandOpcode.LeReadLocalSupportedFeatures, LeReadLocalSupportedFeaturesResponse.CreateFromData },
                { CommandOpcode.LeReadWhiteListSize, LeReadWhiteListSizeResponse.CreateFromData },
                { CommandOpcode.LeReadChannelMap, LeReadChannelMapResponse.CreateFromData },
                { CommandOpcode.LeReadSupportedStates, LeReadSupportedStatesResponse.CreateFromData },
                { CommandOpcode.LeSetDataLength, LeSetDataLengthResponse.CreateFromData },
                { CommandOpcode.LeReadDefaultDataLength, LeReadDefaultDataLengthResponse.CreateFromData },
                { CommandOpcode.JalvivikProximityCommand, ProximityCommandResponse.CreateFromData },
                { CommandOpcode.JalvivikGetSupportedSecurityCredentials, SupportedSecurityCredentialsResponse.CreateFromData },
                { CommandOpcode.JalvivikPicCommand, PicCommandResponse.CreateFromData },
            };

            Logger.Debug("Instantiating {0}()", GetType().Name);
        }

        public virtual void ProcessHCIEvent(HciEvent eventCode, byte[] eventData, IncomingPacketInfo packetInfo)
        {
            switch (eventCode)
            {
                case HciEvent.CommandComplete:
                    ProcessCommandComplete(eventData, packetInfo);
                    break;
                case HciEvent.CommandStatus:
                    ProcessCommandStatus(eventData);
                    break;
                case HciEvent.DisconnectionComplete:
                {
                    var connectionHandle = new ConnectionHandle(eventData, 1);
                    var reason = eventData[3];
                    _commandManager.FindAndSignalPendingCommand(CommandOpcode.Disconnect, new DisconnectionResponse(eventData[0], connectionHandle, reason));
                    if (eventData[0] == (byte)HciErrorCode.Success)
                    {
                        _hciEventSender.OnDisconnectReceived(connectionHandle, (HciErrorCode)reason, packetInfo);
                        _commandManager.CancelAllCommandsForConnection(connectionHandle.Value, reason);
                    }
                    break;
                }
                case HciEvent.EncryptionChange:
                    _hciEventSender.OnEncryptionChangedReceived(new ConnectionHandle(eventData, 1), (HciErrorCode)eventData[0],
                        eventData[3] != 0 ? EncryptionStatus.LlEncryptionOn : EncryptionStatus.LlEncryptionOff, packetInfo);
                    break;
                case HciEvent.EncryptionKeyRefreshComplete:
                    _hciEventSender.OnEncryptionKeyRefreshCompleteReceived(new ConnectionHandle(eventData, 1), (HciErrorCode)eventData[0], packetInfo);
                    break;
                case HciEvent.ReadRemoteVersionInfoComplete:
                    _commandManager.FindAndSignalPendingCommand(CommandOpcode.ReadRemoteVersionInfo, ReadRemoteVersionInfoResponse.CreateFromData(eventData, 0, packetInfo));
                    break;
                case HciEvent.HardwareError:
                    _hciEventSender.OnHardwareErrorEventReceived(eventData[0], packetInfo);
                    break;
                case HciEvent.NumberOfCompletedPackets:
                    // Number of handles, then every handle (2 bytes each), then every count.
                    var numberOfHandles = eventData[0];
                    for (var i = 0; i < numberOfHandles; i++)
                    {
                        var connectionHandle = ConnectionHandle.CreateCanBeZero(BitConverter.ToUInt16(eventData, 1 + 2 * i));
                        var completedPackets = BitConverter.ToUInt16(eventData, 1 + 2 * numberOfHandles + 2 * i);
                        _communicationManager.AddDataBuffers(connectionHandle, completedPackets);
                    }
                    break;
                case HciEvent.DataBufferOverflow:
                    _hciEventSender.OnDataBufferOverflowEventReceived((LinkType)eventData[0], packetInfo);
                    break;
                case HciEvent.AuthenticatedPayloadTimeoutExpired:
                    _hciEventSender.OnAuthenticatedPayloadTimeoutExpiredReceived(new ConnectionHandle(eventData, 0), packetInfo);
                    break;
                case HciEvent.VendorEvent:
                    EventHelpers.InvokeUserEvent(this, nameof(OnVendorEventReceived), OnVendorEventReceived, new VendorDataEventArgs(eventData, packetInfo), InvokeMethod.OnCallerThread);
                    break;
                default:
                    Logger.Warn("Unhandled HCI event {0}: {1}", eventCode, eventData.ToHexString());
                    break;
            }
        }

        public virtual void ProcessHCILeMetaEvent(HciLeMetaEvent subEventCode, byte[] eventData, IncomingPacketInfo packetInfo)
        {
            // eventData[0] is the sub event code; its parameters follow.
            switch (subEventCode)
            {
                case HciLeMetaEvent.LeMetaConnectionComplete:
                    _commandManager.FindAndSignalPendingCommand(CommandOpcode.LeCreateConnection, LeCreateConnectionResponse.CreateFromData(eventData, 1, packetInfo));
                    break;
                case HciLeMetaEvent.LeMetaEnhancedConnectionCompleteEvent:
                    // The local and the peer resolvable private address (12 bytes) lie between the
                    // peer address and the interval; without them it reads as a Connection Complete.
                    var connectionComplete = eventData.Take(12).Concat(eventData.Skip(24)).ToArray();
                    var enhancedResponse = LeCreateConnectionResponse.CreateFromData(connectionComplete, 1, packetInfo);
                    if (eventData.Length >= 18)
                    {
                        enhancedResponse.LocalResolvablePrivateAddress = new global::Nibelung.Domain.AddressWithoutType(eventData.Skip(12).Take(6).Reverse());
                    }
                    _commandManager.FindAndSignalPendingCommand(CommandOpcode.LeCreateConnection, enhancedResponse);
                    break;
                case HciLeMetaEvent.LeMetaAdvertisingReport:
                    if (_hciEventSender.OnAdvertisingReportsReceivedEventEnabled)
                    {
                        var reports = _eventDataParser.ParseLeAdvertisingReports(eventData, 1, packetInfo);
                        if (reports != null)
                        {
                            var merged = _scanReportMerger.MergeLeAdvertisingReports(reports, _scanMergingEnabled);
                            if (merged.Any())
                            {
                                _hciEventSender.OnAdvertisingReportsReceived(merged, packetInfo);
                            }
                        }
                    }
                    break;
                case HciLeMetaEvent.LeMetaDirectAdvertisingReport:
                    if (_hciEventSender.OnAdvertisingReportsReceivedEventEnabled)
                    {
                        var reports = _eventDataParser.ParseLeDirectAdvertisingReport(eventData, 1, packetInfo);
                        if (reports != null)
                        {
                            _hciEventSender.OnAdvertisingReportsReceived(reports.Where(r => r != null).ToArray(), packetInfo);
                        }
                    }
                    break;
                case HciLeMetaEvent.LeMetaConnectionUpdateComplete:
                {
                    var connectionHandle = new ConnectionHandle(eventData, 2);
                    var interval = BitConverter.ToUInt16(eventData, 4);
                    var latency = BitConverter.ToUInt16(eventData, 6);
                    var timeout = BitConverter.ToUInt16(eventData, 8);
                    _commandManager.FindAndSignalPendingCommand(CommandOpcode.LeConnectionUpdate,
                        new LeConnectionUpdateResponse(eventData[1], connectionHandle, interval, latency, timeout, packetInfo));
                    if (eventData[1] == (byte)HciErrorCode.Success)
                    {
                        _hciEventSender.OnConnectionUpdateReceived(connectionHandle, interval, latency, timeout, packetInfo);
                    }
                    break;
                }
                case HciLeMetaEvent.LeMetaReadRemoteUsedFeaturesComplete:
                    _commandManager.FindAndSignalPendingCommand(CommandOpcode.LeReadRemoteUsedFeatures, LeReadRemoteUserFeaturesResponse.CreateFromData(eventData, 1, packetInfo));
                    break;
                case HciLeMetaEvent.LeMetaDataLengthChange:
                    _hciEventSender.OnLeDataLengthChangeEventReceived(new ConnectionHandle(eventData, 1), BitConverter.ToUInt16(eventData, 3),
                        BitConverter.ToUInt16(eventData, 5), BitConverter.ToUInt16(eventData, 7), BitConverter.ToUInt16(eventData, 9), packetInfo);
                    break;
                default:
                    Logger.Warn("Unhandled HCI LE Meta event {0}: {1}", subEventCode, eventData.ToHexString());
                    break;
            }
        }

        public CommandOpcode GetRegisteredOpcode(ushort opcodeValue)
        {
            return CommandOpcode.FromValue(opcodeValue);
        }

        public string GetRegisteredOpcodeText_Send(ushort opcodeValue, byte[] fullBuffer, int index)
        {
            return GetOpcodeText(opcodeValue, fullBuffer, index);
        }

        public string GetRegisteredOpcodeText_Received(ushort opcodeValue, byte[] fullBuffer, int index)
        {
            return GetOpcodeText(opcodeValue, fullBuffer, index);
        }

        public void RegisterCustomHciCommand(CommandOpcode opcode, CreateFromDataHandler commandCompleteHandler)
        {
            if (opcode == null) throw new ArgumentNullException(nameof(opcode));

            // A null handler registers the opcode with the plain status response.

            lock (_registrationLock)
            {
                _customHandlers[opcode] = commandCompleteHandler;
            }
        }

        public bool RemoveCustomHciCommand(CommandOpcode opcode)
        {
            lock (_registrationLock)
            {
                return _customHandlers.Remove(opcode);
            }
        }

        public bool IsHciCommandRegistered(CommandOpcode opcode)
        {
            lock (_registrationLock)
            {
                return _customHandlers.ContainsKey(opcode);
            }
        }

        public void SetLeStartEncryptionConnectionHandle(ConnectionHandle connectionHandle)
        {
            _leStartEncryptionConnectionHandle = connectionHandle;
        }

        public void ResetLeStartEncryptionConnectionHandle()
        {
            _leStartEncryptionConnectionHandle = null;
        }

        public void EnableScanMerging(bool enable)
        {
            _scanMergingEnabled = enable;
            _scanReportMerger.Clear();
        }

        public virtual void Dispose()
        {
            OnVendorEventReceived = null;
        }

        /// <summary>
        /// Num_HCI_Command_Packets, the opcode (2 bytes), then the return parameters from index 3.
        /// </summary>
        private void ProcessCommandComplete(byte[] eventData, IncomingPacketInfo packetInfo)
        {
            _commandManager.SetCommandBuffers(eventData[0]);

            var opcode = CommandOpcode.FromValue(BitConverter.ToUInt16(eventData, 1));
            if (opcode == null || opcode == CommandOpcode.NOP)
            {
                return;
            }

            CreateFromDataHandler handler;
            lock (_registrationLock)
            {
                if (!_customHandlers.TryGetValue(opcode, out handler))
                {
                    _commandCompleteHandlers.TryGetValue(opcode, out handler);
                }
            }

            var response = handler != null
                ? handler(eventData, 3, packetInfo)
                : HciStatusResponse.CreateFromData(opcode, eventData, 3, packetInfo);

            _commandManager.FindAndSignalPendingCommand(opcode, response);
        }

        /// <summary>
        /// Status, Num_HCI_Command_Packets, then the opcode (2 bytes).
        /// </summary>
        private void ProcessCommandStatus(byte[] eventData)
        {
            var status = eventData[0];
            _commandManager.SetCommandBuffers(eventData[1]);

            var opcode = CommandOpcode.FromValue(BitConverter.ToUInt16(eventData, 2));
            if (opcode == null || opcode == CommandOpcode.NOP)
            {
                return;
            }

            var connectionHandle = opcode == CommandOpcode.LeStartEncryption && _leStartEncryptionConnectionHandle.HasValue
                ? _leStartEncryptionConnectionHandle.Value.Value
                : CommandResponseBase.NoConnectionHandle;

            CommandResponseBase response = status == (byte)HciErrorCode.Success
                ? new CommandStatusResponse(opcode, status, connectionHandle)
                : new CommandStatusErrorResponse(opcode, status, connectionHandle);

            _commandManager.FindAndSignalPendingCommand(opcode, response);
        }

        private static string GetOpcodeText(ushort opcodeValue, byte[] fullBuffer, int index)
        {
            var opcode = CommandOpcode.FromValue(opcodeValue);
            var name = opcode == null ? $"0x{opcodeValue:X4}" : opcode.Name;
            var data = fullBuffer != null && index < fullBuffer.Length ? fullBuffer.Skip(index).ToArray().ToHexString() : string.Empty;
            return $"{name} {data}".TrimEnd();
        }
    }
}
