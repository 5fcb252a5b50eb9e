using System.Threading.Tasks;

namespace CyveZo.Fuse3.Presentation.Interfaces
{
    /// <summary>
    /// Defines Initialize (Async) method 
    /// </summary>
    public interface ILazyInitializable
    {
        /// <summary>
        /// Initialization status
        /// </summary>
        bool IsInitialized { get; set; }
        /// <summary>
        /// Async Initialization status - ALWAYS SET THIS AFTER IsInitialized
        /// </summary>
        bool IsInitializedAsync { get; set; }

        /// <summary>
        /// Make any non UI blocking calls here.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Initialized a task of async operation
        /// </summary>
        /// <returns></returns>
        Task InitializeAsync();
    }
}
