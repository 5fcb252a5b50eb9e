/*
 * Modal paste-program dialog that hosts a PasteProgramViewModel and guards how it may be closed.
 * The constructor requires a session and builds the view model with the dialog's CloseCommand and
 * the left and right suffixes. It then subscribes to the active products' events before loading
 * the XAML. A close that is not accepted is cancelled while the view model says it cannot cancel.
 * The one exception is a close that follows a device disconnect. On disconnect the handler
 * unsubscribes, flags the state and closes the dialog, and OnClosed unsubscribes again on any
 * close.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Interaction logic for PasteProgram.xaml
    /// </summary>
    public partial class PasteProgram : RoundedDialog
    {
        #region Properties
        /// <summary>
        /// Set only by the disconnect handler, so that OnClosing lets that forced close through
        /// even when the view model would block cancelling.
        /// </summary>
        public bool DeviceDisconnected { get; private set; }


        /// <summary>
        /// Backed by a dependency property so the XAML can bind to the view model through the
        /// dialog.
        /// </summary>
        public PasteProgramViewModel PasteProgramViewModel
        {
            get { return (PasteProgramViewModel)GetValue(PasteProgramViewModelProperty); }
            set { SetValue(PasteProgramViewModelProperty, value); }
        }

        // Using a DependencyProperty as the backing store for PasteProgramViewModel.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty PasteProgramViewModelProperty =
            DependencyProperty.Register("PasteProgramViewModel", typeof(PasteProgramViewModel), typeof(PasteProgram));

        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        /// <summary>
        /// Used by both AttachListeners and DetachListeners, which read the left and right active
        /// products from it each time they run.
        /// </summary>
        private ISession _Session;
        #endregion /Properties

        #region Constructor
        public PasteProgram(ISession session, IStringServiceManager strManager, ProgramCouplerController pcController, ProgramCoupler srcPgmCoupler, ProgramCoupler tgtPgmCoupler, string leftSuffix, string rightSuffix)
        {
            // Validation happens before the field is stored, because the listener methods below
            // dereference _Session without a null check.
            _Validator.VerifyNonNull(session);
            _Session = session;

            // The view model is assigned before InitializeComponent, so the XAML bindings find a
            // populated view model when they are created.
            this.PasteProgramViewModel = new PasteProgramViewModel(session, strManager, pcController, srcPgmCoupler, tgtPgmCoupler, this.CloseCommand);
            this.PasteProgramViewModel.LeftEnvSuffix = leftSuffix;
            this.PasteProgramViewModel.RightEnvSuffix = rightSuffix;

            AttachListeners();

            InitializeComponent();
        }
        #endregion /Constructor

        #region Event Handlers
        protected override void OnClosing(CancelEventArgs e)
        {
            // A null or false DialogResult both count as "not accepted" here.
            bool retVal = this.DialogResult != null && (bool)this.DialogResult;
            if (!retVal && !this.DeviceDisconnected)
            {
                if (this.PasteProgramViewModel != null && !this.PasteProgramViewModel.CanCancel)
                {
                    // Cancelling keeps the dialog open while the paste cannot be abandoned;
                    // accepted results and disconnects skip this check.
                    e.Cancel = true;
                }
            }
            base.OnClosing(e);
        }
        protected override void OnClosed(EventArgs e)
        {
            // Unsubscribing here stops the active products from keeping this closed dialog
            // reachable through their events.
            DetachListeners();
            base.OnClosed(e);
        }

        private void DetachListeners()
        {
            if (_Session.ActiveProductLeft != null)
            {
                _Session.ActiveProductLeft.ActiveProductEvent -= OnActiveProductEvent;
            }
            if (_Session.ActiveProductRight != null)
            {
                _Session.ActiveProductRight.ActiveProductEvent -= OnActiveProductEvent;
            }
        }

        private void AttachListeners()
        {
            if (_Session.ActiveProductLeft != null)
            {
                _Session.ActiveProductLeft.ActiveProductEvent += OnActiveProductEvent;
            }
            if (_Session.ActiveProductRight != null)
            {
                _Session.ActiveProductRight.ActiveProductEvent += OnActiveProductEvent;
            }
        }

        private void OnActiveProductEvent(FittingSystemEvents CallbackID, EarSide EarSide, object Args)
        {
            if (CallbackID == FittingSystemEvents.DeviceDisconnected)
            {
                Logger.LogDebugData(string.Format("PasteProgram.OnActiveProductEvent: Connection to Hearing Instrument Lost on {0}", EarSide == EarSide.RIGHT_EAR ? "Left Side" : "Right Side"), false);
                // Unsubscribing first keeps a second disconnect event from the other side from
                // running this handler again while the dialog closes.
                DetachListeners();
                // The flag must be set before Close, because Close runs OnClosing, which checks it
                // to decide whether to allow the close.
                this.DeviceDisconnected = true;
                this.Close();
            }
        }
        #endregion /Event Handlers
    }
}
