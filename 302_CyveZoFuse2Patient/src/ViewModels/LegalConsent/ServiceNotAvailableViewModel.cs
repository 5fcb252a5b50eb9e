/*
 * View model for a dialog reporting that the remote service is not available. The constructor
 * wires the OK button to a command that asks the hosting dialog to close through
 * RaiseRequestClose, then registers the dialog's display strings. Which string set is registered
 * depends on IsInDesignMode.
 */
using Prism.Commands;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.XPlatform.Common;
using System;
using System.Threading.Tasks;
using CyveZo.Fuse3.Material;

namespace CyveZo.Fuse2.Patient.ViewModels.LegalConsent
{
    public class ServiceNotAvailableViewModel : BaseViewModel
    {
        public System.Windows.Input.ICommand OKButtonCommand { get; private set; }
        #region Constructor
        public ServiceNotAvailableViewModel(ICyveZoDialogService cyvezoDialogService, IStringServiceManager stringService) : base(stringService, cyvezoDialogService)
        {
            // The command delegate is synchronous, so the task from OKCommandExecute is handed to
            // Await rather than returned to the caller.
            OKButtonCommand = new DelegateCommand(() => OKCommandExecute().Await());

            InitializeStrings();
        }
        #endregion

        #region Methods
        private void InitializeStrings()
        {
            // Design mode gets the tuple-based placeholder set, and a running app gets the
            // constant set. Both sets expose the same three keys: TextOne, TextTwo and ButtonOK.
            if (IsInDesignMode)
            {
                AddStrings(typeof(DesignTimeStringIDs));
            }
            else
            {
                AddStrings(typeof(RunTimeStringIDs));
            }
        }

        private Task OKCommandExecute()
        {
            return RaiseRequestClose();
        }

        #endregion
        #region StringIDs

        /// <summary>
        /// Each entry pairs a key with an ObjectName built from -1L and that same key.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> TextOne = new Tuple<string, ObjectName>("TextOne", new ObjectName(-1L, "TextOne"));
            public static readonly Tuple<string, ObjectName> TextTwo = new Tuple<string, ObjectName>("TextTwo", new ObjectName(-1L, "TextTwo"));
            public static readonly Tuple<string, ObjectName> ButtonOK = new Tuple<string, ObjectName>("ButtonOK", new ObjectName(-1L, "ButtonOK"));
        }

        /// <summary>
        /// These constants hold literal display text rather than numeric string IDs.
        /// </summary>
        private static class RunTimeStringIDs
        {
            public const string TextOne = "Remote Service is not available.";
            public const string TextTwo = "Please contact";
            public const string ButtonOK = "OK";
        }
        #endregion
    }
}
