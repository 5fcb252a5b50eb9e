/*
 * Builds a RemoteCommunicationCentral from a channel, passing the optional logger factory,
 * serializer and settings through unchanged, including null when the caller leaves them out.
 */
using CyveZo.XPlatform.Logging;
using CyveZo.XPlatform.RemoteCommunication.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Domain.JSON;
using CyveZo.XPlatform.RemoteCommunication.Domain.System;

namespace CyveZo.XPlatform.RemoteCommunication.Central
{
    public class RemoteCommunicationCentralFactory : IRemoteCommunicationCentralFactory
    {
        public IRemoteCommunicationCentral Create(IRemoteChannel channel, ILoggerFactory loggerFactory = null, IRemoteCommunicationSerializer serializer = null, ICentralSettings settings = null)
        {
            return new RemoteCommunicationCentral(channel, loggerFactory, serializer, settings);
        }
    }
}
