/*
 * Hosts the sound player inside a dialog and ties the lifetime of the wrapped SoundPlayerViewModel
 * to the dialog. The constructor marks the sounds list as shown in the dialog. Initialize
 * registers the dialog's strings, initializes the player and publishes SoundPlayerOpenedEvent with
 * true. Dispose disposes the player and publishes the same event with false, which the progress
 * view model listens for. Closing goes through the base class's request-close mechanism.
 */
using Prism.Commands;
using Prism.Events;
using Prism.Services.Dialogs;
using CyveZo.Fuse2.SoundPlayer.Player.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace CyveZo.Fuse2.SoundPlayer.ViewModels
{
    /// <summary>
    /// Represents the view model for Sound Player
    /// </summary>
    public class SoundPlayerDialogViewModel : BaseViewModel
    {
        #region RunTime String IDs

		/// <summary>
		/// String IDs registered with the string service by AddStrings in Initialize.
		/// </summary>
		internal static class RunTimeStringIDs
		{
            public const string SpeakerCalibration = "3266";
            public const string Exit = "8290";
        }

        #endregion

        #region Fields      

        private readonly IEventAggregator _EventAggregator;

        #endregion

        #region Commands

        public ICommand ClosePlayerCommand { get; }

        #endregion

        #region Properties

        public SoundPlayerViewModel SoundPlayerViewModel { get; }

        #endregion

        #region Constructors

        /// <summary>
        /// The parameterless form passes nulls everywhere; the null-conditional calls below let
        /// such an instance initialize and dispose without a player or event aggregator.
        /// </summary>
        public SoundPlayerDialogViewModel() : this(null, null, null, null) { }

        public SoundPlayerDialogViewModel(SoundPlayerViewModel viewmodel,
                                          IStringServiceManager stringServiceManager,
                                          ICyveZoDialogService cyvezoDialogService,
                                          IEventAggregator eventAggregator) : base(stringServiceManager, cyvezoDialogService)
        {
            SoundPlayerViewModel = viewmodel;
            if (SoundPlayerViewModel?.SoundsViewModel != null)
                SoundPlayerViewModel.SoundsViewModel.InSoundPlayerDialog = true;
            _EventAggregator = eventAggregator;

            // The command itself is synchronous, so it starts ClosePlayer and hands the returned
            // task to Await instead of returning it.
            ClosePlayerCommand = new DelegateCommand(() => ClosePlayer().Await());
        }

        #endregion

        #region BaseViewModel implementation

        public override void Initialize()
        {
            base.Initialize();
            AddStrings(typeof(RunTimeStringIDs));
            SoundPlayerViewModel?.Initialize();
            // Published only after the player has been initialized; the progress view model resets
            // its progress when it receives true.
            _EventAggregator?.GetEvent<SoundPlayerOpenedEvent>()?.Publish(true);
        }

        public override void Dispose()
        {
            base.Dispose();
            SoundPlayerViewModel?.Dispose();
            _EventAggregator?.GetEvent<SoundPlayerOpenedEvent>()?.Publish(false);
        }

        #endregion

        #region Methods

        private Task ClosePlayer()
        {
            return RaiseRequestClose(null, null);
        }

        #endregion
    }
}
