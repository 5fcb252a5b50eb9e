/*
 * Result of receiving on a dynamic channel; zero is success.
 */
namespace CyveZo.Nibelung.Communication.Base.L2CAP {
    public enum DynamicChannelReceivedStatus
    {
        Success = 0,
        DataTooBig = 1,
        OutOfReceiverCredits = 2
    }
}
