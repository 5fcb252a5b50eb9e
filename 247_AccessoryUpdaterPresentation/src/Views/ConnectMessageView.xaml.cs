/*
 * A WPF window that shows a connection message and can be dragged by the left mouse button. It
 * exposes two control templates that bindings can follow through change notification. It routes
 * Alt+F4 to the view model's Exit command instead of the default close, and implements the view
 * interface by forwarding to the base window.
 */
namespace AccessoryUpdater.Presentation.Views
{
    using AccessoryUpdater.Presentation.Interfaces;
    using AccessoryUpdater.Presentation.ViewModels;
    using CyveZo.Fuse.UI.Support.ViewModelSupport;
    using System.ComponentModel;
    using System.Windows.Controls;
    using System.Windows;
    using System.Windows.Input;

    public partial class ConnectMessageView : Window, INotifyPropertyChanged, IConnectMessageView
    {
        /// <summary>
        /// Constructor for ConnectMessageView
        /// </summary>
        public ConnectMessageView()
        {
            InitializeComponent();

            // A left-button press that no child control handles starts dragging the whole window.
            MouseLeftButtonDown += (e, m) => this.DragMove();
        }

        ControlTemplate _MainAnimation;
        public ControlTemplate MainAnimation
        {
            get { return _MainAnimation; }
            // Notification is raised on every set, even if the same template is assigned again.
            set { _MainAnimation = value; OnPropertyChanged("MainAnimation"); }
        }

        ControlTemplate _HeadingImage;
        public ControlTemplate HeadingImage
        {
            get { return _HeadingImage; }
            set { _HeadingImage = value; OnPropertyChanged("HeadingImage"); }
        }

        /// <summary>
        /// Callback method to allow exiting via ALT-F4 when the Exit button is disabled
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Windows delivers Alt+F4 as a system key, so SystemKey is checked rather than Key.
            if (Keyboard.Modifiers == ModifierKeys.Alt &&
                e.SystemKey == Key.F4)
            {
                var exitCommand = GetExitCommand();

                // With no view model, no command, or CanExecute false, nothing runs.
                if (exitCommand?.CanExecute(null) == true)
                {
                    exitCommand.Execute(null);
                }

                // Marked handled in every Alt+F4 case, so the default close never happens and
                // exiting depends only on the Exit command.
                e.Handled = true;
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        /// <summary>
        /// Gets the Exit command from the ViewModel
        /// </summary>
        private ICommand GetExitCommand()
        {
            // Any other DataContext type, including null, yields no command.
            if (!(DataContext is ConnectMessageViewModel viewModel))
            {
                return null;
            }

            var exitCommand = viewModel.Commands["Exit"];

            return exitCommand;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// These explicit members forward to the Window's own members, so code holding only the
        /// interface can show, hide or query the window.
        /// </summary>
        bool IConnectMessageView.IsVisible => IsVisible;
        void IConnectMessageView.Hide() => Hide();
        bool? IConnectMessageView.ShowDialog() => ShowDialog();
        void IConnectMessageView.Show() => Show();
    }
}
