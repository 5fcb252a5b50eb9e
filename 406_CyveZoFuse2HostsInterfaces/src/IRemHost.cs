using System.Collections.Generic;
using System.Threading.Tasks;
using SharedLib.Models;

namespace CyveZo.Fuse2.Hosts.Interfaces
{
    /// <summary>
    /// A host that runs real-ear measurement modules (the office system's IMC modules).
    /// </summary>
    public interface IRemHost
    {
        Task<IList<Module>> GetImc2Modules();
        Task<bool> IsRemAvailable();
        Task<IList<int>> GetRunningModules();
        Task<bool> IsMeasurmentModuleOpen();
        Task<bool> IsModuleOpen(Module module);
        Task<bool> StopRemModuleAsync();
        Task<IImcWrapper> StartAutoREMModuleAsync(Module module);
    }
}
