/*
 * Runs wireless device detection for a connection screen that shows one or two per-ear child view
 * models, one for each side in EarSideVisible. Start and stop requests, from the two commands or
 * internal callers, subscribe to the device manager, start or stop its detection, and pass the
 * same action on to each child. Detected devices are forwarded to every existing child, and the
 * completion event ends detection the same way a stop does. When both ears are shown, a change to
 * one child's IsConfirmed can be mirrored onto the other child. _IsDetecting tracks whether a
 * detection run is active, and Dispose unwinds every subscription before disposing the children.
 */
using System;
using System.ComponentModel;
using System.Windows;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    /// <summary>
    /// Parent of the right and left child view models, which share this instance's session, string
    /// service, state machine and commands.
    /// </summary>
    public class ConnectionMonauralToBinauralManagerViewModel : ConnectionBaseViewModel
    {
        #region public members

        /// <summary>
        /// Holds the right-ear child; the constructor assigns it only when EarSideVisible contains
        /// RIGHT_EAR, so it can be null, and Dispose sets it back to null.
        /// </summary>
        public static readonly DependencyProperty RightConnectionMonauralToBinauralViewModelProperty =
            DependencyProperty.Register("RightConnectionMonauralToBinauralViewModel",
            typeof(ConnectionMonauralToBinauralViewModel),
            typeof(ConnectionViewModel));

        public static readonly DependencyProperty LeftConnectionMonauralToBinauralViewModelProperty =
            DependencyProperty.Register("LeftConnectionMonauralToBinauralViewModel",
            typeof(ConnectionMonauralToBinauralViewModel),
            typeof(ConnectionViewModel));

        public DelegateCommand SearchAgainCommand { get; private set; }
        public DelegateCommand StopCommand { get; private set; }
        /// <summary>
        /// Set once in the constructor; it decides which children are created and whether their
        /// confirmations are kept in sync.
        /// </summary>
        public EarSide EarSideVisible { get; private set; }

        /// <summary>
        /// With BOTH_EARS, one confirmed child is enough; with a single ear, that child must be
        /// confirmed; any other side gives false.
        /// </summary>
        public bool CanContinue
        {
            get
            {
                if (EarSideVisible == EarSide.BOTH_EARS)
                {
                    return RightConnectionMonauralToBinauralViewModel.IsConfirmed ||
                           LeftConnectionMonauralToBinauralViewModel.IsConfirmed;
                }
                else if (EarSideVisible == EarSide.LEFT_EAR)
                {
                    return LeftConnectionMonauralToBinauralViewModel.IsConfirmed;
                }
                else if (EarSideVisible == EarSide.RIGHT_EAR)
                {
                    return RightConnectionMonauralToBinauralViewModel.IsConfirmed;
                }

                return false;
            }
        }

        public ConnectionMonauralToBinauralViewModel RightConnectionMonauralToBinauralViewModel
        {
            get { return (ConnectionMonauralToBinauralViewModel)GetValue(RightConnectionMonauralToBinauralViewModelProperty); }
            set { SetValue(RightConnectionMonauralToBinauralViewModelProperty, value); }
        }

        public ConnectionMonauralToBinauralViewModel LeftConnectionMonauralToBinauralViewModel
        {
            get { return (ConnectionMonauralToBinauralViewModel)GetValue(LeftConnectionMonauralToBinauralViewModelProperty); }
            set { SetValue(LeftConnectionMonauralToBinauralViewModelProperty, value); }
        }

        #endregion public members

        #region private members

        private readonly ISession _Session;
        /// <summary>
        /// Guards StartDetecting against a second start while a run is active, and is the
        /// CanExecute source for StopCommand.
        /// </summary>
        private bool _IsDetecting = false;
        /// <summary>
        /// Set only while UpdateSelectedInstrument pushes a selection into the other child, so a
        /// change event raised by that push is ignored instead of bouncing back.
        /// </summary>
        private bool _IsSelecting = false;
        /// <summary>
        /// Assigned only for BOTH_EARS; Dispose uses them to remove the same value-changed handlers
        /// added in the constructor.
        /// </summary>
        private DependencyPropertyDescriptor _RightSelectedInstrumentDescriptor;
        private DependencyPropertyDescriptor _LeftSelectedInstrumentDescriptor;
        /// <summary>
        /// Passed to DetectAsync as the discovery period.
        /// </summary>
        private const int WIRELESS_DISC_TIME = 120;

        #endregion private members

        #region ctors and dtor

        /// <summary>
        /// Chains with a null session, string service and state machine, and with NO_EARS.
        /// </summary>
        public ConnectionMonauralToBinauralManagerViewModel()
            : this(null, null, null, EarSide.NO_EARS)
        {
        }

        public ConnectionMonauralToBinauralManagerViewModel(ISession session, 
            IStringServiceManager stringService, 
            StateMachine connectionStateMachine,
            EarSide side)
            : base(stringService, connectionStateMachine)
        {
            EarSideVisible = side;
            _Session = session;

            // Must run before the children are built, because SearchAgainCommand and StopCommand
            // are passed into their constructors.
            InitializeCommands();
            
            if (EarSideExtensions.ContainsSide(EarSideVisible, EarSide.RIGHT_EAR))
            {
                RightConnectionMonauralToBinauralViewModel =
                    new ConnectionMonauralToBinauralViewModel(session, stringService, connectionStateMachine,
                        EarSide.RIGHT_EAR, SearchAgainCommand, StopCommand);
            }
            
            if (EarSideExtensions.ContainsSide(EarSideVisible, EarSide.LEFT_EAR))
            {
                LeftConnectionMonauralToBinauralViewModel =
                    new ConnectionMonauralToBinauralViewModel(session, stringService, connectionStateMachine,
                        EarSide.LEFT_EAR, SearchAgainCommand, StopCommand);
            }

            // Only with both ears does each child's IsConfirmed get watched, so that
            // UpdateSelectedInstrument can mirror one side onto the other.
            if (side == EarSide.BOTH_EARS)
            {
                _RightSelectedInstrumentDescriptor =
                    DependencyPropertyDescriptor.FromProperty(ConnectionMonauralToBinauralViewModel.IsConfirmedProperty,
                        typeof(ConnectionMonauralToBinauralViewModel));
                if (_RightSelectedInstrumentDescriptor != null && RightConnectionMonauralToBinauralViewModel != null)
                {
                    _RightSelectedInstrumentDescriptor.AddValueChanged(RightConnectionMonauralToBinauralViewModel, UpdateSelectedInstrument);
                }

                _LeftSelectedInstrumentDescriptor =
                    DependencyPropertyDescriptor.FromProperty(ConnectionMonauralToBinauralViewModel.IsConfirmedProperty,
                        typeof(ConnectionMonauralToBinauralViewModel));
                if (_LeftSelectedInstrumentDescriptor != null && LeftConnectionMonauralToBinauralViewModel != null)
                {
                    _LeftSelectedInstrumentDescriptor.AddValueChanged(LeftConnectionMonauralToBinauralViewModel, UpdateSelectedInstrument);
                }
            }
        }

        private void InitializeCommands()
        {
            SearchAgainCommand = new DelegateCommand(c => ExecuteSearchAgain());
            // StopCommand can execute only while _IsDetecting is true.
            StopCommand = new DelegateCommand(c => ExecuteStop(), c => CanStop());
        }

        private void ExecuteSearchAgain()
        {
            StartDetecting();
        }

        private bool CanStop()
        {
            return _IsDetecting;
        }

        private void ExecuteStop()
        {
            StopDetectingDevices();
        }

        #endregion ctors and dtor

        #region methods

        /// <summary>
        /// Listeners are removed before the device manager stops, so no DeviceDetected event
        /// reaches the children after the stop. Clearing _IsDetecting lets a later StartDetecting
        /// begin a new run.
        /// </summary>
        internal void StopDetectingDevices()
        {
            DetachListeners();
            StateMachine.FrameworkController.DeviceManager.StopDetect();

            _IsDetecting = false;
            
            if (RightConnectionMonauralToBinauralViewModel != null)
            {
                RightConnectionMonauralToBinauralViewModel.StopDetectingDevices();
            }
            
            if (LeftConnectionMonauralToBinauralViewModel != null)
            {
                LeftConnectionMonauralToBinauralViewModel.StopDetectingDevices();
            }
        }

        /// <summary>
        /// Does nothing if a run is already active. Listeners are attached before DetectAsync
        /// starts, so devices reported early in the run are not lost. The side to search comes from
        /// the session's connected side, and each existing child is started after the parent call.
        /// </summary>
        internal void StartDetecting()
        {
            if (_IsDetecting == false)
            {
                AttachListeners();
                _IsDetecting = true;

                var side = _Session.GetConnectedSide();

                const int discoveryPeriod = WIRELESS_DISC_TIME;

                StateMachine.FrameworkController.DeviceManager.DetectAsync(null, discoveryPeriod, side,
                    true);
                {
                    if (RightConnectionMonauralToBinauralViewModel != null)
                    {
                        RightConnectionMonauralToBinauralViewModel.StartDetecting();                    
                    }

                    if (LeftConnectionMonauralToBinauralViewModel != null)
                    {
                        LeftConnectionMonauralToBinauralViewModel.StartDetecting();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the selection of the matching child for RIGHT_EAR or LEFT_EAR, and null for any
        /// other side.
        /// </summary>
        internal DetectedDeviceInformation? GetSelectedDevice(EarSide side)
        {
            if (side == EarSide.RIGHT_EAR)
            {
                return RightConnectionMonauralToBinauralViewModel.GetSelectedDevice();
            }
            if (side == EarSide.LEFT_EAR)
            {
                return LeftConnectionMonauralToBinauralViewModel.GetSelectedDevice();
            }

            return null;
        }

        /// <summary>
        /// Handles an IsConfirmed change on either child, and acts only when both children exist
        /// and the sender has a selected instrument with a non-empty serial. Example: the right
        /// child is confirmed with serial A and the left child also has A selected, so the left
        /// child gets ChangeSelection(true). If the right child is unconfirmed, the left child gets
        /// ChangeSelection(false) whatever its serial. Nothing happens when the two serials differ
        /// and the sender is confirmed.
        /// </summary>
        private void UpdateSelectedInstrument(object sender, EventArgs args)
        {
            if (_IsSelecting == false)
            {
                if (LeftConnectionMonauralToBinauralViewModel != null && RightConnectionMonauralToBinauralViewModel != null)
                {

                    var cm = sender as ConnectionMonauralToBinauralViewModel;
                    if (cm != null)
                    {
                        var side = cm.EarSideVisible;
                        string serial = GetSerial(cm);
                        if (serial != string.Empty)
                        {
                            if (side == EarSide.RIGHT_EAR)
                            {
                                if (serial == GetSerial(LeftConnectionMonauralToBinauralViewModel) ||
                                    cm.IsConfirmed == false)
                                {
                                    // Raising the flag around the call stops any IsConfirmed
                                    // change it causes on the other child from re-entering this
                                    // handler.
                                    _IsSelecting = true;
                                    LeftConnectionMonauralToBinauralViewModel.ChangeSelection(cm.IsConfirmed);
                                    _IsSelecting = false;
                                }
                            }
                            if (side == EarSide.LEFT_EAR)
                            {
                                if (serial == GetSerial(RightConnectionMonauralToBinauralViewModel) ||
                                    cm.IsConfirmed == false)
                                {
                                    _IsSelecting = true;
                                    RightConnectionMonauralToBinauralViewModel.ChangeSelection(cm.IsConfirmed);
                                    _IsSelecting = false;
                                }
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Returns string.Empty when the child or its SelectedInstrument is null; callers treat
        /// that as no selection.
        /// </summary>
        private string GetSerial(ConnectionMonauralToBinauralViewModel connectionMonauralToBinauralViewModel)
        {
            string serial = string.Empty;
            if (connectionMonauralToBinauralViewModel != null && connectionMonauralToBinauralViewModel.SelectedInstrument != null)
            {
                serial = connectionMonauralToBinauralViewModel.SelectedInstrument.DeviceInfo.SerialNumber;
            }

            return serial;
        }

        #region IDisposable Members

        /// <summary>
        /// Detaching first keeps a repeated attach from subscribing the handlers twice, since
        /// removing a handler that is not subscribed has no effect on a C# event.
        /// </summary>
        private void AttachListeners()
        {
            DetachListeners();
            StateMachine.FrameworkController.DeviceManager.DeviceDetected +=
                DeviceManager_DeviceDetected;
            StateMachine.FrameworkController.DeviceManager.DetectProcessCompleted +=
                DeviceManager_DetectProcessCompleted;
        }

        private void DetachListeners()
        {
            StateMachine.FrameworkController.DeviceManager.DeviceDetected -=
                DeviceManager_DeviceDetected;
            StateMachine.FrameworkController.DeviceManager.DetectProcessCompleted -=
                DeviceManager_DetectProcessCompleted;
        }

        /// <summary>
        /// Each detected device goes to every existing child, so each side builds its own list from
        /// the same detection run.
        /// </summary>
        private void DeviceManager_DeviceDetected(DetectedDeviceInformation deviceInfo)
        {
            if (RightConnectionMonauralToBinauralViewModel != null)
            {
                RightConnectionMonauralToBinauralViewModel.AddDevice(deviceInfo);
            }

            if (LeftConnectionMonauralToBinauralViewModel != null)
            {
                LeftConnectionMonauralToBinauralViewModel.AddDevice(deviceInfo);
            }
        }

        /// <summary>
        /// Ends the run like StopDetectingDevices, but does not call StopDetect because the device
        /// manager has already finished. Resetting _IsDetecting lets SearchAgainCommand start a new
        /// run.
        /// </summary>
        private void DeviceManager_DetectProcessCompleted(object sender, FuseWorkerCompletedEventArgs e)
        {
            DetachListeners();
            _IsDetecting = false;
            
            if (RightConnectionMonauralToBinauralViewModel != null)
            {
                RightConnectionMonauralToBinauralViewModel.StopDetectingDevices();
            }

            if (LeftConnectionMonauralToBinauralViewModel != null)
            {
                LeftConnectionMonauralToBinauralViewModel.StopDetectingDevices();
            }
        }

        /// <summary>
        /// Declared with new, so it runs only when called through this type, not through a
        /// base-typed reference. Detection is stopped if it is running; otherwise only the
        /// listeners are removed. The value-changed handlers are removed while the children are
        /// still assigned, then each child is disposed and cleared before base.Dispose runs.
        /// </summary>
        public new void Dispose()
        {
            if (_IsDetecting)
            {
                StopDetectingDevices();
            }
            else
            {
                DetachListeners();
            }

            if (EarSideVisible == EarSide.BOTH_EARS)
            {
                if (_RightSelectedInstrumentDescriptor != null && RightConnectionMonauralToBinauralViewModel != null)
                {
                    _RightSelectedInstrumentDescriptor.RemoveValueChanged(RightConnectionMonauralToBinauralViewModel, UpdateSelectedInstrument);
                }

                if (_LeftSelectedInstrumentDescriptor != null && LeftConnectionMonauralToBinauralViewModel != null)
                {
                    _LeftSelectedInstrumentDescriptor.RemoveValueChanged(LeftConnectionMonauralToBinauralViewModel, UpdateSelectedInstrument);
                }
            }
            
            if (RightConnectionMonauralToBinauralViewModel != null)
            {
                RightConnectionMonauralToBinauralViewModel.Dispose();
                RightConnectionMonauralToBinauralViewModel = null;
            }

            if (LeftConnectionMonauralToBinauralViewModel != null)
            {
                LeftConnectionMonauralToBinauralViewModel.Dispose();
                LeftConnectionMonauralToBinauralViewModel = null;
            }

            base.Dispose();
        }

        #endregion IDisposable Members

        #endregion methods
    }
}
