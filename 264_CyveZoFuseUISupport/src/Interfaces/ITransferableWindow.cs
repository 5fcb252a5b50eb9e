namespace CyveZo.Fuse.UI.Support.Interfaces
{
    /// @interface CyveZo#Fuse#UI#Support#Interfaces#ITransferableWindow
    /// @brief  Defines methods to detach bindings and data context and transfer to a new window.
    /// @date  3/21/2016
    public interface ITransferableWindow<out T>
    {
        #region Methods

        /// @fn  T CreateNewWindow();
        /// @brief  Creates new window.
        /// @returns  new window, detached.
        T CreateNewWindow();

        /// @fn  void CacheDataContext();
        /// @brief  Caches all data context objects for later transfer to new window.
        void CacheDataContext();

        /// @fn  void DetachBindings();
        /// @brief  Detaches bindings for transferring between windows.
        void DetachBindings();

        /// @fn  void ReattachBindings();
        /// @brief  Reattaches bindings after transferring windows.
        void ReattachBindings();
        #endregion
    }
}
