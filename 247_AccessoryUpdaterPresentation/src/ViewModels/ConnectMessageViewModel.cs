/*
 * Backs a connect message view. It holds a list of supported accessory names for display and
 * registers an Exit command that closes the main window. The controller is read only for
 * IsUpdating, which blocks exit during an update. Callers holding the interface can add further
 * commands and string classes through the explicit forwarding members.
 */
using System.Collections.Generic;
using System.Windows;
using AccessoryUpdater.Presentation.Interfaces;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.DeviceAccessLayer.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI.Support.ViewModelSupport;

namespace AccessoryUpdater.Presentation.ViewModels
{
    public class ConnectMessageViewModel : ViewModelBase, IConnectMessageViewModel
    {
        private IAccessoryUpdateController _UpdateContoller;
        private ArgumentValidator _Validator = new ArgumentValidator();

        #region Constructor
        public ConnectMessageViewModel(IStringServiceManager stringService, IAccessoryUpdateController controller) : base(stringService)
        {
            _Validator.VerifyParamsNonNull(stringService, controller);
            _UpdateContoller = controller;

            AddCommands();
        }

        #endregion
    
        #region Public Properties

        /// <summary>
        /// Set by the caller; nothing in this class fills it, so it stays null until assigned.
        /// </summary>
        public IEnumerable<ObjectName> SupportedAccessories { get; set; }

        /// <summary>
        /// Exposes the base AddCommand so commands can be added under a key from outside.
        /// </summary>
        void IConnectMessageViewModel.AddCommand(string key, System.Windows.Input.ICommand command)
        {
            AddCommand(key, command);
        }

        #endregion

        #region Private Methods

        private void AddCommands()
        {
            Commands.Add(CommandKeys.Exit, new DelegateCommand(o => ExecuteExit(), o => CanExecuteExit()));
        }

        private void ExecuteExit()
        {
            if (Application.Current.MainWindow != null)
            {
                Application.Current.MainWindow.Close();
            }
        }

        private bool CanExecuteExit()
        {
            return !_UpdateContoller.IsUpdating;
        }
        #endregion 

        #region IConnectMessageViewModel Implementation

        void IConnectMessageViewModel.AddStrings(System.Type constantClass)
        {
            AddStrings(constantClass);
        }

        #endregion
    }
}
