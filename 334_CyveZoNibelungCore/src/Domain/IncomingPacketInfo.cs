/*
 * Holds an immutable pair of sequence number and timestamp for one received packet, exposed
 * through read-only properties.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace CyveZo.Nibelung.Core.Domain
{
    /// <summary>
    /// Stores a record of an received packet, mainly for debugging purposes.
    /// </summary>
    public class IncomingPacketInfo
    {
        private readonly long _sequenceNr;
        private readonly DateTime _timestamp;

        public long SequenceNr
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [DebuggerStepThrough]
            get => _sequenceNr;
        }

        public DateTime Timestamp
        {
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            [DebuggerStepThrough]
            get => _timestamp;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IncomingPacketInfo(long sequenceNr, DateTime timestamp)
        {
            // Negative sequence numbers throw; zero is accepted.
            if (sequenceNr < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(sequenceNr));
            }

            _sequenceNr = sequenceNr;
            // The timestamp is stored as given, with no check or conversion of its DateTimeKind.
            _timestamp = timestamp;
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            // Renders as the sequence number and the timestamp separated by a slash, with the
            // timestamp in the current culture's default format.
            return $"SeqNo: {SequenceNr} / {Timestamp}";
        }
    }
}
