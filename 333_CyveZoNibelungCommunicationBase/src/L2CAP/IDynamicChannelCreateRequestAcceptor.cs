/*
 * Answers an incoming channel request: accept with local channel data to get the channel, or
 * reject with a result code.
 */
using CyveZo.Nibelung.Communication.Base.L2CAP.Response;

namespace CyveZo.Nibelung.Communication.Base.L2CAP {
    public interface IDynamicChannelCreateRequestAcceptor
    {
        IConnectionOrientedChannel AcceptConnection(MutableDynamicChannelData localChannelData);

        void RejectConnection(LeCreditBasedConnectionResult result);
    }
}
