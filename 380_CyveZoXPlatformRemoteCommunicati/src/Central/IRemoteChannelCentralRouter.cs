using System;
using System.Threading.Tasks;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Central
{
    using Domain.BaseClasses;
    using Domain.System;

    /// <summary>
    /// The central's router: sends commands to the peripheral and hands received events to the
    /// registered dispatcher.
    /// </summary>
    public interface IRemoteChannelCentralRouter : IDisposable
    {
        RemoteCommunicationSystemState State { get; }

        void RegisterEventDispatcher(IEventDispatcher eventDispatcher);

        Task<T> SendAsync<T>(CommandBase command, TimeSpan timeout) where T : ResponseBase;

        Task SendAsync(EventBase eventbase);
    }
}
