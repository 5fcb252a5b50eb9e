using System;
using System.Threading.Tasks;
using SharedLib.Models;

namespace CyveZo.Fuse2.Hosts.Interfaces
{
    /// <summary>
    /// The office system's module API as one connection: handlers for its notifications are
    /// registered under an identifier, per notification kind.
    /// </summary>
    public interface IModuleApiWrapperBase
    {
        Task RegisterAction(Guid identifier, Func<NotifyEventArgs, Task> action, NotificationType? type = null);
        Task UnregisterAction(Guid identifier, NotificationType? type = null);
        Task Dispose();
    }
}
