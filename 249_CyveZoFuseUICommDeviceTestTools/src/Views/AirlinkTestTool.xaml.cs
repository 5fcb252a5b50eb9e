/*
 * Hosts the Airlink test view model in a rounded dialog. The constructor stores the collaborators,
 * builds the XAML, creates the view model with the dialog's CloseCommand and exposes it through a
 * dependency property for binding. When the dialog closes, the handler takes the dongle out of
 * test mode through the view model.
 */
namespace CyveZo.Fuse.UI.CommDeviceTestTools.Views
{
    using System;
    using System.Windows;

    using CyveZo.Fuse.DeviceManager.UI.ViewModels;
    using CyveZo.Fuse.Domain.Interfaces;
    using CyveZo.Fuse.FrameWorkController.Interfaces;
    using CyveZo.Fuse.Library.StringService;
    using CyveZo.Fuse.UI.CommDeviceTestTools.ViewModels;
    using CyveZo.Fuse.UI.CustomWindows.DomainBase;
    using CyveZo.Fuse.UI.Support;

    /// <summary> The Airlink test dialog. </summary>
    public partial class AirlinkTestTool : RoundedDialog
    {
        #region Fields

        /// <summary> The session.</summary>
        private readonly ISession _Session;

        private readonly IStringServiceManager _StringServiceManager;

        private readonly IFrameWorkController _FrameworkController;

        #endregion

        #region Constructors and Destructors

        /// <summary> Initializes a new instance of the <see cref="AirlinkTestTool"/> class.</summary>
        /// <param name="frameworkController">The framework controller.</param>
        /// <param name="session">The session.</param>
        /// <param name="strManager">The str Manager.</param>
        /// <exception cref="ArgumentNullException"></exception>
        public AirlinkTestTool(IFrameWorkController frameworkController, ISession session, IStringServiceManager strManager)
        {
            // Only the string manager is required; the controller and session may be null, in
            // which case the view model's Test does nothing.
            if (strManager == null)
            {
                throw new ArgumentNullException("strManager", "String Manager cannot be null");
            }

            this._StringServiceManager = strManager;
            this._Session = session;
            this._FrameworkController = frameworkController;

            // The components are built before the view model is assigned, so bindings pick it up
            // through the property change.
            this.InitializeComponent();

            this.AirlinkTestViewModel = new AirlinkTestViewModel(this._FrameworkController, session, strManager, this.CloseCommand);
            this.Closing += this.AirlinkTestTool_Closing;
        }

        #endregion

        #region Public Properties
        public static readonly DependencyProperty AirlinkTestViewModelProperty = DependencyProperty.Register("AirlinkTestViewModel", typeof(AirlinkTestViewModel), typeof(AirlinkTestTool));
        public AirlinkTestViewModel AirlinkTestViewModel
        {
            get { return (AirlinkTestViewModel)GetValue(AirlinkTestViewModelProperty); }
            set { SetValue(AirlinkTestViewModelProperty, value); }
        }
        #endregion

        private void AirlinkTestTool_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The handler removes itself at once, so leaving test mode happens only on the first
            // Closing event; it never cancels the close.
            Closing -= AirlinkTestTool_Closing;

            if (AirlinkTestViewModel != null)
            {
                AirlinkTestViewModel.LeaveTestMode();
            }
        }
    }
}
