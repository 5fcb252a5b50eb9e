/*
 * Disposable Fuse context for reconfiguration that adds an asynchronous InitiateReconfiguration
 * call.
 */
using System.Threading.Tasks;
using CyveZo.Fuse2.StateMachineCore;

namespace CyveZo.Fuse2.Reconfiguration
{
	public interface IReconfigurationContext : IFuseContext, System.IDisposable
    {
		Task InitiateReconfiguration();
    }
}
