/*
 * Connection-oriented L2CAP channel that checks and stores the SDU and PDU sizes it is given and
 * splits inbound data by direction. Incoming channels hand each received PDU to the shared
 * dynamic-channel dispatcher instead of calling the user callback directly. The dispatcher later
 * raises OnPacketDispatch, and this channel picks out packets for its own connection handle and
 * channel id and feeds them into the base delivery path. Outgoing channels deliver straight to the
 * base class. Dispose detaches the dispatcher handler before the base class clears the callback.
 */
using System;
using CyveZo.Nibelung.Communication.Base.L2CAP;
using CyveZo.Nibelung.Core.Domain;
using NLog;
using CyveZo.Nibelung.L2CAP.Signalling;

namespace CyveZo.Nibelung.L2CAP
{
    public class L2CapConnectionOrientedChannel : L2CapChannel
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly ConnectionHandle _connectionHandle;
        private readonly IDynamicChannelDispatcher _dynamicChannelDispatcher;

        /// <param name="maxSduSize">Maximum size of an SDU (including the header, so effective payload will be 4 bytes less)</param>
        /// <param name="maxPduSize">Maximum size of a PDU (I-Frame) (a.k.a. MPS)</param>
        public L2CapConnectionOrientedChannel(ConnectionHandle connectionHandle, ushort channelId, IL2CapLayer l2CapLayer, ushort maxSduSize, ushort maxPduSize, bool incomingChannel, IDynamicChannelDispatcher dynamicChannelDispatcher, string name = null) : base(channelId, l2CapLayer, incomingChannel, name)
        {
            // Both sizes must be at least 23 bytes; smaller values throw before any state is
            // stored or the dispatcher handler is attached.
            if (maxSduSize < 23)
                throw new ArgumentOutOfRangeException(nameof(MaxSduSize), "Max SDU size must be at least 23 bytes");
            if (maxPduSize < 23)
                throw new ArgumentOutOfRangeException(nameof(MaxPduSize), "MPS must be at least 23 bytes");

            _connectionHandle = connectionHandle;
            _dynamicChannelDispatcher = dynamicChannelDispatcher ?? throw new ArgumentNullException(nameof(dynamicChannelDispatcher));

            MaxSduSize = maxSduSize;
            MaxPduSize = maxPduSize;

            // Every channel of this type listens to the same dispatcher event, so the handler
            // below has to filter on connection handle and channel id.
            _dynamicChannelDispatcher.OnPacketDispatch += DynamicChannelDispatcherOnPacketDispatch;
        }

        public override void DataReceived(byte[] data, int longestFragment, ConnectionHandle connectionHandle, long dataPacketSequenceNo, int startIndex)
        {
            // Example: the layer's connection-oriented subscribe passes incomingChannel true, so
            // that channel's data is handed to the dispatcher first and reaches the callback only
            // when the dispatcher raises OnPacketDispatch.
            if (IncomingChannel)
            {
                // push updates to caller
                _dynamicChannelDispatcher.DispatchChannelData(connectionHandle, ChannelId, dataPacketSequenceNo, startIndex, data, longestFragment);
            }
            else
            {
                base.DataReceived(data, longestFragment, connectionHandle, dataPacketSequenceNo, startIndex);
            }
        }

        private void DynamicChannelDispatcherOnPacketDispatch(object sender, DynamicDispatchedPacketEventArgs e)
        {
            // Packets for other connections or channel ids are ignored and left for other
            // listeners.
            if (e.MatchChannel(_connectionHandle, ChannelId))
            {
                if (e.Packet is QueuedDataPacket packet)
                {
                    try
                    {
                        // Calls base.DataReceived rather than the override; otherwise an incoming
                        // channel would hand the packet back to the dispatcher again.
                        base.DataReceived(packet.Data, packet.LongestFragment, packet.ConnectionHandle, packet.DataPacketSequenceNo, packet.StartIndex);
                    }
                    catch (Exception exception)
                    {
                        Logger.Error(exception, "Data receiver error: " + exception.Message);
                    }

                    // Handled is set even when delivery threw, so a failed delivery still marks
                    // the packet as taken by this channel.
                    e.Handled = true;
                }
                else
                {
                    // Other packet types matching this channel are logged, and Handled stays
                    // unset.
                    Logger.Warn($"Received queued-up unexpected package: {e.Packet}");
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Detached on every call, regardless of disposing, so the dispatcher stops invoking
            // this object.
            _dynamicChannelDispatcher.OnPacketDispatch -= DynamicChannelDispatcherOnPacketDispatch;
            base.Dispose(disposing);
        }
    }
}
