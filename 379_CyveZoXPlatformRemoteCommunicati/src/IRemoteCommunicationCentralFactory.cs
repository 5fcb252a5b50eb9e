using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Domain.JSON;
using CyveZo.XPlatform.RemoteCommunication.Domain.System;

namespace CyveZo.XPlatform.RemoteCommunication.Central
{
    public interface IRemoteCommunicationCentralFactory
    {
        IRemoteCommunicationCentral Create(IRemoteChannel channel, ILoggerFactory loggerFactory = null, IRemoteCommunicationSerializer serializer = null, ICentralSettings settings = null);
    }
}
