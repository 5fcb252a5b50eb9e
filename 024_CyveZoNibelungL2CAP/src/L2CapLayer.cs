/*
 * Sits between the HCI communicator and the channel objects, registering itself as the
 * communicator's L2CAP receiver in the constructor. Inbound ACL data arrives in DispatchL2CAPData
 * and is reassembled per connection handle from start and continuation fragments.
 * FullPacketReceived then checks the header length and lets an optional preprocessor rewrite or
 * reject the PDU. It routes the PDU to the subscribed channel, or to the dynamic-channel
 * dispatcher for reserved ids, or drops it with a log entry. Outbound payloads from channels get a
 * 4-byte length and channel-id header in CreatePacketWithHeader before going to the communicator.
 * Subscriptions and reservations live in a ChannelReceiverMap owned by this instance.
 */
using NLog;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Core;
using CyveZo.Nibelung.Core.Domain;
using CyveZo.Nibelung.HCI;
using CyveZo.Nibelung.L2CAP.Signalling;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CyveZo.Nibelung.L2CAP
{
    internal class L2CapLayer : IL2CapLayer, IL2CapReceiver, IDisposable
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Ids in this set make L2CapChannel.Unsubscribe throw instead of removing the
        /// subscription.
        /// </summary>
        private static readonly HashSet<ushort> FixedChannels = new HashSet<ushort>
        {
            4,
            5,
            6
        };

        private readonly ICommunicator _communicator;
        private readonly IDynamicChannelDispatcher _dynamicChannelDispatcher;

        private readonly IChannelReceiverMap _channelReceiverMap;
        /// <summary>
        /// PDUs for these ids that have no subscriber are dropped with only a trace log.
        /// </summary>
        private readonly HashSet<ushort> _channelsToIgnore = new HashSet<ushort>
        {
            42
        };

        private bool _disposed;

        /// <summary>
        /// Holds at most one unfinished PDU per connection handle. An entry lives from its first
        /// fragment until the final continuation completes it or a new start fragment replaces it.
        /// </summary>
        private readonly ConcurrentDictionary<ConnectionHandle, FragmentedData> _l2CapContinuationData;
        
        /// <summary>
        /// Optional hook run on each complete PDU that passes the length check, before routing; see
        /// HandlePreProcessReceivedData.
        /// </summary>
        public PreProcessReceivedDataDelegate PreProcessReceivedData { get; set; }

        public L2CapLayer(ICommunicator communicator, IDynamicChannelDispatcher dynamicChannelDispatcher)
        {
            _communicator = communicator ?? throw new ArgumentNullException(nameof(communicator));
            _dynamicChannelDispatcher = dynamicChannelDispatcher ?? throw new ArgumentNullException(nameof(dynamicChannelDispatcher));

            _channelReceiverMap = new ChannelReceiverMap();
            _l2CapContinuationData = new ConcurrentDictionary<ConnectionHandle, FragmentedData>();

            // Registration comes last among the setup steps, so every field used on the receive
            // path is already assigned.
            _communicator.SetL2CapReceiver(this);

            Logger.Debug("L2CAP Layer up and running!");
            Logger.Debug("The following L2CAP channels will be silently ignored: {0}{1}", Environment.NewLine, GetIgnoreChannels());
        }

        public bool IsChannelActive(ushort channelId)
        {
            return _channelReceiverMap.IsChannelActive(channelId);
        }

        public ushort ReserveNextAvailableChannel()
        {
            return _channelReceiverMap.ReserveNextAvailableChannel();
        }

        public void RemoveReservedChannel(ushort channelId)
        {
            _channelReceiverMap.RemoveReservedChannel(channelId);
        }

        public bool IsFixedChannel(ushort channelId)
        {
            return FixedChannels.Contains(channelId);
        }

        public IL2CapChannel SubscribeToChannel(ushort channelId)
        {
            // Creates a plain channel marked incoming. Unlike the connection-oriented overload,
            // its data goes straight to its callback without passing through the dispatcher.
            var l2CapChannel = new L2CapChannel(channelId, this, true, "<source>");
            return SubscribeToChannel(channelId, l2CapChannel);
        }
        
        public IL2CapChannel SubscribeToChannel(ConnectionHandle connectionHandle, ushort channelId, ushort maxSduSize, ushort maxPduSize)
        {
            // Channel 0 is rejected, and both sizes must be at least 23 bytes, the same limits
            // L2CapConnectionOrientedChannel enforces, so bad input fails before a channel is
            // built.
            if (channelId == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(channelId), "Cannot subscribe to channel 0");
            }

            if (maxSduSize < 23)
                throw new ArgumentOutOfRangeException(nameof(maxSduSize), "Max Sdu size must be at least 23 bytes");
            if (maxPduSize < 23)
                throw new ArgumentOutOfRangeException(nameof(maxPduSize), "MPS must be at least 23 bytes");

            Logger.Debug("SubscribeToChannel: Subscribing to channel {0} ({1})", channelId, (L2CapChannels)channelId);

            // Captured before subscribing, so the overwrite warning below is judged on the id's
            // state before this call.
            var isReserved = _channelReceiverMap.IsReservedChannel(channelId);

            // create new L2CAP channel with a reference back to this instance of the L2CAP layer
            var l2CapChannel = new L2CapConnectionOrientedChannel(connectionHandle, channelId, this, maxSduSize, maxPduSize, true, _dynamicChannelDispatcher, "<source>");

            // try to subscribe to channel
            if (!_channelReceiverMap.SubscribeToChannel(channelId, l2CapChannel) && !isReserved)
            {
                // warn if someone has subscribed to this channel already
                Logger.Warn("Overwriting L2CAP handler for channel {0} ({1})", channelId, (L2CapChannels)channelId);
            }

            return l2CapChannel;
        }

        public IL2CapChannel GetChannelSubscriber(ushort channelId)
        {
            Logger.Debug($"GetChannelSubscriber: Channel {channelId}");
            return _channelReceiverMap.GetSubscriber(channelId);
        }

        public void RemoveSubscription(ushort channelId, IL2CapChannel channel)
        {
            Logger.Debug("RemoveSubscription: Unsubscribing from channel {0} ({1})", channelId, (L2CapChannels)channelId);
            _channelReceiverMap.RemoveSubscription(channelId, channel);
        }
        
        public void DispatchL2CAPData(ConnectionHandle connectionHandle, long dataPacketSequenceNo, AclPacketBoundaryFlags pbFlags, byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace($"DispatchL2CAPData: {data.Length} bytes, pbFlags: {pbFlags}");
            }

            // Only the ContinuingFragment flag selects the continuation path; any other flag
            // combination starts a new PDU.
            if (pbFlags.HasFlag(AclPacketBoundaryFlags.ContinuingFragment))
            {
                HandleContinuationPacket(connectionHandle, dataPacketSequenceNo, data);
            }
            else
            {
                HandleStartPacket(connectionHandle, dataPacketSequenceNo, data);
            }
        }
        
        /// <exception cref="SignalTimeoutException"></exception>
        /// <exception cref="SignalCancelledException"></exception>    
        /// <exception cref="ObjectDisposedException"></exception>        
        public void SendData(ConnectionHandle connectionHandle, ushort channelId, byte[] data, IL2CapEvent signalSendAckIl2CapEvent, bool ownsEvent, int customPduSize = -1)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace("SendData(Connection Handle: {0}, ChannelId: {1}, data: {2}, Ack: {3})", connectionHandle, channelId, LoggingHelpers.DebugBufferToString(data), signalSendAckIl2CapEvent != null ? "Yes" : "No");
            }

            // Example: channelId 0x0040 with a 3-byte payload produces 03 00 40 00 followed by the
            // payload.
            var fullPackage = CreatePacketWithHeader(channelId, data);
            
            // The ack event and the ownership flag go to the communicator unchanged.
            _communicator.SendData(connectionHandle, fullPackage, signalSendAckIl2CapEvent, ownsEvent);
        }

        /// <exception cref="SignalTimeoutException"></exception>        
        /// <exception cref="SignalCancelledException"></exception>
        /// <exception cref="ObjectDisposedException"></exception>
        public async Task SendDataAsync(ConnectionHandle connectionHandle, ushort channelId, byte[] data, IL2CapEvent signalSendAckIl2CapEvent, bool ownsEvent, int customPduSize = -1)
        {
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }

            if (Logger.IsDebugEnabled)
            {
                Logger.Debug("SendDataAsync(Connection Handle: {0}, ChannelId: {1}, data: {2}, Ack: {3})", connectionHandle, channelId, LoggingHelpers.DebugBufferToString(data), signalSendAckIl2CapEvent != null ? "Yes" : "No");
            }

            var fullPackage = CreatePacketWithHeader(channelId, data);
            // Same framing as SendData; the send is awaited without capturing the caller's
            // synchronization context.
            await _communicator.SendDataAsync(connectionHandle, fullPackage, signalSendAckIl2CapEvent, ownsEvent).ConfigureAwait(false);
        }

        /// <summary>
        /// Shared subscribe path for an already built channel, used by the plain public overload;
        /// the connection-oriented overload repeats these steps inline.
        /// </summary>
        internal IL2CapChannel SubscribeToChannel(ushort channelId, IL2CapChannel channel)
        {
            if (channel == null)
            {
                throw new ArgumentNullException(nameof(channel));
            }

            if (channelId == 0)
            {
                throw new ArgumentOutOfRangeException(nameof(channelId), "Cannot subscribe to channel 0");
            }

            Logger.Debug("SubscribeToChannel: Subscribing to channel {0} ({1})", channelId, (L2CapChannels)channelId);

            // A false result from the map is logged as an overwrite unless the id was reserved
            // before this call; in every case the given channel is returned.
            var isReserved = _channelReceiverMap.IsReservedChannel(channelId);

            // try to subscribe to channel
            if (!_channelReceiverMap.SubscribeToChannel(channelId, channel) && !isReserved)
            {
                // warn if someone has subscribed to this channel already
                Logger.Warn("Overwriting L2CAP handler for channel {0} ({1})", channelId, (L2CapChannels)channelId);
            }

            return channel;
        }

        /// <summary>
        /// Builds the 4-byte basic header, both fields with the low byte first, followed by a copy
        /// of data.
        /// </summary>
        private static byte[] CreatePacketWithHeader(ushort channelId, byte[] data)
        {
            int length = data.Length;
            var fullPackage = new byte[4 + length];
            /* Length, 16-bit */
            fullPackage[0] = (byte)(length & 0xFF);
            // Example: a payload length of 300 (0x012C) is written as 2C 01.
            fullPackage[1] = (byte)(length >> 8);

            /* Channel ID, 16-bit */
            fullPackage[2] = (byte)(channelId & 0xFF);
            fullPackage[3] = (byte)(channelId >> 8);

            Array.Copy(data, 0, fullPackage, 4, length);
            return fullPackage;
        }

        private void HandleStartPacket(ConnectionHandle connectionHandle, long dataPacketSequenceNo, byte[] data)
        {
            // Fragments shorter than the header cannot be parsed and are dropped before any
            // pending reassembly is touched.
            if (data.Length < 4)
            {
                Logger.Error("Invalid L2CAP data received. Skipping!");
                return;
            }

            // The length field counts payload bytes only, so a complete PDU occupies length + 4
            // bytes.
            var length = BitConverter.ToUInt16(data, 0);
            var channelId = BitConverter.ToUInt16(data, 2);

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace($"L2CAP header: L2CAP Channel Id: {channelId,-3}, Length: {length}", length, channelId);
            }

            if (_l2CapContinuationData.ContainsKey(connectionHandle))
            {
                // should never happend? The HCI layer should prevent
                // this since FirstFragment means "The first ACL fragment of the higher layer message (start of a new non-automatically flushable packet)"
                Logger.Error("L2CAP Start-packet received when Continuation-Packet was expected for Connection Handle: {0}. Removing old one!", connectionHandle);
                // A start fragment arriving while a PDU is still being assembled discards the
                // unfinished one, and its bytes are lost.
                _l2CapContinuationData.TryRemove(connectionHandle, out var l2CapFragmentedData);
            }

            // wait until full package is receieved
            if (length <= data.Length - 4)
            {
                // Example: length 10 in a 14-byte fragment is complete and delivered at once, with
                // the fragment size as longestFragment. A fragment longer than length + 4 also
                // lands here and is then dropped by the length check in FullPacketReceived.
                FullPacketReceived(connectionHandle, dataPacketSequenceNo, data, data.Length);
            }
            else
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace($"Received first L2CAP packet for Connection Handle: {connectionHandle}. Total Length: {length}. First part length: {data.Length}");
                }

                // Example: length 100 with a 27-byte first fragment allocates a 104-byte buffer
                // and stores 27 bytes; continuations must supply the remaining 77.
                var continuationData = new FragmentedData(length + 4);
                _l2CapContinuationData[connectionHandle] = continuationData;
                // AddData returns true once the buffer is complete. The comparison above has
                // already ruled that out for a first fragment, so true here is treated as an
                // internal error.
                if (continuationData.AddData(data))
                {
                    Logger.Warn($"L2CAP buffer Length mismatch");
                    throw new InvalidOperationException("Length mismatch - should never happened!");
                }
            }
        }

        private void HandleContinuationPacket(ConnectionHandle connectionHandle, long dataPacketSequenceNo, byte[] data)
        {
            // Continuations without a pending start fragment, such as after a too-short or
            // replaced start, are discarded.
            if (!_l2CapContinuationData.TryGetValue(connectionHandle, out var continuationData))
            {
                Logger.Error("Received a unexpected continuation packet for Connection Handle: {0}. Skipping!", connectionHandle);
                return;
            }

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace("Buffering data for Connection Handle: {0}. Data Length: {1}", connectionHandle, data.Length);
            }

            if (continuationData.AddData(data))
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace("Received final data packet for Connection Handle: {0}. Total Length: {1}", connectionHandle, continuationData.Buffer.Length);
                }

                // The entry is removed before delivery so that the next start fragment on this
                // handle is not taken for an interrupted reassembly.
                _l2CapContinuationData.TryRemove(connectionHandle, out var removed);

                FullPacketReceived(connectionHandle, dataPacketSequenceNo, continuationData.Buffer, continuationData.LongestFragment);
            }
        }

        private void FullPacketReceived(ConnectionHandle connectionHandle, long dataPacketSequenceNo, byte[] data, int longestFragment)
        {
            // Rechecks the header against the actual buffer and drops the PDU on any mismatch.
            // Example: length 10 with a 14-byte buffer passes, but with a 15-byte buffer it is
            // dropped.
            var length = BitConverter.ToUInt16(data, 0);
            var calculatedLength = data.Length - 4;
            if (length != calculatedLength)
            {
                Logger.Error("L2CAP PDU Length mismatch! Length field: {0}, Expected length: {1}", length, calculatedLength);
                return;
            }

            var channelId = BitConverter.ToUInt16(data, 2);

            // Channel 0 only triggers a warning; the PDU is still routed like any other id.
            if (channelId == 0)
            {
                Logger.Warn("Received L2CAP data invalid channel 0 (full package " + data.ToHexString() + ")");
            }

            // handle callback for pre-processing received data
            var preProcessor = PreProcessReceivedData;
            // The property is copied to a local first, so the null check and the call use the same
            // delegate.
            if (preProcessor != null)
            {
                // length and channelId are passed by ref, so routing below uses the header of
                // whichever data the preprocessing step returns.
                data = HandlePreProcessReceivedData(ref length, ref channelId, data, preProcessor);

                // null means that the callback has decided to push the data back into the queue
                // this is useful in case the modified data is unsuitable for the applied stack.
                if (data == null)
                {
                    Logger.Info("Received L2CAP data was rejected by PreprocessReceivedData handler!");
                    return;
                }
            }

            // Only subscribers that are L2CapChannel instances receive data here. startIndex is
            // the header length, so the channel copies just the payload; any other subscriber type
            // falls to the else branch.
            if (_channelReceiverMap.GetSubscriber(channelId) is L2CapChannel l2CapChannel)
            {
                if (Logger.IsDebugEnabled)
                {
                    Logger.Debug($"Dispatching L2CAP Data for channel '{(L2CapChannels)channelId}' (0x{channelId}) [{data.Length} bytes] : {data.ToHexString()}");
                }

                l2CapChannel.DataReceived(data, longestFragment, connectionHandle, dataPacketSequenceNo, L2CapConsts.L2CapHeaderLength);
            }
            else
            {
                // Unsubscribed ids in the ignore set are dropped with only a trace message. Other
                // ids go to the dynamic dispatcher if they are reserved for this connection, and
                // are otherwise logged as unconfigured.
                if (!_channelsToIgnore.Contains(channelId))
                {
                    // unknown channel - maybe it is a dynamically configurable channel?
                    if (_dynamicChannelDispatcher.IsReservedChannel(connectionHandle, channelId))
                    {
                        if (Logger.IsDebugEnabled)
                        {
                            Logger.Debug($"Received data for queuing channel. Connection Handle: {connectionHandle}, Channel Id: {channelId}");
                        }
                        // The dispatcher receives the full PDU plus the payload offset;
                        // connection-oriented channels pick dispatched packets up through
                        // OnPacketDispatch.
                        _dynamicChannelDispatcher.DispatchChannelData(connectionHandle, channelId, dataPacketSequenceNo, L2CapConsts.L2CapHeaderLength, data, longestFragment);
                    }
                    else
                    {
                        if(Logger.IsWarnEnabled)
                        {
                            Logger.Warn($"L2CAP data received channel not configured. Connection Handle: {connectionHandle}, Channel Id: {channelId}, Data: {LoggingHelpers.DebugBufferToString(data)}");
                        }
                    }
                }
                else if (Logger.IsTraceEnabled)
                {
                    Logger.Trace($"L2CAP data for ignore-channel '{channelId}'. Ignoring!");
                }
            }
        }

        /// <summary>
        /// Clones data before calling the preprocessor, since the callback may change the array in
        /// place and invalid output must fall back to the untouched original.
        /// </summary>
        private static byte[] HandlePreProcessReceivedData(ref ushort length, ref ushort channelId, byte[] data, PreProcessReceivedDataDelegate preProcessor)
        {
            var backupData = data.ToArray(); // clone

            // invoke callback, give the user a chance to intercept/modify the data
            data = preProcessor(channelId, data);
            // A null result is passed up unchanged, and FullPacketReceived treats it as a
            // rejection and stops.
            if (data == null)
            {
                return null;
            }

            if (Logger.IsInfoEnabled)
            {
                Logger.Info($"Received modified data from PreprocessReceivedData handler. New data: {data.ToHexString()}");
            }

            // Output shorter than a header, or whose length field disagrees with its size, is not
            // used: the clone is returned, and length and channelId keep their original values.
            if (data.Length < 4)
            {
                if (Logger.IsErrorEnabled)
                {
                    Logger.Error($"PreprocessReceivedData returned bad data (too short): {data.ToHexString()}. Skipping!");
                }
                
                // the modified data is invalid if it is too short, so just return the original data in this case
                return backupData;
            }

            var newLength = BitConverter.ToUInt16(data, 0);
            var calculatedLength = data.Length - 4;
            if (newLength != calculatedLength)
            {
                Logger.Error("L2CAP PDU Length mismatch! Length field: {0}, Expected length: {1}. Skipping!", newLength, calculatedLength);

                // invalid data because of wrong length, so just return the original data in this case
                return backupData;
            }

            // Only validated output updates the caller's length and channel id, so a rewritten
            // header can send the PDU to a different channel.
            length = newLength;

            channelId = BitConverter.ToUInt16(data, 2);

            // As in FullPacketReceived, channel 0 is only warned about and the data is still
            // returned.
            if (channelId == 0)
            {
                if (Logger.IsWarnEnabled)
                {
                    Logger.Warn("Received (from PreprocessReceivedData) L2CAP data invalid channel 0 (full package " + data.ToHexString() + ")");
                }
            }

            return data;
        }

        private string GetIgnoreChannels()
        {
            // Builds a comma-separated list of the ignored ids for the startup log.
            return string.Join(", ", _channelsToIgnore.Select(c => c.ToString()));
        }

        public void Dispose()
        {
            // Marks the layer and logs once; repeated calls do nothing.
            if (!_disposed)
            {
                _disposed = true;
                Logger.Debug("L2CAP Layer stopped");
            }
        }
    }
}
