/*
 * Drives the fitting-data read step of a device connection dialog by mirroring session state into
 * WPF dependency properties and relaying the framework controller's read events. The constructor
 * snapshots instrument status, read state, products and the connected side, then subscribes to
 * progress and read-completion events. The state machine calls UpdateView: on
 * InitializeExplicitRead it may advance automatically, and on ExplicitRead it marks reading as
 * started, which disables Exit. When the read completes, ReadProcessCompleted unsubscribes, may
 * reset binaural features, and closes the window with the result status.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using FuseCommon = CyveZo.Fuse.Common;
using DomainSupport = CyveZo.Fuse.DomainSupport;
using FwControllerInterfaces = CyveZo.Fuse.FrameWorkController.Interfaces;
using StringService = CyveZo.Fuse.Library.StringService;
using Support = CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    public class ReadViewModel : ConnectionBaseViewModel
    {
        #region Fields

        /// <summary>
        /// These are registered without property metadata, so each starts at its type's default:
        /// null for the view model and products, false for IsReading, and the enum's default value
        /// for ReadState.
        /// </summary>
        public static readonly DependencyProperty ProgressViewModelProperty = DependencyProperty.Register("ProgressViewModel", typeof(ProgressViewModel), typeof(ReadViewModel));
        public static readonly DependencyProperty IsReadingProperty = DependencyProperty.Register("IsReading", typeof(bool), typeof(ReadViewModel));
        public static readonly DependencyProperty ReadStateProperty = DependencyProperty.Register("ReadState", typeof(Common.ReadStates), typeof(ReadViewModel));
        public static readonly DependencyProperty RightProductProperty = DependencyProperty.Register("RightProduct", typeof(DomainSupport.Product), typeof(ReadViewModel));
        public static readonly DependencyProperty LeftProductProperty = DependencyProperty.Register("LeftProduct", typeof(DomainSupport.Product), typeof(ReadViewModel));

        private readonly FwControllerInterfaces.IFrameWorkController _FrameworkController;
        private readonly Domain.Interfaces.ISession _Session;
        /// <summary>
        /// Read once in the constructor and kept for the life of the view model;
        /// ResetBinauralFeatures receives this value, not a fresh session query.
        /// </summary>
        private readonly FuseCommon.EarSide _ConnectedSide;

        #endregion

        #region Properties (Public)

        public ProgressViewModel ProgressViewModel { get { return (ProgressViewModel)GetValue(ProgressViewModelProperty); } set { SetValue(ProgressViewModelProperty, value); } }
        public bool IsReading { get { return (bool)GetValue(IsReadingProperty); } private set { SetValue(IsReadingProperty, value); } }
        public Common.ReadStates ReadState { get { return (Common.ReadStates)GetValue(ReadStateProperty); } private set { SetValue(ReadStateProperty, value); } }
        public FuseCommon.ObjectName NameNoDataLeft { get; private set; }
        public FuseCommon.ObjectName NameNoDataRight { get; private set; }
        public DomainSupport.Product RightProduct { get { return (DomainSupport.Product)GetValue(RightProductProperty); } private set { SetValue(RightProductProperty, value); } }
        public DomainSupport.Product LeftProduct { get { return (DomainSupport.Product)GetValue(LeftProductProperty); } private set { SetValue(LeftProductProperty, value); } }

        #endregion

        #region Commands

        public Fuse.UI.Support.DelegateCommand ExitCommand { get; private set; }
        public Fuse.UI.Support.DelegateCommand ContinueCommand { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Chains to the main constructor with every dependency passed as null.
        /// </summary>
        public ReadViewModel()
            : this(null, null, null, null, null)
        {
        }

        public ReadViewModel(FwControllerInterfaces.IFrameWorkController frameworkController, Domain.Interfaces.ISession session, StringService.IStringServiceManager stringService, ConnectionStateMachine.StateMachine connectionStateMachine, Fuse.UI.Support.DelegateCommand closeCommand) : base(stringService, connectionStateMachine, closeCommand)
        {
            _FrameworkController = frameworkController;
            _Session = session;
           
            // The progress view model must exist before the ProgressChanged subscription below,
            // since that subscription binds to this instance's handler.
            ProgressViewModel = new ProgressViewModel(session, stringService, null, closeCommand);

            InitializeCommands();

            // For each side, a binaural environment mismatch selects the mismatch text; any other
            // status selects the plain no-data text. These are ordinary properties set only here.
            if(_Session.LeftInstrumentStatus == FuseCommon.InstrumentStatus.BinauralEnvironmentMisMatch)
            {
                NameNoDataLeft = stringService.GetString(RunTimeStringIDs.BinauralMisMatchLeft);
            }
            else
            {
                NameNoDataLeft = stringService.GetString(RunTimeStringIDs.NoDataLeft);
            }

            if (_Session.RightInstrumentStatus == FuseCommon.InstrumentStatus.BinauralEnvironmentMisMatch)
            {
                NameNoDataRight = stringService.GetString(RunTimeStringIDs.BinauralMisMatchRight);
            }
            else
            {
                NameNoDataRight = stringService.GetString(RunTimeStringIDs.NoDataRight);
            }

            _ConnectedSide = _Session.GetConnectedSide();
            IsReading = false;
            // A snapshot of the state machine's value at construction; later changes to
            // ExplicitReadState do not reach ReadState, which this class sets nowhere else.
            ReadState = StateMachine.ExplicitReadState;
            RightProduct = GetProductByActiveProduct(_Session.ActiveProductRight);
            LeftProduct = GetProductByActiveProduct(_Session.ActiveProductLeft);

            _FrameworkController.ProgressChanged += ProgressViewModel.ProgressViewModel_ProgressChanged;
            _FrameworkController.ReadProcessCompleted += ReadProcessCompleted;

            // Picks which string table AddStrings loads: literal text in the designer,
            // string-service IDs at run time.
            if (IsInDesignMode)
            {
                InitializeDesignFields();
            }
            else
            {
                InitializeRunTimeFields();
            }
        }

        #endregion

        #region Call Backs

        /// <summary>
        /// This method is for the framework controller to return the Explicit Read Status
        /// </summary>
        private void ReadProcessCompleted(object sender, FuseCommon.FuseWorkerCompletedEventArgs e)
        {
            // Clearing IsReading first re-enables the Exit command through CanExit.
            IsReading = false;

            // Detaching here means a second completion event from the controller no longer reaches
            // this view model.
            DisposeFrameworkControllerEvents();

            // A null event argument is treated as success; otherwise the worker result is cast
            // directly to the status enum.
            FuseCommon.CommunicationStatusMessage communicationStatus = FuseCommon.CommunicationStatusMessage.Success;

            if (e != null)
            {
                communicationStatus = (FuseCommon.CommunicationStatusMessage)e.Result;
            }

            if (communicationStatus == FuseCommon.CommunicationStatusMessage.Success)
            {
                // Only a successful read in one of the two BothSidesNoData states resets binaural
                // features, and only for the side captured at construction; failures and other
                // states go straight to closing.
                if (ReadState == Common.ReadStates.BothSidesNoDataRight || ReadState == Common.ReadStates.BothSidesNoDataLeft)
                {
                    _FrameworkController.ResetBinauralFeatures(_ConnectedSide);
                }
            }

            CloseWindow(communicationStatus);
        }

        /// <summary>
        /// Passes null through, so a side with no active product leaves its Product property null.
        /// </summary>
        private DomainSupport.Product GetProductByActiveProduct(Domain.Interfaces.IActiveProduct activeProduct)
        {
            if (activeProduct == null)
            {
                return null;
            }

            return activeProduct.ProductStore;
        }
        #endregion

        #region Methods (private)

        private void InitializeCommands()
        {
            // Both commands wrap private methods; their last two constructor arguments are passed
            // as null.
            ContinueCommand = new Fuse.UI.Support.DelegateCommand(
                c => { Continue(); }
                , c => { return CanContinue(); }
                , null
                , null);

            ExitCommand = new Fuse.UI.Support.DelegateCommand(
                c => { Exit(); }
                , c => { return CanExit(); }
                , null
                , null);
        }

        private void InitializeRunTimeFields()
        {
            //runtime
            AddStrings(typeof(RunTimeStringIDs));
        }

        private void InitializeDesignFields()
        {
            //Design time
            AddStrings(typeof(DesignTimeStringIDs));
        }

        #region Commands Methods


        private bool CanContinue()
        {
            return false;
        }
       
        private void Continue()
        {
            StateMachine.SetNextState(Common.ConnectionStateEvents.Continue);
        }

        /// <summary>
        /// Exit is offered only while no explicit read is running, so Escape has no effect during a
        /// read.
        /// </summary>
        private bool CanExit()
        {
            return IsReading == false;
        }

        private void Exit()
        {
            // Leaving by Exit always reports Canceled, unlike a completed read, which reports the
            // worker's status.
            CloseWindow(FuseCommon.CommunicationStatusMessage.Canceled);
        }

        #endregion
        #endregion

        #region Methods (public)

        /// <summary>
        /// Returns a list of objects based on the KeyBinding class
        /// </summary>
        public List<KeyBinding> GetKeyBindings()
        {
            // Each call builds a new list with new bindings: Return goes to Continue and Escape
            // goes to Exit.
            return new List<KeyBinding>()
            {
                new KeyBinding(ContinueCommand, Key.Return, ModifierKeys.None),
                new KeyBinding(ExitCommand, Key.Escape, ModifierKeys.None)
            };
        }

        /// <summary>
        /// Declared with new, so this body runs only when called through a ReadViewModel-typed
        /// reference; it releases commands, events and the progress view model before the base
        /// cleanup.
        /// </summary>
        public new void Dispose()
        {
            ExitCommand = null;
            ContinueCommand = null;
            
            
            // Also called from ReadProcessCompleted; removing a delegate that is no longer
            // subscribed is a no-op in C#, so running it twice does no harm.
            DisposeFrameworkControllerEvents();

            if (ProgressViewModel != null)
            {
                ProgressViewModel.Dispose();
            }

            base.Dispose();
        }

        private void DisposeFrameworkControllerEvents()
        {
            if (_FrameworkController != null)
            {
                if (ProgressViewModel != null)
                {
                    // Removal uses the current ProgressViewModel property, so it detaches the
                    // handler of whichever instance the property holds now.
                    _FrameworkController.ProgressChanged -= ProgressViewModel.ProgressViewModel_ProgressChanged;
                }
                _FrameworkController.ReadProcessCompleted -= ReadProcessCompleted;
            }
        }

        /// <summary>
        /// Event happens when we try to change the screen
        /// </summary>
        public void UpdateView(Common.ConnectionStates connectionState)
        {
            // Connection states other than these two are ignored.
            switch (connectionState)
            {
                case Common.ConnectionStates.InitializeExplicitRead:
                    {
                        // Advances only when no read is running and ReadState is one of the three
                        // OK states or one of the two BothSidesNoData states; for any other read
                        // state the view stays and waits for the user.
                        if (!IsReading &&
                            (ReadState == Common.ReadStates.OKBoth ||
                            ReadState == Common.ReadStates.OKRight ||
                            ReadState == Common.ReadStates.OKLeft ||
                            ReadState == Common.ReadStates.BothSidesNoDataRight ||
                            ReadState == Common.ReadStates.BothSidesNoDataLeft))
                        {
                            StateMachine.SetNextState(Common.ConnectionStateEvents.Continue);
                        }
                    }
                    break;
                case Common.ConnectionStates.ExplicitRead:
                    {
                        // Once set, IsReading stays true until ReadProcessCompleted clears it,
                        // which keeps Exit disabled for the whole read.
                        IsReading = true;
                    }
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Each field holds a key that is looked up through the string service; AddStrings takes
        /// the class type, and the constructor also reads the NoData and BinauralMisMatch keys
        /// directly.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public static readonly string Title = "8663";//Fitting Data
            public static readonly string NoDataRight = "8664";//No previous data was found on the Right Instrument
            public static readonly string NoDataLeft = "8665";//No previous data was found on the Left Instrument
            public static readonly string NoDataBoth = "8666";//No previous data was found on both instruments
            public static readonly string ContinueRight = "8667";//Continue reading instrument(s) will only read the fitting data from the Left Instrument and all of the Binaural Features will be turned off.
            public static readonly string ContinueLeft = "8668";
            public static readonly string Back = "7617";//Back
            public static readonly string Continue = "4135";//Continue
            public static readonly string BinauralMisMatchRight = "8824";
            public static readonly string BinauralMisMatchLeft = "8823";
        }

        /// <summary>
        /// Each tuple pairs a name that matches a field in RunTimeStringIDs with an ObjectName
        /// holding literal text, so designer previews can show text without a string service.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, FuseCommon.ObjectName> Title = new Tuple<string, FuseCommon.ObjectName>("Title", new FuseCommon.ObjectName(-1, "Fitting Data"));
            public static readonly Tuple<string, FuseCommon.ObjectName> NoDataRight = new Tuple<string, FuseCommon.ObjectName>("NoDataRight", new FuseCommon.ObjectName(-1, "No previous data was found on the Right Instrument"));
            public static readonly Tuple<string, FuseCommon.ObjectName> NoDataLeft = new Tuple<string, FuseCommon.ObjectName>("NoDataLeft", new FuseCommon.ObjectName(-1, "No previous data was found on the Left Instrument"));
            public static readonly Tuple<string, FuseCommon.ObjectName> NoDataBoth = new Tuple<string, FuseCommon.ObjectName>("NoDataBoth", new FuseCommon.ObjectName(-1, "No previous data was found on both instruments"));
            public static readonly Tuple<string, FuseCommon.ObjectName> ContinueRight = new Tuple<string, FuseCommon.ObjectName>("ContinueRight", new FuseCommon.ObjectName(-1, "Continue reading instrument(s) will only read the fitting data from the Left Instrument and all of the Binaural Features will be turned off."));
            public static readonly Tuple<string, FuseCommon.ObjectName> ContinueLeft = new Tuple<string, FuseCommon.ObjectName>("ContinueLeft", new FuseCommon.ObjectName(-1, "Continue reading instrument(s) will only read the fitting data from the Right Instrument and all of the Binaural Features will be turned off."));
            public static readonly Tuple<string, FuseCommon.ObjectName> Back = new Tuple<string, FuseCommon.ObjectName>("Back", new FuseCommon.ObjectName(-1, "Back"));
            public static readonly Tuple<string, FuseCommon.ObjectName> Continue = new Tuple<string, FuseCommon.ObjectName>("Continue", new FuseCommon.ObjectName(-1, "Continue"));
        }
    }
}
