namespace CyveZo.Fuse.DeviceManager.UI.Views
{
    using System;
    using System.Windows;
    using CyveZo.Fuse.Common;
    using CyveZo.Fuse.DeviceManager.UI.ViewModels;
    using CyveZo.Fuse.Domain.Interfaces;
    using CyveZo.Fuse.FrameWorkController.Interfaces;
    using CyveZo.Fuse.Hosts;
    using CyveZo.Fuse.Library.StringService;
    using CyveZo.Fuse.UI.CustomWindows.DomainBase;

    /// <summary>
    /// Interaction logic for CyveZo.Fuse.DeviceManager.UI.ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : RoundedDialog
    {
        /// <summary>
        /// Identifies the <see cref="ProgressViewModel"/> dependency property. 
        /// </summary>
        public static readonly DependencyProperty ProgressViewModelProperty = DependencyProperty.Register("ProgressViewModel", typeof(ProgressViewModel), typeof(ProgressDialog));

        /// <summary>
        /// The string service manager
        /// </summary>
        private readonly IStringServiceManager _StrSrvManager = null;

        /// <summary>
        /// The session of the dialog
        /// </summary>
        private readonly ISession _Session;

        /// <summary>
        /// The earside
        /// </summary>
        private readonly EarSide _SideToPerform;

        /// <summary>
        /// The operation to perform by the ProgressDialog is its not empty (Enums.OperationEnums.None). 
        /// </summary>
        private OperationEnums _OperationToPerform;

        /// <summary>
        /// The framework controller
        /// </summary>
        private readonly IFrameWorkController _FrameWorkController;

        /// <summary>
        /// Initializes a new instance of the ProgressDialog class.
        /// Uses a default constructor
        /// </summary>
        public ProgressDialog()
            : this(null, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ProgressDialog class.
        /// </summary>
        /// <param name="session">The current session</param>
        /// <param name="stringService">The current string service</param>
        public ProgressDialog(ISession session, IStringServiceManager stringService)
            : this(session, stringService, null, OperationEnums.None)
        {
        }

        /// <summary>
        /// Initializes a new instance of the ProgressDialog class.
        /// </summary>
        /// <param name="session">The current session</param>
        /// <param name="stringService">The current string service</param>
        /// <param name="frameWorkController">The current framework controller</param>
        /// <param name="operation">The operation to perform when the dialog loads</param>
        /// <param name="side">The side to perform the operation on</param>
        public ProgressDialog(ISession session, IStringServiceManager stringService, IFrameWorkController frameWorkController, OperationEnums operation, EarSide side = EarSide.NO_EARS)
            : base(true, true)
        {
            this.InitializeComponent();
            this._StrSrvManager = stringService;
            this._Session = session;
            this._FrameWorkController = frameWorkController;
            this._OperationToPerform = operation;
            this._SideToPerform = side;

            // A null controller from the shorter constructors skips the connection-lost hookup and
            // the automatic operation on load.
            if (this._FrameWorkController != null)
            {
                 ////We need to make sure that we have a fresh callback pointer
                this._FrameWorkController.ConnectionLostEventOverride = null;
                // Assigning null first drops any handler a previous dialog left, so only this
                // dialog sees connection-lost callbacks.
                this._FrameWorkController.ConnectionLostEventOverride += this.OnConnectDisconnectHandler;
            }

            // Initialize the viewmodel
            this.ProgressViewModel = new ProgressViewModel(session, stringService, this.CloseCommand);
        }

        #region Public Properties

        /// <summary>
        /// Gets a value which indicates if the operation(s) that was triggered from this window
        /// has been succesfully performed, and that the device should be reconnected
        /// </summary>
        public bool ReConnectRequested { get; protected set; }

        /// <summary>
        /// Gets or sets the View model associated to the ProgressDialog Form.
        /// </summary>
        public ProgressViewModel ProgressViewModel
        {
            get
            {
                return (ProgressViewModel)this.GetValue(ProgressViewModelProperty);
            }

          set
            {
                this.SetValue(ProgressViewModelProperty, value);
            }
        }

        #endregion

        #region Locals
        /// <summary>
        /// I collect all local constants in one place so we at some point may collect them all in our StringService
        /// </summary>
        public class LocalStrings
        {
            /// <summary>
            /// 4192 - Reading Hearing Instrument
            /// </summary>
            public const string ReadingHI = "4192";

            /// <summary>
            /// Reading your data from NOAHfit
            /// </summary>
            public const string NoahHost = "2972";

            /// <summary>
            /// 5358 - Reading your data from NOAH
            /// </summary>
            public const string StandAloneHost = "5358";

            /// <summary>
            /// Performing Initial Fit
            /// </summary>
            public const string InitialFit = "3985";

            /// <summary>
            /// Initiating fitting software closing
            /// </summary>
            public const string Exit = "7647";

            /// <summary>
            /// Select Hearing Instrument
            /// </summary>
            public const string SelectHI = "2163";

            /// <summary>
            /// Loading product catalog. Please wait
            /// </summary>
            public const string LoadingProductCataog = "3956";
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Perfoms the operation
        /// </summary>
        /// <param name="frameWorkController">Framework controller to be used for the Noah and ReadDevices operation</param>
        /// <param name="operation">The operation to be performed</param>
        public void PerformOperation(IFrameWorkController frameWorkController, OperationEnums operation)
        {
            if (this.ProgressViewModel != null)
            {
                switch (operation)
                {
                    case OperationEnums.ReadHearingInstrument:
                        // _StrSrvManager and _Session are used without checks, so the operation
                        // needs both passed to the constructor.
                        this.ProgressViewModel.WindowTitle = this._StrSrvManager.GetString(LocalStrings.ReadingHI);
                        // Only the side reported as connected by the session is read.
                        this.ProgressViewModel.ReadDevices(frameWorkController, this._Session.GetConnectedSide());
                        break;
                    case OperationEnums.LoadFromNoah:
                        // The title depends on the host type, one text for NoahHost and another
                        // for any other host.
                        this.ProgressViewModel.WindowTitle = this._Session.Host is NoahHost ? this._StrSrvManager.GetString(LocalStrings.NoahHost) : this._StrSrvManager.GetString(LocalStrings.StandAloneHost);
                        this.ProgressViewModel.ReadFromNoah(frameWorkController);
                        break;
                    case OperationEnums.PerformInitialFit:
                        this.ProgressViewModel.WindowTitle = this._StrSrvManager.GetString(LocalStrings.InitialFit);
                        this.ProgressViewModel.PerformInitialFit(frameWorkController, this._SideToPerform);
                        break;

                    // Fitting mode change and frequent-environment recalculation share the initial
                    // fit title.
                    case OperationEnums.AdjustClientFittingMode:
                        this.ProgressViewModel.WindowTitle = this._StrSrvManager.GetString(LocalStrings.InitialFit);
                        this.ProgressViewModel.ChangeClientFittingMode(frameWorkController);
                        break;
                    case OperationEnums.RecalculateFrequentEnvironments:
                        this.ProgressViewModel.WindowTitle = this._StrSrvManager.GetString(LocalStrings.InitialFit);
                        this.ProgressViewModel.RecalculateFrequentEnvironments(frameWorkController);
                        break;
                    case OperationEnums.ClosingJALLERIX:
                        this.ProgressViewModel.WindowTitle = this._StrSrvManager.GetString(LocalStrings.Exit);
                        this.ProgressViewModel.HandleFittingSoftwareClosing(frameWorkController);
                        break;
                    case OperationEnums.SelectHI:
                        this.ProgressViewModel.WindowTitle = this._StrSrvManager.GetString(LocalStrings.SelectHI);
                        this.ProgressViewModel.TitleText = this._StrSrvManager.GetString(LocalStrings.LoadingProductCataog);
                        // TitleText is set only here, under the product catalog loading text.
                        this.ProgressViewModel.CheckIsProductIsLoaded();
                        break;
                }
            }
        }

        /// <summary>
        /// Handles the Loaded event of the ProgressDialog control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private void RoundedDialog_Loaded(object sender, EventArgs e)
        {
            // None means the dialog was opened only for display; the caller then starts any
            // operation through PerformOperation itself.
            if (this._OperationToPerform != OperationEnums.None && this._FrameWorkController != null)
            {
                this.PerformOperation(this._FrameWorkController, this._OperationToPerform);
            }
        }

        /// <summary>
        /// This method is called when the dialog is closed.
        /// This is to reset the procedures done on the framecontroller
        /// </summary>
        /// <param name="sender">the object sendind the message</param>
        /// <param name="e">event arguments</param>
        private void RoundedDialog_Closed(object sender, EventArgs e)
        {
            if (this._FrameWorkController != null)
            {
                // The override is cleared on close so the controller stops calling a dialog that
                // is gone.
                this._FrameWorkController.ConnectionLostEventOverride = null;
            }

            this.Dispose();
        }

        /// <summary>
        /// Marks that a reconnect is requested when the connection is lost
        /// </summary>
        /// <param name="side">The side reported by the connection lost callback</param>
        private void OnConnectDisconnectHandler(EarSide side)
        {
            // The flag only ever moves from false to true; after the first lost connection further
            // callbacks change nothing, and the side is not kept.
            if (this._FrameWorkController != null && !this.ReConnectRequested)
            {
                this.ReConnectRequested = true;
            }
        }
        #endregion

        #region IDisposable implementation
        /// <summary>
        /// Implementation of the dispose method from the IDisposable interface.
        /// </summary>
        public void Dispose()
        {
            // No null check here, so a second Dispose or a failed view model creation would throw.
            this.ProgressViewModel.Dispose();
        }
        #endregion
    }
}
