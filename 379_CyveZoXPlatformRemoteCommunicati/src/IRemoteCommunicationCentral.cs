using System;
using System.Threading.Tasks;
using CyveZo.XPlatform.RemoteCommunication.Contracts;
using CyveZo.XPlatform.RemoteCommunication.Domain.Central;

namespace CyveZo.XPlatform.RemoteCommunication.Central
{
    /// <summary>
    /// Central end of the remote link: InitializeAsync agrees the protocol version, StartAsync
    /// resets the peripheral, GetByType hands out the managers that run over the link.
    /// </summary>
    public interface IRemoteCommunicationCentral : IDisposable
    {
        Task StartAsync();

        Task InitializeAsync();

        T GetByType<T>() where T : class;

        T GetByType<T>(Func<IRemoteChannelCentralRouter, ICommandManager, IDispatcher, T> factory);

        T GetByType<T>(Func<IRemoteChannelCentralRouter, ICommandManager, IRemoteChannel, IDispatcher, T> factory);
    }
}
