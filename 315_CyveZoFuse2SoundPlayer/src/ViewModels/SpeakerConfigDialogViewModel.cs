/*
 * Hosts a SpeakerConfigurationViewModel inside a dialog, initializing and disposing it together
 * with the dialog's own life cycle, and offers a command that asks the base class to close the
 * dialog with null arguments.
 */
using Prism.Commands;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using System.Windows.Input;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.SoundPlayer.ViewModels
{

    public class SpeakerConfigDialogViewModel : BaseViewModel
    {
        #region Prop
        /// <summary>
        /// Model of the viewModel for speaker calibration
        /// </summary>
        public SpeakerConfigurationViewModel SpeakerConfigurationViewModel { get; private set; }

        /// <summary>
        /// The Command to close (Cancel) this dialog
        /// </summary>
        public ICommand CloseConfigDialogCommand { get; private set; }

        #endregion

        #region Ctor and life cycle mathods
        public SpeakerConfigDialogViewModel(IStringServiceManager stringService, ICyveZoDialogService cyvezoDialogService, SpeakerConfigurationViewModel speakerConfigurationViewModel) :
        base(stringService, cyvezoDialogService)
        {         
            SpeakerConfigurationViewModel = speakerConfigurationViewModel;
            // DelegateCommand takes a synchronous Action, so the Task returned by
            // OnCloseConfigDialog is passed to the Await extension.
            CloseConfigDialogCommand = new DelegateCommand(() => OnCloseConfigDialog().Await());
            
        }

        public override void Initialize()
        {
            base.Initialize();
            AddStrings(typeof(RunTimeStringIDs));

            // The null-conditional call lets the dialog initialize even when no inner view model
            // was supplied.
            SpeakerConfigurationViewModel?.Initialize();
        }

        public override void Dispose()
        {
            // The inner view model is disposed before the base, the reverse of the order used in
            // Initialize.
            SpeakerConfigurationViewModel?.Dispose();
            base.Dispose();
        }

        #endregion

        #region Internal methods

        /// <summary>
        /// closes the dialog
        /// </summary>
        private Task OnCloseConfigDialog()
        {
            // The meaning of both null arguments is decided by RaiseRequestClose in BaseViewModel.
            return RaiseRequestClose(null, null);           
        }
        #endregion
        class RunTimeStringIDs
        {
            public const string SpeakerCalibration = "3266";
            public const string Close = "10054";
        }
    }
}
