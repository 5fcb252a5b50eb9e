/*
 * Holds a dynamic channel's id, SDU size, PDU size and credits, optionally tied to an
 * IL2CapChannel. It is built either from raw values or from a channel; the channel supplies the
 * Cid, and in the two-argument form the sizes as well. Only Credits can change after construction,
 * and only from inside the assembly. Dispose drops the channel reference, zeroes Credits and
 * switches ToString to a short disposed form.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace CyveZo.Nibelung.Communication.Base.L2CAP
{
    public sealed class DynamicChannelData : IDynamicChannelDataEx, IDisposable
    {
        private IL2CapChannel _channel;
        private bool _disposed;

        public ushort Cid { get; }
        public ushort SduSize { get; }
        public ushort PduSize { get; }
        public ushort Credits { get; internal set; }

        /// <summary>
        /// Reachable only through IDynamicChannelDataEx. It hands out the wrapped channel only when
        /// T is exactly IL2CapChannel; any other T, data built from raw values, or a disposed
        /// instance yields null.
        /// </summary>
        [DebuggerStepThrough]
        [EditorBrowsable(EditorBrowsableState.Never)]
        T IDynamicChannelDataEx.GetByType<T>()
        {
            if (typeof(T) == typeof(IL2CapChannel))
                return _channel as T;
            return null;
        }

        public DynamicChannelData(ushort cid, ushort sduSize, ushort pduSize, ushort credits)
        {
            Cid = cid;
            SduSize = sduSize;
            PduSize = pduSize;
            Credits = credits;
        }

        public DynamicChannelData(IL2CapChannel channel, ushort sduSize, ushort pduSize, ushort credits)
        {
            _channel = channel ?? throw new ArgumentNullException(nameof(channel));
            Cid = _channel.ChannelId;
            SduSize = sduSize;
            PduSize = pduSize;
            Credits = credits;
        }

        public DynamicChannelData(IL2CapChannel channel, ushort credits)
        {
            _channel = channel ?? throw new ArgumentNullException(nameof(channel));
            Cid = _channel.ChannelId;
            SduSize = channel.MaxSduSize;
            PduSize = channel.MaxPduSize;
            Credits = credits;
        }

        public override string ToString()
        {
            return !_disposed
                ? $"Channel: {Cid}, {nameof(SduSize)}: {SduSize}, {nameof(PduSize)}: {PduSize}, {nameof(Credits)}: {Credits}"
                : $"Channel: {Cid} - Disposed";
        }

        public void Dispose()
        {
            _channel = null;
            Credits = 0;
            _disposed = true;
        }
    }
}
