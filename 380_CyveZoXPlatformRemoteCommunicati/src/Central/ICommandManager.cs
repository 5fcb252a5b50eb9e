using System;
using System.Threading.Tasks;

namespace CyveZo.XPlatform.RemoteCommunication.Domain.Central
{
    using Domain.BaseClasses;

    /// <summary>
    /// Sends commands to the remote peripheral and waits for their responses.
    /// </summary>
    public interface ICommandManager
    {
        /// <summary>
        /// Sends the command and returns its response, waiting the default time.
        /// </summary>
        Task<T> SendAsync<T>(CommandBase command) where T : ResponseBase;

        /// <summary>
        /// Sends the command and returns its response, waiting at most <paramref name="timeout"/>.
        /// </summary>
        Task<T> SendAsync<T>(CommandBase command, TimeSpan timeout) where T : ResponseBase;
    }
}
