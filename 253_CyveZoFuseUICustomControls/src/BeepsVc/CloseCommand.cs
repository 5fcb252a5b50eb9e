using System;
using System.Windows;
using System.Windows.Input;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// The cancel button's command (used by the beeps view model): undoes the view model's
    /// changes, then closes the window it is given (264's BypassRevertCloseCommand closes one keeping them).
    /// </summary>
    public class CloseCommand : ICommand
    {
        private readonly Action _Revert;

        public CloseCommand(Action revert)
        {
            _Revert = revert;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return parameter is Window && ((Window)parameter).IsLoaded;
        }

        public void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;
            if (_Revert != null)
                _Revert();
            ((Window)parameter).Close();
        }
    }
}
