/*
 * Contract to check asynchronously whether the legacy application can launch, and to launch it.
 */
using System.Threading.Tasks;

namespace DRANOZA.Web.Interfaces
{
    public interface ILegacyHandler
    {
        Task LaunchLegacy();

        ValueTask<bool> CanLaunchLegacy();
    }
}
