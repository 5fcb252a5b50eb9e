/*
 * Maps a channel's received bytes to a new byte array; used by IL2CapLayer.
 */
using CyveZo.Nibelung.Communication.Base.HCI;

#pragma warning disable 1591
namespace CyveZo.Nibelung.Communication.Base.L2CAP
{
    public delegate byte[] PreProcessReceivedDataDelegate(ushort channelId, byte[] data);
}
