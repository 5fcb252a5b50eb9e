using System.Threading.Tasks;

namespace CyveZo.Fuse2.Hosts.Interfaces
{
    /// <summary>
    /// Swaps the fitting framework's host for the legacy one and back.
    /// </summary>
    public interface IHostSwitcher
    {
        Task<bool> SwitchToLegacyMode(bool saveIfNeeded = true);
        Task<bool> RevertHostSwitch(bool reLoadConfigurations = false);
    }
}
