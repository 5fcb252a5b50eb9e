/*
 * Declares a single awaitable call that begins reconfiguration.
 */
namespace CyveZo.Fuse2.ContextClient;

public interface IReconfigurationInvoker
{
    Task BeginReconfiguration();
}
