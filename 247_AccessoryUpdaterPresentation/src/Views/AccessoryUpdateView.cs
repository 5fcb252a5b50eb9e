using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using AccessoryUpdater.Presentation.Interfaces;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Library.ValueConverters;
using CyveZo.Fuse.UI.Support.ViewModelSupport;
using CyveZo.Fuse3.Collections;

namespace AccessoryUpdater.Presentation.Views
{
    /// <summary>
    /// Interaction logic for AccessoryUpdateView.xaml
    /// </summary>
    public partial class AccessoryUpdateView : Window
    {
        private const string ImageValueConverterKey = "imageValueConverter";
        private UserSettings _UserSettings = new UserSettings();
        private ArgumentValidator _Validator = new ArgumentValidator();

        private IAccessoryUpdateViewModel _viewModel;

        /// <summary>
        /// Images are registered before InitializeComponent so the XAML can resolve the converter
        /// resource while it loads.
        /// </summary>
        public AccessoryUpdateView(IAccessoryUpdateViewModel viewModel, Dictionary<string, System.Windows.Controls.ControlTemplate> images)
        {
            // Make sure we have all of the information that we need.
            _Validator.VerifyParamsNonNull(viewModel, images);

            // Setup the data context to be the view model that we are bound to.
            ViewModel = viewModel;

            // Load the available image resources for converting.
            LoadImageResources(images);

            // Load the initialize the window UI
            InitializeComponent();

            // Initialize the window to last position
            Top = _UserSettings.MainWindowTop;
            // The saved position is applied after InitializeComponent so it overrides any
            // placement set in XAML.
            Left = _UserSettings.MainWindowLeft;

            Loaded += AccessoryUpdate_Loaded;

            // Allow the window to be moved by clicking and dragging in a non control area
            this.MouseLeftButtonDown += (object sender, MouseButtonEventArgs e) =>
            {
                // DragMove works only while the left button is pressed, which this handler
                // guarantees.
                DragMove();
            };
        }

        #region ViewModel Support
        /// <summary>
        /// Gets the data context for the view. 
        /// </summary>
        /// <value>The and returns the view model for the view.</value>
        public IAccessoryUpdateViewModel ViewModel
        {
            get => _viewModel;
            // Setting the view model also resets the DataContext, so bindings follow the
            // replacement.
            set
            {
                _viewModel = value;
                DataContext = _viewModel;
            }
        }
        #endregion

        #region Resource Support
        /// <summary>
        /// Loads the image resources for the converters.
        /// </summary>
        /// <param name="images">The resource string/image path dictionary.</param>
        public void LoadImageResources(Dictionary<string, System.Windows.Controls.ControlTemplate> images)
        {
            StringToControlTemplateConverter converter = new StringToControlTemplateConverter(images);
            // Resources.Add throws on a duplicate key, so this may run only once per window.
            this.Resources.Add(AccessoryUpdateView.ImageValueConverterKey, converter);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // Saves the position before base.OnClosing, so it is written even if the close is then
            // cancelled.
            _UserSettings.MainWindowTop = this.Top;
            _UserSettings.MainWindowLeft = this.Left;

            // Save the settings
            _UserSettings.Save();


            // The view model is disposed even if a handler cancelled the close, so it must not be
            // used again.
            base.OnClosing(e);

            // Dispose of the VM
            ViewModel?.Dispose();
        }
        #endregion



        /// <summary>
        /// Accessory update window has loaded so tell either the update or maintenance view model to do it's thing, safe here.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void AccessoryUpdate_Loaded(object sender, RoutedEventArgs e)
        {
            // Tell the view model to initialize itself now, not during construction
            ViewModel?.LoadInitialAccessory();
        }

        /// <summary>
        /// Alt+F4 is routed through the view model's Exit command so closing follows the same path
        /// as the exit button.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Alt+F4 arrives as a system key, so e.Key would be Key.System and SystemKey must be
            // checked.
            if (Keyboard.Modifiers == ModifierKeys.Alt && e.SystemKey == Key.F4)
            {
                // Attempt to create the exit command.
                ICommand exitCommand = this.GetExitCommand();
                if (exitCommand != null && exitCommand.CanExecute(null))
                {
                    // Call the exit command.
                    exitCommand.Execute(null);
                }

                // Handled even when the command is missing or disabled, which keeps the window
                // from closing on its own.
                e.Handled = true;
            }
            else
            {
                // Allow the base to process the event
                base.OnKeyDown(e);
            }
        }
        private ICommand GetExitCommand()
        {
            if (this.ViewModel == null)
            {
                return null;
            }

            // Assumes Commands is a BindableHash with an "Exit" entry; any other type makes the
            // cast throw.
            return ((BindableHash<ICommand>)this.ViewModel.Commands)["Exit"];
        }

    }
}
