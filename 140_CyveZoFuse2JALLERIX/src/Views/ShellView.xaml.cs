using System;
using System.ComponentModel;
using System.Windows;
using CyveZo.Fuse2.JALLERIX.ViewModels;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Configuration.Interfaces;
using CyveZo.Fuse3.Theme.WPF.Controls;
using Prism.Ioc;

namespace CyveZo.Fuse2.JALLERIX.Views
{
    /// <summary>
    /// The main window: it holds the shell's content region, closes the splash once it shows, and
    /// refuses to close while closing is disabled. It stays hidden until the start's states bring it
    /// to the front.
    /// </summary>
    public partial class ShellView : FlatWindow, ICyveZoWindow
    {
        private readonly IConfigMan _ConfigMan;
        private object _WindowTitle;
        private bool _IsCloseEnabled = true;

        public ShellView(IConfigMan configMan)
        {
            _ConfigMan = configMan;
            InitializeComponent();
            ContentRendered += OnContentRendered;
            Closing += OnClosing;
        }

        /// <summary>
        /// Closes the splash screen; null when the program started without one.
        /// </summary>
        public Action CloseSplashAction { get; set; }

        public string LegacyProcessName => _ConfigMan?.GetApplicationPreference("PreviousProcessName");

        public string LegacyExeName => string.IsNullOrEmpty(LegacyProcessName) ? LegacyProcessName : LegacyProcessName + ".exe";

        public object WindowTitle
        {
            get => _WindowTitle;
            set
            {
                _WindowTitle = value;
                Title = value?.ToString();
            }
        }

        public bool IsCloseEnabled
        {
            get => _IsCloseEnabled;
            set
            {
                _IsCloseEnabled = value;
                if (DataContext is ShellViewModel viewModel)
                {
                    viewModel.IsCloseEnabled = value;
                }
            }
        }

        public bool IsStarting { get; set; } = true;

        /// <summary>
        /// Gives the window its view model, from the container, once the shell is initialized.
        /// </summary>
        public void SetupViewModel()
        {
            var viewModel = ContainerLocator.Container.Resolve<ShellViewModel>();
            DataContext = viewModel;
            viewModel.Initialize();
        }

        private void OnContentRendered(object sender, EventArgs e)
        {
            ContentRendered -= OnContentRendered;
            CloseSplashAction?.Invoke();
        }

        private void OnClosing(object sender, CancelEventArgs e)
        {
            if (!IsCloseEnabled)
            {
                e.Cancel = true;
            }
        }
    }
}
