namespace CyveZo.Fuse.DeviceManager.UI.Views
{
    using System;
    using System.Windows;
    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.DeviceManager.UI;
    using CyveZo.Fuse.DeviceManager.UI.Common;
    using CyveZo.Fuse.DeviceManager.UI.ViewModels;
    using CyveZo.Fuse.Domain.Interfaces;
    using CyveZo.Fuse.DomainSupport;
    using CyveZo.Fuse.FrameWorkController.Interfaces;
    using CyveZo.Fuse.Library.StringService;
    using CyveZo.Fuse.UI.CustomWindows.DomainBase;

    /// <summary>
    /// Interaction logic for CyveZo.Fuse.DeviceManager.UI.ConnectionDialog.xaml
    /// ConnectionDialog is a dialog window that manage the connection side
    /// </summary>
    public partial class ConnectionDialog : RoundedDialog
    {
        /// <summary>
        /// Identifies the <see cref="ConnectionDialogViewModel"/> dependency property. 
        /// </summary>
        public static readonly DependencyProperty ConnectionDialogViewModelProperty = DependencyProperty.Register("ConnectionDialogViewModel", typeof(ConnectionDialogViewModel), typeof(ConnectionDialog));

        /// <summary>
        /// The connection window size setter
        /// </summary>
        private ConnectionWindowSizes _ConnectionWindowSize;

        /// <summary>
        /// Initializes a new instance of the ConnectionDialog class.
        /// Uses a default constructor
        /// </summary>
        public ConnectionDialog()
            : this(null, null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ConnectionDialog class.
        /// </summary>
        /// <param name="session">The current session</param>
        /// <param name="frameworkController">The current framework controller</param>
        /// <param name="stringService">The current localized string service</param>
        public ConnectionDialog(ISession session, IFrameWorkController frameworkController, IStringServiceManager stringService)
            : this(session, frameworkController, stringService, ConnectionWindowState.Connect, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ConnectionDialog class.
        /// </summary>
        /// <param name="session">The current session</param>
        /// <param name="frameworkController">The current framework controller</param>
        /// <param name="stringService">The current localized string service</param>
        /// <param name="initialState">The initial state of the connection window</param>
        /// <param name="showCommDevice">The setting for if to show the comm device or not</param>
        public ConnectionDialog(ISession session, IFrameWorkController frameworkController, IStringServiceManager stringService, ConnectionWindowState initialState, bool showCommDevice)
            : base(true, true)
        {
            // The view model is built after InitializeComponent, so XAML bindings see it appear
            // through the dependency property change.
            this.InitializeComponent();

            // The dialog's own CloseCommand is handed over so the view model can close the window
            // from any step.
            this.ConnectionDialogViewModel = new ConnectionDialogViewModel(session, frameworkController, stringService, initialState, this.CloseCommand, showCommDevice);
            this.ConnectionDialogViewModel.UpdateConnectionViewModelState += this.ConnectionDialogViewModel_UpdateConnectionViewModelState;

            // Hooked before the first resize so a completed animation is always passed on to the
            // view model.
            this.AnimationCompleted += this.ConnectionDialog_AnimationCompleted;
            // Size and key bindings follow the view model's current state, which may differ from
            // initialState.
            this.SetWindowSize(this.ConnectionDialogViewModel.CurrentConnectionViewModelStateParameter.ConnectionState);
            this.UpdateKeyBindings(this.ConnectionDialogViewModel.CurrentConnectionViewModelStateParameter.ConnectionState);
        }


        /// <summary>
        /// Gets or sets the result of the last connection window
        /// </summary>
        public ConnectionWindowResults ConnectionWindowResult { get; private set; }

        /// <summary>
        /// Gets or sets the side to perform a full restore on. After the window closes this will be read by the subscriber. 
        /// </summary>
        public EarSide FullRestoreSide { get; private set; }

        /// <summary>
        /// Gets or sets the connection dialog view model.
        /// </summary>
        public ConnectionDialogViewModel ConnectionDialogViewModel
        {
            get { return (ConnectionDialogViewModel)this.GetValue(ConnectionDialogViewModelProperty); }
            set { this.SetValue(ConnectionDialogViewModelProperty, value); }
        }

        #region private and internal methods

        /// <summary>
        /// This method sets the default window size on start up, based on the initial state. 
        /// </summary>
        /// <param name="initialState">The initial state of the <see cref="ConnectionViewModelStates"/> enum</param>
        private void SetWindowSize(ConnectionViewModelStates initialState)
        {
            // The size table is created once here and reused by UpdateWindowSize, so SetWindowSize
            // must run first or later resizes have no table.
            this._ConnectionWindowSize = new ConnectionWindowSizes();
            Size windowSize = this._ConnectionWindowSize.GetWindowSize(initialState);
            this.Width = windowSize.Width;
            this.Height = windowSize.Height;
        }

        /// <summary>
        /// Used by the TestToolApplicationTester to 
        /// set the product to simulate
        /// </summary>
        /// <param name="rightProduct">Right side Product</param>
        /// <param name="leftProduct">Left side product</param>
        public void SetProductsForSimulation(Product rightProduct, Product leftProduct)
        {
            // The parameterless constructor passes null services; the view model checks here and
            // below keep such a dialog from failing.
            if (this.ConnectionDialogViewModel != null)
            {
                this.ConnectionDialogViewModel.SetSimulationProducts(rightProduct, leftProduct);
            }

            // Simulation starts only after Loaded so the view is rendered before products connect;
            // the handler removes itself, so the start happens once per hookup.
            this.Loaded += this.ConnectionDialog_LoadedForProductSimulation;
        }


        /// <summary>
        /// Sets the preselected products for wireless simulation. Uses serialnumbers because the connection dialog view model
        /// needs to create completely new Products in wireless simulation.
        /// </summary>
        /// <param name="leftSerialNumber">The left serial number.</param>
        /// <param name="rightSerialNumber">The right serial number.</param>
        public void SetPreselectedWirelessProducts(string leftSerialNumber, string rightSerialNumber)
        {
            // Without a view model the serial numbers are dropped rather than kept for later.
            if (this.ConnectionDialogViewModel != null)
            {
                this.ConnectionDialogViewModel.SetPreselectedWirelessProducts(leftSerialNumber, rightSerialNumber);
            }
        }

        /// <summary>
        /// This method starts the simulation product connection after the dialog has completed
        /// the rendering UI process.
        /// </summary>
        /// <param name="sender">The FUSE connection window/dialog.</param>
        /// <param name="e">Empty event data.</param>
        private void ConnectionDialog_LoadedForProductSimulation(object sender, RoutedEventArgs e)
        {
            // Unhook the event - one time start up is all we can do
            this.Loaded -= this.ConnectionDialog_LoadedForProductSimulation;

            // Dispose may already have cleared the view model if the window closed before loading
            // finished.
            if (this.ConnectionDialogViewModel != null)
            {
                this.ConnectionDialogViewModel.StartSimulation();
            }
        }

        /// <summary>
        /// This method is called after a process is completed, so the view size can be changed
        /// accordingly. 
        /// </summary>
        /// <param name="connectionViewModelState">Identifies which state has been processed</param>
        private void ConnectionDialogViewModel_UpdateConnectionViewModelState(ConnectionViewModelStates connectionViewModelState)
        {
            // update the keybindings per new state
            this.UpdateKeyBindings(connectionViewModelState);

            // Update the window size to fit the available content
            this.UpdateWindowSize(connectionViewModelState);
        }

        /// <summary>
        /// This method updates the keybindings per the converted state. 
        /// </summary>
        /// <param name="connectionViewModelState">The binded state</param>
        private void UpdateKeyBindings(ConnectionViewModelStates connectionViewModelState)
        {
            // Bindings from the previous step are always cleared first, so shortcuts of an earlier
            // step never stay active.
            this.InputBindings.Clear();
            if (this.ConnectionDialogViewModel != null)
            {
                // States not listed here, AutoRelate among them, end up with no key bindings at
                // all.
                switch (connectionViewModelState)
                {
                    case ConnectionViewModelStates.CommunicationInterface:
                        // A step's view model may not exist yet; the step then simply has no
                        // shortcuts.
                        if (this.ConnectionDialogViewModel.ConnectionTypeViewModel != null)
                        {
                            this.InputBindings.AddRange(this.ConnectionDialogViewModel.ConnectionTypeViewModel.GetKeyBindings());
                        }

                        break;

                    case ConnectionViewModelStates.DetectWireless:
                        if (this.ConnectionDialogViewModel.ConnectionWirelessViewModel != null)
                        {
                            this.InputBindings.AddRange(this.ConnectionDialogViewModel.ConnectionWirelessViewModel.GetKeyBindings());
                        }

                        break;

                    case ConnectionViewModelStates.Connect:
                        if (this.ConnectionDialogViewModel.ConnectionViewModel != null)
                        {
                            this.InputBindings.AddRange(this.ConnectionDialogViewModel.ConnectionViewModel.GetKeyBindings());
                        }

                        break;

                    case ConnectionViewModelStates.CompressionSelection:
                        if (this.ConnectionDialogViewModel.ConnectionCompressionSelectionViewModel != null)
                        {
                            this.InputBindings.AddRange(this.ConnectionDialogViewModel.ConnectionCompressionSelectionViewModel.GetKeyBindings());
                        }

                        break;

                    case ConnectionViewModelStates.Disconnect:
                        if (this.ConnectionDialogViewModel.DisconnectViewModel != null)
                        {
                            this.InputBindings.AddRange(this.ConnectionDialogViewModel.DisconnectViewModel.GetKeyBindings());
                        }

                        break;

                    case ConnectionViewModelStates.DFS:
                        if (this.ConnectionDialogViewModel.ConnectionDFSViewModel != null)
                        {
                            this.InputBindings.AddRange(this.ConnectionDialogViewModel.ConnectionDFSViewModel.GetKeyBindings());
                        }

                        break;

                    case ConnectionViewModelStates.Warning:
                        if (this.ConnectionDialogViewModel.ConnectionWarningViewModel != null)
                        {
                            this.InputBindings.AddRange(this.ConnectionDialogViewModel.ConnectionWarningViewModel.GetKeyBindings());
                        }

                        break;

                    case ConnectionViewModelStates.ValidatePinCode:
                        if (this.ConnectionDialogViewModel.ConnectionValidatePinCodeViewModel != null)
                        {
                            this.InputBindings.AddRange(this.ConnectionDialogViewModel.ConnectionValidatePinCodeViewModel.GetKeyBindings());
                        }

                        break;

                    case ConnectionViewModelStates.ExitFittingSoftware:
                        if (this.ConnectionDialogViewModel.ExitFittingSoftwareViewModel != null)
                        {
                            this.InputBindings.AddRange(this.ConnectionDialogViewModel.ExitFittingSoftwareViewModel.GetKeyBindings());
                        }

                        break;

                    case ConnectionViewModelStates.Save:
                        if (this.ConnectionDialogViewModel.SaveViewModel != null)
                        {
                            this.InputBindings.AddRange(this.ConnectionDialogViewModel.SaveViewModel.GetKeyBindings());
                        }
                        
                        break;
                }
            }
        }

        /// <summary>
        /// This method updates the view holding the views content to a new size,
        /// based on the current step. 
        /// </summary>
        /// <param name="connectionViewModelState">The binded state</param>
        private void UpdateWindowSize(ConnectionViewModelStates connectionViewModelState)
        {
            // Set the default window size
            Size windowSize = this._ConnectionWindowSize.GetWindowSize(connectionViewModelState);

            // Special case when showing AutoRelate. THIS IS UGLY since the view is unknow to the viewmodel, and the dialog
            // is dynamic since the heigth depends upon the amount of sides to be used. sizetocontent is set to
            // height to not overwrite the users chosen width
            if (connectionViewModelState == ConnectionViewModelStates.AutoRelate)
            {
                // Only the height follows the content, so a width the user chose is kept; this
                // mode stays set for the steps that follow.
                this.SizeToContent = SizeToContent.Height;
            }

            // The window moves to the new size by animation; AnimationCompleted tells the view
            // model when it is done.
            this.InitializeWindowAnimation(windowSize);
        }

        /// <summary>
        /// This method is called when the animation is complete
        /// </summary>
        private void ConnectionDialog_AnimationCompleted()
        {
            if (this.ConnectionDialogViewModel != null)
            {
                this.ConnectionDialogViewModel.AnimationCompleted();
            }

            // Focus is taken back so the shortcuts set for the new step react at once.
            this.Focus();
        }

        /// <summary>
        /// This method is called when the dialog is closed.
        /// </summary>
        /// <param name="sender">The object that invoked this event.</param>
        /// <param name="e">The event arguments.</param>
        private void FuseBaseDialog_Closed(object sender, EventArgs e)
        {
            // Only set ConnectionWindowResult if ConnectWindow has set one.
            if (this.DialogResult is ConnectionWindowResults)
            {
                // DialogResult is only taken over when it holds a ConnectionWindowResults;
                // otherwise ConnectionWindowResult keeps its default.
                this.ConnectionWindowResult = (ConnectionWindowResults)this.DialogResult;

                if (this.ConnectionDialogViewModel != null && this.ConnectionDialogViewModel.StateMachine != null)
                {
                    // Read before Dispose clears the view model, since readers query
                    // FullRestoreSide after the window has closed.
                    this.FullRestoreSide = this.ConnectionDialogViewModel.StateMachine.FirmwareCorruptedSide;
                }
            }

            // Every close path disposes, so the view model is released even when no result was
            // set.
            this.Dispose();
        }

        /// <summary>
        /// Implementation of the dispose method from the IDisposable interface.
        /// </summary>
        public void Dispose()
        {
            // Unhook all events
            this.Loaded -= this.ConnectionDialog_LoadedForProductSimulation;
            // Unhooking twice is harmless, so Dispose may run more than once.
            this.AnimationCompleted -= this.ConnectionDialog_AnimationCompleted;

            if (this.ConnectionDialogViewModel != null)
            {
                // Unsubscribed before disposing so a late state change can no longer reach this
                // closed window.
                this.ConnectionDialogViewModel.UpdateConnectionViewModelState -= this.ConnectionDialogViewModel_UpdateConnectionViewModelState;
                this.ConnectionDialogViewModel.Dispose();
                // Clearing the property makes the later null checks skip work on a disposed view
                // model.
                this.ConnectionDialogViewModel = null;
            }
        }
        #endregion
    }
}
