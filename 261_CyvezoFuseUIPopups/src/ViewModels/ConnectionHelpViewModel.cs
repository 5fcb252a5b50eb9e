/*
 * Drives a connection-help popup: it lists the configured communication interfaces, preselects one
 * and, after a short delay, shows the first connection animation whose type matches the selected
 * interface. Design mode only registers placeholder strings, while run time registers the
 * localized strings, sets the title and calls ResetViewModel. Selecting an interface fires
 * OnCommunicationInterfaceChanged, which filters ConnectionAnimations and restarts a one-shot
 * DispatcherTimer whose tick picks the first filtered animation. Changing the animation, closing
 * and disposing all stop that timer through DisposeAnimationTimer, the only code that tears it
 * down.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.Config;
using Cyvezo.Fuse.UI.Popups.ViewModels;

namespace CyveZo.Fuse.UI.Popups.ViewModels
{
    /// <summary>
    /// Popup view model that keeps its state in WPF dependency properties so the view can bind to
    /// it; string loading and window closing come from PopupBaseViewModel through AddStrings,
    /// GetString, RemoveStrings and CloseWindow.
    /// </summary>
    public class ConnectionHelpViewModel : PopupBaseViewModel
    {
        /// <summary>
        /// IDs registered with AddStrings at run time and looked up through GetString; Dispose
        /// calls RemoveStrings on this same class, so every ID added here is released with the
        /// popup.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public static readonly string AnimationText = "7593";
            public static readonly string ConnectionType = "7594"; // Connection Type
            public static readonly string ConnectionTypeInformation = "7595";
            public static readonly string AirLink = "7596"; // AirLink
            public static readonly string SpeedLink = "7597"; // SpeedLink
            public static readonly string NoahLink = "7598"; // NoahLink
            public static readonly string HiPro = "7599"; // HiPro
            public static readonly string Cancel = "7600"; // Cancel
            public static readonly string Connect = "7601";
            public static readonly string Title = "8874";

            public const string Close = "2874"; // Close
            public const string NumberingConnectingUsing = "8877";
            public const string ConnectingUsing = "8876"; // Connecting using:
            public const string NumberingDeviceIs = "8878";
            public const string DeviceIs = "8879"; // My device is:
            public const string NumberingConnectionInstructions = "8880";
            public const string ConnectionInstructions = "8881"; // Connection Instructions:
        }

        /// <summary>
        /// Design-mode counterpart: each entry pairs a lookup key with display text, so the
        /// designer shows readable labels without a string service.
        /// </summary>
        internal static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> AnimationText = new Tuple<string, ObjectName>("AnimationText", new ObjectName(-1L, "Connection animation based on selected interface and session instrument if available"));
            public static readonly Tuple<string, ObjectName> ConnectionType = new Tuple<string, ObjectName>("ConnectionType", new ObjectName(-1L, "Connection Type:"));
            public static readonly Tuple<string, ObjectName> ConnectionTypeInformation = new Tuple<string, ObjectName>("ConnectionTypeInformation", new ObjectName(-1L, "(Connection Instructions based on selected programming interface)"));
            public static readonly Tuple<string, ObjectName> AirLink = new Tuple<string, ObjectName>("AirLink", new ObjectName(-1L, "AirLink"));
            public static readonly Tuple<string, ObjectName> SpeedLink = new Tuple<string, ObjectName>("SpeedLink", new ObjectName(-1L, "SpeedLink"));
            public static readonly Tuple<string, ObjectName> NoahLink = new Tuple<string, ObjectName>("NoahLink", new ObjectName(-1L, "NoahLink"));
            public static readonly Tuple<string, ObjectName> HiPro = new Tuple<string, ObjectName>("HiPro", new ObjectName(-1L, "HiPro"));
            public static readonly Tuple<string, ObjectName> Cancel = new Tuple<string, ObjectName>("Cancel", new ObjectName(-1L, "Cancel"));
            public static readonly Tuple<string, ObjectName> Connect = new Tuple<string, ObjectName>("Connect", new ObjectName(-1L, "Connection Help"));
            public static readonly Tuple<string, ObjectName> Title = new Tuple<string, ObjectName>("Title", new ObjectName(-1L, "Title"));
            public static readonly Tuple<string, ObjectName> Close = new Tuple<string, ObjectName>("Close", new ObjectName(-1L, "Close"));

            public static readonly Tuple<string, ObjectName> NumberingConnectingUsing = new Tuple<string, ObjectName>("NumberingConnectingUsing", new ObjectName(-1L, "1."));
            public static readonly Tuple<string, ObjectName> ConnectingUsing = new Tuple<string, ObjectName>("ConnectingUsing", new ObjectName(-1L, "I am connecting using:"));
            public static readonly Tuple<string, ObjectName> NumberingDeviceIs = new Tuple<string, ObjectName>("NumberingDeviceIs", new ObjectName(-1L, "2."));
            public static readonly Tuple<string, ObjectName> DeviceIs = new Tuple<string, ObjectName>("DeviceIs", new ObjectName(-1L, "My device is:"));
            public static readonly Tuple<string, ObjectName> NumberingConnectionInstructions = new Tuple<string, ObjectName>("NumberingConnectionInstructions", new ObjectName(-1L, "3."));
            public static readonly Tuple<string, ObjectName> ConnectionInstructions = new Tuple<string, ObjectName>("ConnectionInstructions", new ObjectName(-1L, "Connection Instructions:"));
        }

        #region Public Dependency Properties
        public static readonly DependencyProperty WindowTitleProperty = DependencyProperty.Register("WindowTitle", typeof(ObjectName), typeof(ConnectionHelpViewModel));
        public static readonly DependencyProperty CommunicationInterfacesProperty = DependencyProperty.Register("CommunicationInterfaces", typeof(CommunicationInterfaces), typeof(ConnectionHelpViewModel));
        /// <summary>
        /// Has a change callback so that choosing a different interface, by the user or by
        /// ResetViewModel, refilters the animations and restarts the delay timer. WPF raises the
        /// callback only when the new value differs from the old one, so assigning the same
        /// interface again does nothing.
        /// </summary>
        public static readonly DependencyProperty CommunicationInterfaceProperty = DependencyProperty.Register("CommunicationInterface", typeof(CommunicationInterface), typeof(ConnectionHelpViewModel), new PropertyMetadata(OnCommunicationInterfaceChanged));
        public static readonly DependencyProperty ConnectionAnimationsProperty = DependencyProperty.Register("ConnectionAnimations", typeof(ObservableCollection<ConnectionAnimation>), typeof(ConnectionHelpViewModel));
        /// <summary>
        /// Its change callback stops the delay timer, so an animation the user picks is not
        /// replaced later by the timer's automatic pick.
        /// </summary>
        public static readonly DependencyProperty ConnectionAnimationProperty = DependencyProperty.Register("ConnectionAnimation", typeof(ConnectionAnimation), typeof(ConnectionHelpViewModel), new PropertyMetadata(OnConnectionAnimationChanged));

        public ObjectName WindowTitle
        {
            get { return (ObjectName)GetValue(WindowTitleProperty); }
            set { SetValue(WindowTitleProperty, value); }
        }

        public CommunicationInterfaces CommunicationInterfaces
        {
            get { return (CommunicationInterfaces)GetValue(CommunicationInterfacesProperty); }
            set { SetValue(CommunicationInterfacesProperty, value); }
        }

        public CommunicationInterface CommunicationInterface
        {
            get { return (CommunicationInterface)GetValue(CommunicationInterfaceProperty); }
            set { SetValue(CommunicationInterfaceProperty, value); }
        }

        /// <summary>
        /// Static because WPF property metadata takes a static callback; it forwards the change to
        /// the instance that owns the property.
        /// </summary>
        private static void OnCommunicationInterfaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is ConnectionHelpViewModel)
            {
                ((ConnectionHelpViewModel)d).CommunicationInterfaceChanged();
            }
        }

        public ObservableCollection<ConnectionAnimation> ConnectionAnimations
        {
            get { return (ObservableCollection<ConnectionAnimation>)GetValue(ConnectionAnimationsProperty); }
            set { SetValue(ConnectionAnimationsProperty, value); }
        }

        public ConnectionAnimation ConnectionAnimation
        {
            get { return (ConnectionAnimation)GetValue(ConnectionAnimationProperty); }
            set { SetValue(ConnectionAnimationProperty, value); }
        }

        private static void OnConnectionAnimationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is ConnectionHelpViewModel)
            {
                ((ConnectionHelpViewModel)d).ConnectionAnimationChanged();
            }
        }
        #endregion // Public Dependency Properties

        #region Private Properties

        /// <summary>
        /// Needed at run time for the device preference and the delay preference; the parameterless
        /// constructor passes null, which only the design-mode path can handle.
        /// </summary>
        private readonly ISession _Session;
        /// <summary>
        /// One-shot timer: a new one is created on every reset or interface change, and it is
        /// discarded after its first tick, on any animation change, on close and on Dispose.
        /// </summary>
        private DispatcherTimer _AnimationTimer;
        /// <summary>
        /// Seconds to wait before the first animation is shown when the session has no integer
        /// "DefaultDelayAnimation" preference.
        /// </summary>
        private const int DEFAULT_DELAY = 3;
        #endregion // Private Properties

        #region Construction
        /// <summary>
        /// Constructor for the designer; with a null session only the design-mode branch can run
        /// without failing.
        /// </summary>
        public ConnectionHelpViewModel()
           : this(null, null, null)
        { }

        public ConnectionHelpViewModel(ISession session, IStringServiceManager stringService, DelegateCommand closeCommand)
            : base(stringService, closeCommand)
        {
            _Session = session;
            
            // Design mode loads placeholder strings only and never touches the session, the
            // configuration or the timer.
            if (IsInDesignMode)
                InitializeDesignFields();
            else
                InitializeRunTimeFields();
        }
        #endregion // Construction

        private void InitializeRunTimeFields()
        {
            AddStrings(typeof(RunTimeStringIDs));
            // Must come after AddStrings, because GetString resolves IDs from the set just
            // registered.
            WindowTitle = GetString(RunTimeStringIDs.Title);

            ResetViewModel();
        }

        private void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));
        }

        /// <summary>
        /// Puts the popup back in its start state: it reloads the interfaces from configuration,
        /// repeats the preference lookup and starts a new delay timer.
        /// </summary>
        internal void ResetViewModel()
        {
            // Reset connection animation
            ConnectionAnimation = null;

            // Reset the communication interfaces and the selected interface
            CommunicationInterfaces = CyveZo.Fuse.Config.ConfigMan.Instance.ComInterfaces;

            // Lets the code fall back to the first interface only when no interface matched.
            // Example: interfaces A, B, C with preferred B selects B; a preferred ID that is
            // absent selects A.
            bool found = false;
            if (CommunicationInterfaces != null && CommunicationInterfaces.Interfaces != null)
            {
                // The preference holds a whole interface in Value; only its ID is compared below.
                PreferenceEnum devicePreference = _Session.GetCommDevicePreference();
                if (devicePreference != null && devicePreference.Value != null)
                {
                    // Find the interface that matches the device preference
                    foreach (CommunicationInterface _interface in CommunicationInterfaces.Interfaces)
                    {
                        // The first matching ID wins and the break stops there. Assigning
                        // CommunicationInterface fires the change callback, which fills
                        // ConnectionAnimations and starts the timer.
                        if (_interface.ID.Equals(devicePreference.Value.ID))
                        {
                            found = true;
                            CommunicationInterface = _interface;
                            break;
                        }
                    }
                }

                // If we didn't find it select the first one
                if (!found && CommunicationInterfaces.Interfaces.Count > 0)
                    CommunicationInterface = CommunicationInterfaces.Interfaces[0];
            }

            // Initialize the animation timer
            InitializeAnimationTimer();
        }

        /// <summary>
        /// Stops and drops any running timer before creating a new one, so at most one timer is
        /// subscribed to AnimationTimer_Tick at a time.
        /// </summary>
        private void InitializeAnimationTimer()
        {
            // Dispose the current timer if it's still around
            DisposeAnimationTimer();

            // Set the delay based on the defaults
            int delay = DEFAULT_DELAY;
            // Only an INT-typed preference is used; a missing preference or one of another type
            // keeps DEFAULT_DELAY.
            Preference preference = _Session.FindPreference("DefaultDelayAnimation");
            if (preference != null && preference.Type == PreferenceDataType.INT)
                delay = Convert.ToInt32(preference.Value);

            // Create the timer
            _AnimationTimer = new DispatcherTimer();
            // Whole seconds: a preference value of 5 gives a five-second wait before
            // AnimationTimer_Tick selects the first animation, and with no usable preference the
            // wait is three seconds.
            _AnimationTimer.Interval = new TimeSpan(0, 0, delay);
            _AnimationTimer.Tick += AnimationTimer_Tick;
            _AnimationTimer.Start();
        }

        /// <summary>
        /// Stops the timer before closing so a tick cannot change ConnectionAnimation on a closing
        /// window; the dialog result is Cancel.
        /// </summary>
        private void ExecuteClose()
        {
            // Dispose the timer
            DisposeAnimationTimer();

            base.CloseWindow(PopUpDialogResults.Cancel);
        }

        #region CommunicationInterfaceChanged
        /// <summary>
        /// Order matters: FilterAnimations sets ConnectionAnimation to null, which can stop the
        /// timer through its change callback, so the new timer is created only after filtering.
        /// </summary>
        private void CommunicationInterfaceChanged()
        {
            // Filter the animation information
            FilterAnimations();

            // Reset the animation timer
            InitializeAnimationTimer();
        }
        
        /// <summary>
        /// Builds a new collection instead of clearing the old one, so bindings receive a new list.
        /// With no selected interface the list stays empty. Example: animations of types X, Y, X
        /// and a selected interface of type X give two entries, in source order.
        /// </summary>
        private void FilterAnimations()
        {
            // Initialize the list and reset the animation
            ConnectionAnimations = new ObservableCollection<ConnectionAnimation>();
            ConnectionAnimation = null;

            if (CommunicationInterface != null)
            {
                // Go through all the animations
                foreach (ConnectionAnimation animation in CommunicationInterfaces.Animations)
                    // And add the ones that match the selected type
                    if (animation.Type == CommunicationInterface.Type)
                        ConnectionAnimations.Add(animation);
            }
        }
        #endregion // CommunicationInterfaceChanged

        #region ConnectionAnimationChanged
        /// <summary>
        /// Any change of the shown animation, including the timer's own pick, ends the automatic
        /// delay.
        /// </summary>
        private void ConnectionAnimationChanged()
        {
            DisposeAnimationTimer();
        }
        #endregion // ConnectionAnimationChanged

        #region AnimationTimer_Tick
        /// <summary>
        /// Runs once on the dispatcher thread. Assigning the first animation already stops the
        /// timer through the change callback; the explicit call below also covers an empty list, or
        /// an assignment equal to the current value, where no callback fires.
        /// </summary>
        private void AnimationTimer_Tick(object sender, EventArgs e)
        {
            // Change the animation to the first one in the filtered collection
            if (ConnectionAnimations != null && ConnectionAnimations.Count > 0)
                ConnectionAnimation = ConnectionAnimations[0];

            DisposeAnimationTimer();
        }
        #endregion // AnimationTimer_Tick

        #region RevertChanges
        public override void RevertChanges()
        {
        }
        #endregion // RevertChanges

        #region Dispose
        /// <summary>
        /// Stops the timer so its Tick handler no longer refers to this instance, then unregisters
        /// the run-time strings.
        /// </summary>
        public override void Dispose()
        {
            DisposeAnimationTimer();
            RemoveStrings(typeof(RunTimeStringIDs)); 
        }
        #endregion // Dispose
        
        #region DisposeAnimationTimer
        /// <summary>
        /// Does nothing when there is no timer, so its several callers need not check first.
        /// Unsubscribing Tick and clearing the field release the timer.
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
        #endregion // DisposeAnimationTimer
    }
}
