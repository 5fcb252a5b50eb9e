/*
 * Backs a dialog whose only action is a close command. The base receives null as its second
 * argument, and the dialog does not close itself: it publishes SpeakerConfigCloseEvent with true,
 * and whatever subscribes to that event acts on it.
 */
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.SoundPlayer.Player.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.SoundPlayer.ViewModels
{
    public class SpeakerConfigurationDialogViewModel : BaseViewModel
    {
        #region Fields
        private readonly IEventAggregator _EventAggregator;
        #endregion

        #region Prop

        public System.Windows.Input.ICommand CloseConfigDialogCommand { get; private set; }

        #endregion

        #region Ctor and life cycle mathods
        public SpeakerConfigurationDialogViewModel(IStringServiceManager stringService, IEventAggregator eventAggregator):
        base(stringService, null)
        {
            _EventAggregator = eventAggregator;
            // Strings are registered in the constructor, because this class has no Initialize
            // override.
            AddStrings(typeof(RunTimeStringIDs));
            CloseConfigDialogCommand = new DelegateCommand(CloseConfigDialog);          
        }        
        #endregion

        #region Methods
        /// <summary>
        /// Publishes that the config dlg is closed.
        /// </summary>
        private void CloseConfigDialog()
        {
            // With no event aggregator, the command does nothing.
            _EventAggregator?.GetEvent<SpeakerConfigCloseEvent>().Publish(true);
        }

        #endregion

        internal static class RunTimeStringIDs
        {
            public const string Close = "3608";
        }
    }
}
