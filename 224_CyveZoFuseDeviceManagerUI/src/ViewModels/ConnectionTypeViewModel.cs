/*
 * Drives the step of a connection wizard where the user picks a communication interface and is
 * shown a matching connection animation. ResetViewModel loads the configured interfaces,
 * preselects the session's preferred one or else the first, and starts a delay timer. Changing the
 * selected interface pushes it to the device manager and session preference, rebuilds the
 * animation list for that interface type and restarts the timer. When the timer fires, the first
 * matching animation is shown. Connect and Cancel stop the timer and move the shared state machine
 * forward or back.
 */
#region Includes
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;
#endregion

namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    /// <summary>
    /// Selection state lives in dependency properties so their change callbacks can chain the work.
    /// Setting CommunicationInterface or ConnectionAnimation to a new value runs the matching
    /// handler, so assignments inside these methods have side effects.
    /// </summary>
    public class ConnectionTypeViewModel : ConnectionBaseViewModel
    {
        #region Fields...
        /// <summary>
        /// Delay in seconds before the first animation is shown automatically, used when the
        /// session has no integer "DefaultDelayAnimation" preference.
        /// </summary>
        private const int DEFAULT_DELAY = 3;
        private readonly ISession _Session;
        /// <summary>
        /// At most one timer is live at a time. InitializeAnimationTimer disposes any existing one
        /// before creating another, and null means no pending auto-show.
        /// </summary>
        private DispatcherTimer _AnimationTimer;
        #endregion Fields...

        #region Dependency Properties...
        /// <summary>
        /// Registers a dependency property as backing store for the CommunicationInterfaces property.
        /// </summary>
        public static readonly DependencyProperty CommunicationInterfacesProperty =
            DependencyProperty.Register("CommunicationInterfaces",
                typeof(CommunicationInterfaces),
                typeof(ConnectionTypeViewModel));

        public CommunicationInterfaces CommunicationInterfaces
        {
            get { return (CommunicationInterfaces)GetValue(CommunicationInterfacesProperty); }
            set { SetValue(CommunicationInterfacesProperty, value); }
        }

        /// <summary>
        /// The change callback fires only when the value actually differs, so reassigning the same
        /// interface does not refilter animations or restart the timer from here.
        /// </summary>
        public static readonly DependencyProperty CommunicationInterfaceProperty =
        DependencyProperty.Register("CommunicationInterface",
            typeof(CommunicationInterface),
            typeof(ConnectionTypeViewModel),
            new PropertyMetadata(OnCommunicationInterfaceChanged));

        public CommunicationInterface CommunicationInterface
        {
            get { return (CommunicationInterface)GetValue(CommunicationInterfaceProperty); }
            set { SetValue(CommunicationInterfaceProperty, value); }
        }

        /// <summary>
        /// Static callback required by PropertyMetadata; it forwards to the instance handler on the
        /// owning view model.
        /// </summary>
        private static void OnCommunicationInterfaceChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if ((d != null) && (d is ConnectionTypeViewModel))
            {
                ((ConnectionTypeViewModel)d).CommunicationInterfaceChanged();
            }
        }

        /// <summary>
        /// Registers a dependency property as backing store for the ConnectionAnimations property.
        /// </summary>
        public static readonly DependencyProperty ConnectionAnimationsProperty =
            DependencyProperty.Register("ConnectionAnimations",
                typeof(ObservableCollection<ConnectionAnimation>),
                typeof(ConnectionTypeViewModel));

        public ObservableCollection<ConnectionAnimation> ConnectionAnimations
        {
            get { return (ObservableCollection<ConnectionAnimation>)GetValue(ConnectionAnimationsProperty); }
            set { SetValue(ConnectionAnimationsProperty, value); }
        }

        /// <summary>
        /// Any real change of this value, including to null, runs ConnectionAnimationChanged and so
        /// cancels the pending auto-show timer.
        /// </summary>
        public static readonly DependencyProperty ConnectionAnimationProperty =
        DependencyProperty.Register("ConnectionAnimation",
            typeof(ConnectionAnimation),
            typeof(ConnectionTypeViewModel),
            new PropertyMetadata(OnConnectionAnimationChanged));

        public ConnectionAnimation ConnectionAnimation
        {
            get { return (ConnectionAnimation)GetValue(ConnectionAnimationProperty); }
            set { SetValue(ConnectionAnimationProperty, value); }
        }

        private static void OnConnectionAnimationChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            if ((d != null) && (d is ConnectionTypeViewModel))
            {
                ((ConnectionTypeViewModel)d).ConnectionAnimationChanged();
            }
        }
        #endregion Dependency Properties...

        #region Command Properties...
        public DelegateCommand ConnectCommand { get; private set; }
        public DelegateCommand<Window> CancelCommand { get; private set; }
        #endregion Command Properties..

        #region Methods (Public)
        /// <summary>
        /// Chains to the full constructor with no session, string service or state machine.
        /// </summary>
        public ConnectionTypeViewModel()
            : this(null, null, null)
        {
        }

        /// <summary>
        /// Commands are created before the mode-specific setup, so they exist even if later steps
        /// fail.
        /// </summary>
        public ConnectionTypeViewModel(ISession session,
            IStringServiceManager stringService,
            StateMachine connectionStateMachine)
            : base(stringService, connectionStateMachine)
        {
            _Session = session;

            InitializeCommands();

            // Design mode registers literal fallback strings only and skips ResetViewModel, which
            // needs the session and configuration.
            if (IsInDesignMode)
            {
                InitializeDesignFields();
            }
            else
            {
                InitializeRunTimeFields();
            }
        }

        #endregion Methods (Public)

        #region Methods (Internal)
        private void InitializeRunTimeFields()
        {
            // Apply strings
            AddStrings(typeof(RunTimeStringIDs));

            // Reset the vewmodel back to the default start state
            ResetViewModel();
        }

        private void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));
        }

        private void InitializeCommands()
        {
            ConnectCommand = new DelegateCommand(
            delegate (object c)
            {
                ExecuteConnect();
            }
            );

            CancelCommand = new DelegateCommand<Window>(
            delegate (Window c)
            {
                ExecuteCancel(c);
            }
            );
        }

        /// <summary>
        /// Clears the shown animation first; if one was set, its change callback also disposes any
        /// running timer.
        /// </summary>
        internal void ResetViewModel()
        {
            ConnectionAnimation = null;

            CommunicationInterfaces = GetCommunicationInterfaces();

            bool communicationInterfaceFound = false;

            // Set the default Communication interface
            // Strategy
            // 1. Use the session default communcation interface if available
            if (CommunicationInterfaces != null
                && CommunicationInterfaces.Interfaces != null)
            {
                // Preference matching is by ID. If no interface ID equals the preferred value's
                // ID, the fallback below picks the first interface, for example index 0 of a
                // three-item list.
                PreferenceEnum defaultCommDevices = _Session.GetCommDevicePreference();

                // Locate default comm device
                if (defaultCommDevices != null
                    && defaultCommDevices.Value != null)
                {
                    foreach (CommunicationInterface commItem in CommunicationInterfaces.Interfaces)
                    {
                        if (commItem.ID.Equals(defaultCommDevices.Value.ID))
                        {
                            communicationInterfaceFound = true;

                            // This assignment runs CommunicationInterfaceChanged, which filters
                            // animations and starts a timer when the value differs from the
                            // current one.
                            CommunicationInterface = commItem;
                            break;
                        }
                    }
                }

                if (!communicationInterfaceFound
                    && CommunicationInterfaces.Interfaces.Count > 0)
                {
                    // Default to the first available
                    CommunicationInterface = CommunicationInterfaces.Interfaces[0];
                }
            }

            // Restarts the timer even when the selection did not change and the change callback
            // did not run, so a reset always schedules the auto-show.
            InitializeAnimationTimer();
        }

        /// <summary>
        /// Virtual so a subclass can supply the interface list instead of the ConfigMan singleton.
        /// </summary>
        protected virtual CommunicationInterfaces GetCommunicationInterfaces()
        {
            return ConfigMan.Instance.ComInterfaces;
        }

        /// <summary>
        /// Delay comes from the session's integer preference when present. A value of 5 gives a
        /// TimeSpan of 0 h 0 m 5 s; otherwise the default of 3 seconds is used.
        /// </summary>
        private void InitializeAnimationTimer()
        {
            DisposeAnimationTimer();

            int delay = DEFAULT_DELAY;

            Preference pDelay = _Session.FindPreference("DefaultDelayAnimation");

            if (pDelay != null
                && pDelay.Type == PreferenceDataType.INT)
            {
                delay = Convert.ToInt32(pDelay.Value);
            }

            _AnimationTimer = new DispatcherTimer();
            // The delay is taken as whole seconds only.
            _AnimationTimer.Interval = new TimeSpan(0, 0, delay);
            _AnimationTimer.Tick += AnimationTimer_Tick;
            _AnimationTimer.Start();
        }

        /// <summary>
        /// Stops the timer before leaving, so an animation is not assigned after the state machine
        /// has moved on. It then stores the chosen device before signalling
        /// CommunicationDeviceSelected.
        /// </summary>
        private void ExecuteConnect()
        {
            // Cleanup timer
            DisposeAnimationTimer();

            // Update default communication device
            UpdateDefaultCommunicationDevice();

            // Set next state to connection continuation
            StateMachine.SetNextState(ConnectionStateEvents.CommunicationDeviceSelected);
        }

        /// <summary>
        /// Only stops the timer and raises Back; the selected device and session preference are
        /// left as they are.
        /// </summary>
        private void ExecuteCancel(Window window)
        {
            // Cleanup timer
            DisposeAnimationTimer();

            // Go back to the previous state
            StateMachine.SetNextState(ConnectionStateEvents.Back);
        }

        /// <summary>
        /// Order matters here. FilterAnimations clears ConnectionAnimation, which disposes the
        /// timer through its callback, so the timer must be created afterwards.
        /// </summary>
        private void CommunicationInterfaceChanged()
        {
            UpdateDefaultCommunicationDevice();

            FilterAnimations();

            InitializeAnimationTimer();
        }

        /// <summary>
        /// Always replaces the collection with a new instance, so bindings see a new list. With no
        /// selected interface it stays empty.
        /// </summary>
        private void FilterAnimations()
        {
            ConnectionAnimations = new ObservableCollection<ConnectionAnimation>();

            ConnectionAnimation = null;

            if (CommunicationInterface != null)
            {
                // Keeps only animations whose Type equals the selected interface's Type; two
                // animations of that type both appear, in configuration order.
                foreach (ConnectionAnimation animation in CommunicationInterfaces.Animations)
                {
                    if (animation.Type == CommunicationInterface.Type)
                    {
                        ConnectionAnimations.Add(animation);
                    }
                }
            }
        }

        /// <summary>
        /// Skipped entirely unless the state machine, its controller, the device manager and a
        /// selected interface are all present.
        /// </summary>
        private void UpdateDefaultCommunicationDevice()
        {
            if (StateMachine != null
                && StateMachine.FrameworkController != null
                && StateMachine.FrameworkController.DeviceManager != null
                && CommunicationInterface != null)
            {
                // Set the default communication device in the frame work controller
                StateMachine.FrameworkController.DeviceManager.SetCommunicationDevice(CommunicationInterface.ID.ToString());

                // Set the current session and preference default communication device setting

                // Locate Com Interface
                PreferenceValue cVal =
                    _Session.CommDevicePreference.Values.FirstOrDefault(
                    c => c.ID == CommunicationInterface.ID);

                // The session preference is only updated when a value with the same ID exists
                // among its allowed values; otherwise it keeps its previous value.
                if (cVal != null)
                    _Session.CommDevicePreference.Value = cVal;
            }
        }

        /// <summary>
        /// Any user or code change of the shown animation cancels the automatic selection, so a
        /// manual choice is not overwritten by the timer.
        /// </summary>
        private void ConnectionAnimationChanged()
        {
            DisposeAnimationTimer();
        }

        #region Event Handlers
        /// <summary>
        /// Fires once. Assigning the first animation already disposes the timer through the change
        /// callback, and the call below also covers the case where there is nothing to show.
        /// </summary>
        void AnimationTimer_Tick(object sender, EventArgs e)
        {
            if (ConnectionAnimations != null
                && ConnectionAnimations.Count > 0)
            {
                // Show first available animation
                ConnectionAnimation = ConnectionAnimations[0];
            }

            DisposeAnimationTimer();
        }
        #endregion Event Handlers

        #endregion Methods (Internal)

        /// <summary>
        /// Enter triggers Connect and Escape triggers Cancel. The bindings carry no command
        /// parameter, so CancelCommand receives null.
        /// </summary>
        public List<KeyBinding> GetKeyBindings()
        {
            List<KeyBinding> bindings = new List<KeyBinding>()
            {
                new KeyBinding(ConnectCommand, Key.Return, ModifierKeys.None),
                new KeyBinding(CancelCommand, Key.Escape, ModifierKeys.None)
            };
            return bindings;
        }

        /// <summary>
        /// Hides rather than overrides the base Dispose. The timer is only stopped when this method
        /// is called through a ConnectionTypeViewModel reference.
        /// </summary>
        public new void Dispose()
        {
            DisposeAnimationTimer();

            base.Dispose();
        }

        /// <summary>
        /// Safe to call repeatedly. Unhooking Tick drops the timer's reference to this view model,
        /// and clearing the field makes later calls no-ops.
        /// </summary>
        private void DisposeAnimationTimer()
        {
            if (_AnimationTimer != null)
            {
                _AnimationTimer.Stop();

                _AnimationTimer.Tick -= AnimationTimer_Tick;
                _AnimationTimer = null;
            }
        }

        #region String Support

        /// <summary>
        /// String keys registered with AddStrings at run time; each member name matches a
        /// design-time entry below.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public static readonly string AnimationText = "7593";
            public static readonly string ConnectionType = "7594";
            public static readonly string ConnectionTypeInformation = "7595";
            public static readonly string AirLink = "7596";
            public static readonly string SpeedLink = "7597";
            public static readonly string NoahLink = "7598";
            public static readonly string HiPro = "7599";
            public static readonly string Cancel = "7600";
            public static readonly string Connect = "7601";
        }

        /// <summary>
        /// Design-time pairs of a resource name and literal display text, letting the designer show
        /// readable labels without the string service.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> AnimationText =
                new Tuple<string, ObjectName>("AnimationText",
                    new ObjectName(-1, "Connection animation based on selected interface and session instrument if available"));
            public static readonly Tuple<string, ObjectName> ConnectionType =
                new Tuple<string, ObjectName>("ConnectionType",
                    new ObjectName(-1, "Connection Type:"));
            public static readonly Tuple<string, ObjectName> ConnectionTypeInformation =
                new Tuple<string, ObjectName>("ConnectionTypeInformation",
                    new ObjectName(-1, "(Connection Instructions based on selected programming interface)"));
            public static readonly Tuple<string, ObjectName> AirLink =
                new Tuple<string, ObjectName>("AirLink",
                    new ObjectName(-1, "AirLink"));
            public static readonly Tuple<string, ObjectName> SpeedLink =
                new Tuple<string, ObjectName>("SpeedLink",
                    new ObjectName(-1, "SpeedLink"));
            public static readonly Tuple<string, ObjectName> NoahLink =
                new Tuple<string, ObjectName>("NoahLink",
                    new ObjectName(-1, "NoahLink"));
            public static readonly Tuple<string, ObjectName> HiPro =
                new Tuple<string, ObjectName>("HiPro",
                    new ObjectName(-1, "HiPro"));
            public static readonly Tuple<string, ObjectName> Cancel =
                new Tuple<string, ObjectName>("Cancel",
                    new ObjectName(-1, "Cancel"));
            public static readonly Tuple<string, ObjectName> Connect =
                new Tuple<string, ObjectName>("Connect",
                    new ObjectName(-1, "Connect"));
    }
        #endregion String Support
    }
}
