/*
 * Channel names; SignalPacket maps five to classes and the rest to text.
 */
namespace CyveZo.XPlatform.OpenTok.Signals;

public enum DataChannel
{
    Undefined,
    HandShakeInfo,
    ChatMessage,
    CommandRq,
    CommandRs,
    ActionInfoMessage,
    RemoteFittingData,
    DS,
    Pairing,
}
