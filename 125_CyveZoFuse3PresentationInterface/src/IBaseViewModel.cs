using CyveZo.Fuse3.Dispatch.Interfaces;

namespace CyveZo.Fuse3.Presentation.Interfaces
{
    /// <summary>
    /// Base of the Fuse3 view models: the dispatcher of the UI they belong to.
    /// </summary>
    public interface IBaseViewModel
    {
        /// <summary>
        /// Dispatcher of the UI thread
        /// </summary>
        IDispatcher Dispatcher { get; }
    }
}
