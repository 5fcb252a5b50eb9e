using System.Windows;
using System.Windows.Input;

namespace CyveZo.Fuse.UI.Support.Commands
{
    /// @class CyveZo#Fuse#UI#Support#ViewModelSupport#Commands#BypassRevertCloseCommand
    /// @brief  A bypass revert close command.
    ///
    /// @date  3/21/2016
    public class BypassRevertCloseCommand : CommandBase, ICommand
    {
        #region Public Methods

        /// @fn  public bool CanExecute(object parameter)
        /// @brief  Can execute.
        /// @param  parameter  The parameter.
        /// @returns  true if it succeeds, false if it fails.
        public bool CanExecute(object parameter)
        {
            // A window that is not loaded, or has already closed, is refused so Close is not
            // called on it.
            return parameter != null && parameter is Window && ((Window)parameter).IsLoaded;
        }

        /// @fn  public void Execute(object parameter)
        /// @brief Called when the command is executed
        /// @param  parameter  The sender&apos;s parameter is a reference to the window that
        /// should be closed.
        public void Execute(object parameter)
        {
            // Use this command to close windows that have databindings
            // you can 'close' with changes, but you should never need
            // to 'revert' since changes happen on the property level already.
            // Use the most generic window parameter so we can use this for any window type
            var window = parameter as Window;
            if (window != null && CanExecute(window))
            {
                // The DataContext is detached before Close so closing handlers and bindings cannot
                // act on the view model, for example by reverting it.
                var dc = window.DataContext;
                window.DataContext = null;
                window.Close();
                // The context is put back after closing so the caller's reference on the window
                // stays intact.
                window.DataContext = dc;
            }
        }
        #endregion
    }
}
