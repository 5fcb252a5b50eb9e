/*
 * Settable counterpart of DynamicChannelData, holding a channel id, SDU size, MPS size and
 * credits. DynamicChannelCreateRequestEventArgs seeds one from the requester and lets
 * AcceptConnection overwrite single fields before passing it to the acceptor. No value is
 * range-checked.
 */
using System.Diagnostics.CodeAnalysis;

namespace CyveZo.Nibelung.Communication.Base.L2CAP
{
    public class MutableDynamicChannelData
    {
        public ushort Cid { get; set; }
        public ushort SduSize { get; set; }
        public ushort MpsSize { get; set; }
        public ushort Credits { get; set; }

        public MutableDynamicChannelData(ushort cid, ushort sduSize, ushort mpsSize, ushort credits)
        {
            Cid = cid;
            SduSize = sduSize;
            MpsSize = mpsSize;
            Credits = credits;
        }

        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            return $"Channel: {Cid}, {nameof(SduSize)}: {SduSize}, {nameof(MpsSize)}: {MpsSize}, {nameof(Credits)}: {Credits}";
        }
    }
}
