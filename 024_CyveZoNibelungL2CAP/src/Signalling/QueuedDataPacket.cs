/*
 * Immutable queued data packet for one connection and channel. It adds a sequence number, a start
 * index, the data array and a longest-fragment value, all stored exactly as given without checks.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using CyveZo.Nibelung.Core.Domain;

namespace CyveZo.Nibelung.L2CAP.Signalling
{
    public class QueuedDataPacket : QueuedPackage
    {
        public long DataPacketSequenceNo { get; }
        
        public int StartIndex { get; }
        
        public byte[] Data { get; }
        
        public int LongestFragment { get; }
        
        public QueuedDataPacket(ConnectionHandle connectionHandle, ushort channelId, long dataPacketSequenceNo, int startIndex, byte[] data, int longestFragment)
            : base(connectionHandle, channelId)
        {
            DataPacketSequenceNo = dataPacketSequenceNo;
            StartIndex = startIndex;
            // The array is stored by reference, not copied.
            Data = data;
            LongestFragment = longestFragment;
        }

        #region Overrides of Object

        /// <inheritdoc />
        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            // Leaves out Data and the base class's connection handle and channel.
            return String.Format("QueuedDataPacket: {0}: {1}, {2}: {3}, {4}: {5}",
                                 nameof(DataPacketSequenceNo), DataPacketSequenceNo,
                                 nameof(StartIndex), StartIndex,
                                 nameof(LongestFragment), LongestFragment
                                );
        }

        #endregion
    }
}
