using System;
using System.Windows.Input;

namespace CyveZo.Fuse.UI.Support.Commands
{
    /**
     *  \brief Abstract class representing a command base.
     *  
     *       <STRONG>LEGACY CODE</STRONG>\n
     *              Started with WPF\n
     */
    public abstract class CommandBase
    {
        /// @property  CanExecuteChanged
        /// @brief  Event queue for all listeners interested in CanExecuteChanged events.
        /// @returns  An event handler.
        /// @date  3/21/2016
        public event EventHandler CanExecuteChanged
        {
            // Handlers are forwarded to CommandManager.RequerySuggested, so WPF requeries
            // CanExecute on its own input events without each command raising the event itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
    }
}
