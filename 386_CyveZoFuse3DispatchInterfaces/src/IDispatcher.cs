using System;
using System.Threading.Tasks;

namespace CyveZo.Fuse3.Dispatch.Interfaces
{
    /// <summary>
    /// Runs actions on the UI thread, independent of the UI framework.
    /// </summary>
    public interface IDispatcher
    {
        bool CheckAccess();

        void Invoke(Action action);

        void Invoke(Action action, DispatcherPriority dispatcherPriority);

        Task BeginInvoke(Action action);

        Task BeginInvoke(Action action, DispatcherPriority dispatcherPriority);
    }
}
