using CyveZo.Fuse.UI.Support.ViewModelSupport;

namespace CyveZo.Fuse.UI.Support.Interfaces
{
    /// \ingroup VMSC 
    /// @interface CyveZo#Fuse#UI#Support#ViewModelSupport#ITakeSnapshots
    /// @brief  Defines an interface for taking snapshots of a model.
    /// @date  3/21/2016
    public interface ITakeSnapshots
    {
        /// @fn  void RevertToSnapshot();
        /// @brief  Reverts the last snapshot.
        void RevertToSnapshot();
        /// @fn  void TakeSnapshot();
        /// @brief  Takes a snapshot of this model. @ref ModelSnapshot
        void TakeSnapshot();
    }
}
