namespace CyveZo.Fuse.DeviceManager.UI.Views
{
    using ConnectionStateMachine;
    using Domain.Interfaces;
    using FrameWorkController.Interfaces;
    using System;
    using System.Windows;
    using Fuse.UI.CustomWindows.DomainBase;
    using Library.StringService;
    using ViewModels;

    /// <summary>
    /// Interaction logic for DirectionalityDialog.xaml
    /// </summary>
    public partial class DirectionalityDialog : RoundedDialog
    {
        private readonly IStringServiceManager _StrSrvManager;
        private readonly ISession _Session;
        private readonly IFrameWorkController _FrameWorkController;

        /// <summary>
        /// This is a dependency property so that XAML bindings see a view model that is assigned
        /// after loading.
        /// </summary>
        public static readonly DependencyProperty ConnectionDirectionalityViewModelProperty =
        DependencyProperty.Register("ConnectionDirectionalityViewModel", typeof(ConnectionDirectionalityViewModel), typeof(DirectionalityDialog));

        public ConnectionDirectionalityViewModel ConnectionDirectionalityViewModel
        {
            get { return (ConnectionDirectionalityViewModel)GetValue(ConnectionDirectionalityViewModelProperty); }
            set { SetValue(ConnectionDirectionalityViewModelProperty, value); }
        }

        /// <summary>
        /// Constructor, creates a directionality dialog without Session and StringService
        /// </summary>
        public DirectionalityDialog() : this(null, null)
        {
        }

        /// <summary>
        /// Constructor, creates an directionality dialog with passed Session and StringService
        /// </summary>
        /// <param name="session"></param>
        /// <param name="stringService"></param>
        public DirectionalityDialog(ISession session, IStringServiceManager stringService) : this(session, stringService, null)
        {
        }

        /// <summary>
        /// Constructor, creates an directionality dialog with passed Session, StringService, and FrameWorkContoller
        /// </summary>
        /// <param name="session"></param>
        /// <param name="stringService"></param>
        /// <param name="frameWorkController"></param>
        public DirectionalityDialog(ISession session, IStringServiceManager stringService, IFrameWorkController frameWorkController)
      : base(true, true)
        {
            // This must run first so that the XAML Closed handler is attached before the view
            // model exists.
            InitializeComponent();

            _StrSrvManager = stringService;
            _Session = session;
            _FrameWorkController = frameWorkController;

            // The view model gets the base dialog's close command so it can close this window
            // itself; session and string service are passed even when null, as they are from the
            // parameterless constructor.
            ConnectionDirectionalityViewModel = new ConnectionDirectionalityViewModel(session, stringService, null, base.CloseCommand);
            ConnectionDirectionalityViewModel.SetUpDirectionalityProps();
        }

        /// <summary>
        /// This re-runs the setup so that a dialog which is shown again displays current values
        /// rather than those from construction.
        /// </summary>
        public void Initialize()
        {
            ConnectionDirectionalityViewModel.SetUpDirectionalityProps();
        }
        /// <summary>
        /// Event fires when the Directionality dialog closes and disposes of it's objects
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RoundedDialog_Closed(object sender, EventArgs e)
        {
            // This handler is attached in the XAML, so the view model is released every time the
            // window closes.
            Dispose();
        }

        /// <summary>
        /// Disposes of object properties
        /// </summary>
        public void Dispose()
        {
            ConnectionDirectionalityViewModel.Dispose();
        }
    }
}
