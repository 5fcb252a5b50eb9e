using System.Threading.Tasks;
using SharedLib.Models;

namespace CyveZo.Fuse2.Hosts.Interfaces
{
    /// <summary>
    /// A measurement module's IMC server started through the office system, and the commands sent
    /// to it.
    /// </summary>
    public interface IImcWrapper : IModuleApiWrapperBase
    {
        Module ImcModule { get; }
        Task<IMCServerCommand> IMCCommand(IMCServerCommand cmd);
        Task StopIMCServer();
    }
}
