/*
 * Declares one asynchronous request to read instruments, returned as an awaitable Task.
 */
using System.Threading.Tasks;

namespace Cyvezo.Fuse2.Instruments.ViewModels.Interfaces
{
    public interface IHIReadLogicHandler
    {
        Task OnReadInstrumentsRequested();
    }
}
