/*
 * Drives the application-level notification menu. The constructor builds a SettingsViewModel and
 * its SettingsView up front from the same string service, event aggregator, preferences and
 * logger. The view model then exposes commands to open that settings popup or shut down the
 * application. The parameterless constructor forwards nulls, so the settings pair is still
 * constructed, but with null dependencies.
 */
using System.Windows;
using System.Windows.Input;
using Prism.Commands;
using Prism.Events;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.FSNotify.Support;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.FSNotify.Views;

namespace CyveZo.Fuse2.FSNotify.ViewModels
{
    public class NotifyViewModel : BaseViewModel
    {
        private readonly IEventAggregator _EventAggregator;
        private readonly SettingsViewModel _SettingsViewModel;
        private readonly SettingsView _SettingsView;
        private readonly ICyveZoLogger _Logger;

        public NotifyViewModel()
            : this(null, null, null, null) { }

        /// <param name="stringService"></param>
        /// <param name="eventAggregator"></param>
        /// <param name="prefSettings"></param>
        /// <param name="logger"></param>
        public NotifyViewModel(IStringServiceManager stringService, IEventAggregator eventAggregator, PrefSettings prefSettings, ICyveZoLogger logger)
            : base(stringService)
        {
            this._Logger = logger;
            this._EventAggregator = eventAggregator;
            AddStrings(typeof(RunTimeStringIDs));

            _SettingsViewModel = new SettingsViewModel(stringService, eventAggregator, prefSettings, logger);
            // The view is created eagerly and held in a field for as long as this view model
            // lives.
            _SettingsView = new SettingsView(_SettingsViewModel, _EventAggregator);
            ExitAppCommand = new DelegateCommand(Exit);
            OpenSettingsCommand = new DelegateCommand(OpenSettings);
        }

        #region commands

        public ICommand ExitAppCommand { get; private set; }

        public ICommand OpenSettingsCommand { get; private set; }

        #endregion commands

        #region methods

        /// <summary>
        /// Forwards to the settings view model. It reads as default(Point), which is (0,0), when
        /// there is none, and writes are then dropped.
        /// </summary>
        public Point SettingsPopupPosition
        {
            get => _SettingsViewModel?.Position ?? default(Point);
            set { if (_SettingsViewModel is not null) _SettingsViewModel.Position = value; }
        }

        private void OpenSettings()
        {
            // Opening only sets IsOpen to true on the settings view model.
            if (_SettingsViewModel is not null)
                _SettingsViewModel.IsOpen = true;
        }

        private void Exit()
        {
            // Shuts down the whole application, not just one window.
            Application.Current.Shutdown();
        }

        #endregion methods

        /// <summary>
        /// Registered with AddStrings in the constructor so that GetString can resolve them.
        /// </summary>
        private static class RunTimeStringIDs
        {
            public const string VewNotifications = "9139";
            public const string ExitNotifications = "9140";
            public const string NotificationsSettings = "9839";
        }
    }
}
