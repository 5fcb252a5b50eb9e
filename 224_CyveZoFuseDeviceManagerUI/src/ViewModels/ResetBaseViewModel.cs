/*
 * Shared base for the reset steps of the connection flow. Construction stores the session and
 * calls the virtual InitializeViewModel. That method creates the Reset and Cancel commands and,
 * outside design mode, registers strings and fills CommunicationInterfaces from configuration. It
 * then selects the session's preferred device, or else the first one. Changing
 * CommunicationInterface calls the overridable OnSelectionChanged, and
 * UpdateDefaultCommunicationDevice copies the selected interface to the device manager and to the
 * session preference. Reset raises Continue and Cancel raises CloseDialog on the state machine,
 * while derived classes supply the key bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DeviceManager.UI.Common;
using CyveZo.Fuse.DeviceManager.UI.ConnectionStateMachine;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.DeviceManager.UI.ViewModels
{
    public abstract class ResetBaseViewModel : ConnectionBaseViewModel
    {
        #region Constructor and Initialize code
        /// <summary>
        /// Chains with nulls; in design mode only the commands and design-time strings are set up,
        /// so the null session is never read.
        /// </summary>
        public ResetBaseViewModel() : this(null, null, null, null)
        {
        }

        public ResetBaseViewModel(ISession session, IStringServiceManager stringService, StateMachine connectionStateMachine, DelegateCommand closeCommand) 
            : base(stringService, connectionStateMachine, closeCommand)
        {
            // _Session has to be set before InitializeViewModel, because ResetViewModel reads the
            // device preference from it.
            _Session = session;
            // Virtual call from the constructor: an override runs before the derived class's
            // constructor body, so it cannot rely on fields that body assigns.
            InitializeViewModel();
        }

        protected virtual void InitializeViewModel()
        {
            InitializeCommands();
            if (IsInDesignMode)
            {
                InitializeDesignFields();
            }
            else
            {
                InitializeRunTimeFields();
            }
        }

        private void InitializeRunTimeFields()
        {
            AddStrings(typeof(RunTimeStringIDs));
            // Runs after the strings are registered; selecting an interface here already triggers
            // OnSelectionChanged during construction.
            ResetViewModel();
        }

        private void InitializeDesignFields()
        {
            AddStrings(typeof(DesignTimeStringIDs));
        }

        private void InitializeCommands()
        {
            // ResetCommand has no CanExecute delegate; CancelCommand receives the Window given as
            // the command parameter.
            ResetCommand = new DelegateCommand(
                c => ExecuteReset());

            CancelCommand = new DelegateCommand<Window>(
                c => ExecuteCancel(c));
        }

        #endregion

        #region Commands
        protected virtual void ExecuteReset()
        {
            StateMachine.SetNextState(ConnectionStateEvents.Continue);
        }

        /// <summary>
        /// The window argument is not used by this base implementation; overrides receive it.
        /// </summary>
        protected virtual void ExecuteCancel(Window window)
        {
            StateMachine.SetNextState(ConnectionStateEvents.CloseDialog);
        }
        #endregion
        #region List of Communication Devices
        /// <summary>
        /// Change callback for CommunicationInterface; WPF calls it when the value changes, and it
        /// forwards the change to the instance's OnSelectionChanged.
        /// </summary>
        private static void OnCommunicationInterfaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d != null && d is ResetBaseViewModel)
            {
                ((ResetBaseViewModel)d).OnSelectionChanged();
            }
        }

        private void ResetViewModel()
        {
            // Trace: with interfaces [A, B, C] and a preference whose ID matches B, B is selected.
            // With no preference or no match, A is selected. With a null or empty list, the
            // selection is left unchanged.
            CommunicationInterfaces = GetCommunicationInterfaces();

            bool sessionComm = false;
            if (CommunicationInterfaces != null && CommunicationInterfaces.Interfaces != null)
            {
                PreferenceEnum preference = _Session.GetCommDevicePreference();

                if (preference != null && preference.Value != null)
                {
                    foreach (CommunicationInterface comInterface in CommunicationInterfaces.Interfaces)
                    {
                        // Matches on ID equality and stops at the first hit, so with duplicate IDs
                        // the earlier entry is selected.
                        if (comInterface.ID.Equals(preference.Value.ID))
                        {
                            sessionComm = true;
                            CommunicationInterface = comInterface;
                            break;
                        }
                    }
                }

                if (!sessionComm && CommunicationInterfaces.Interfaces.Count > 0)
                {
                    CommunicationInterface = CommunicationInterfaces.Interfaces[0];
                }
            }
        }

                    
        /// <summary>
        /// Does nothing unless the state machine, its framework controller, the device manager and
        /// a selected interface are all present; it is not called within this class.
        /// </summary>
        protected void UpdateDefaultCommunicationDevice()
        {
            if (StateMachine != null)
            {
                if (StateMachine.FrameworkController != null && StateMachine.FrameworkController.DeviceManager != null)
                {
                    if (CommunicationInterface != null)
                    {
                        // The device manager receives the ID as a string, while the session
                        // preference is matched on the ID value itself.
                        StateMachine.FrameworkController.DeviceManager.SetCommunicationDevice(CommunicationInterface.ID.ToString());
                        // When no preference value has the selected ID, the session preference
                        // stays as it was, even though the device manager has already been
                        // switched.
                        PreferenceValue preference = _Session.CommDevicePreference.Values.FirstOrDefault(c => c.ID == CommunicationInterface.ID);
                        if (preference != null)
                        {
                            _Session.CommDevicePreference.Value = preference;
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// Empty hook, called whenever the selected interface changes, including the first
        /// selection made during construction.
        /// </summary>
        protected virtual void OnSelectionChanged()
        {
        }
        #endregion

        public static readonly DependencyProperty CommunicationInterfacesProperty = DependencyProperty.Register("CommunicationInterfaces", typeof(CommunicationInterfaces), typeof(ResetBaseViewModel));

        public CommunicationInterfaces CommunicationInterfaces
        {
            get { return (CommunicationInterfaces)GetValue(CommunicationInterfacesProperty); }
            set { SetValue(CommunicationInterfacesProperty, value); }
        }

        /// <summary>
        /// Only this property has a change callback; replacing CommunicationInterfaces does not by
        /// itself notify derived classes.
        /// </summary>
        public static readonly DependencyProperty CommunicationInterfaceProperty = DependencyProperty.Register("CommunicationInterface", typeof(CommunicationInterface), typeof(ResetBaseViewModel), new PropertyMetadata(new PropertyChangedCallback(OnCommunicationInterfaceChanged)));

        public CommunicationInterface CommunicationInterface
        {
            get { return (CommunicationInterface)GetValue(CommunicationInterfaceProperty); }
            set { SetValue(CommunicationInterfaceProperty, value); }
        }

        #region Header properties
        // Using a DependencyProperty as the backing store for Header.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(ObjectName), typeof(ResetBaseViewModel));



        public ObjectName Header
        {
            get { return (ObjectName)GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
        #endregion

        #region Body properties
        // Using a DependencyProperty as the backing store for Body.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty BodyProperty =
            DependencyProperty.Register("Body", typeof(ObjectName), typeof(ResetBaseViewModel));

        public ObjectName Body
        {
            get { return (ObjectName)GetValue(BodyProperty); }
            set { SetValue(BodyProperty, value); }
        }
        #endregion

        public DelegateCommand ResetCommand { get; private set; }

        public DelegateCommand<Window> CancelCommand { get; private set; }

        #region String Constants

        /// <summary>
        /// Numeric string-service IDs for the connection-type labels; DesignTimeStringIDs pairs the
        /// same names with literal texts.
        /// </summary>
        static class RunTimeStringIDs
        {
            public static readonly string ConnectionType = "7594";
            public static readonly string SpeedLink = "7597";
            public static readonly string NoahLink = "7598";
            public static readonly string HiPro = "7599";
            public static readonly string Close = "2874";
        }

        static class DesignTimeStringIDs
        {
            public static readonly Tuple<string, ObjectName> ConnectionType = new Tuple<string, ObjectName>("ConnectionType", new ObjectName(-1, "Connection Type:"));
            public static readonly Tuple<string, ObjectName> SpeedLink = new Tuple<string, ObjectName>("SpeedLink", new ObjectName(-1, "SpeedLink"));
            public static readonly Tuple<string, ObjectName> NoahLink = new Tuple<string, ObjectName>("NoahLink", new ObjectName(-1, "NoahLink"));
            public static readonly Tuple<string, ObjectName> HiPro = new Tuple<string, ObjectName>("HiPro", new ObjectName(-1, "HiPro"));
            public static readonly Tuple<string, ObjectName> Close = new Tuple<string, ObjectName>("Close", new ObjectName(-1, "Close"));

        }
        #endregion

        /// <summary>
        /// Each derived step supplies its own keyboard shortcuts.
        /// </summary>
        public abstract List<KeyBinding> GetKeyBindings();

        #region Dispose code
        /// <summary>
        /// Adds nothing beyond the base cleanup; overrides reach the base cleanup through this
        /// method.
        /// </summary>
        public virtual void Dispose()
        {
            base.Dispose();
        }
        #endregion
        #region Private members

        protected readonly ISession _Session;
    
        #endregion

        /// <summary>
        /// Returns the configured interfaces without the entry whose ID is FittingDongle:0. When
        /// that entry exists, the collection is cloned first and only the clone is edited, so the
        /// shared ConfigMan instance keeps the entry. Otherwise the configured object itself is
        /// returned, and a null collection or list passes through unchanged.
        /// </summary>
        private CommunicationInterfaces GetCommunicationInterfaces()
        {

            var availableInterfaces = ConfigMan.Instance.ComInterfaces;
            CommunicationInterfaces availableInterfacesWithoutUSBDongle = availableInterfaces;
            if (availableInterfaces != null && availableInterfaces.Interfaces != null)
            {
                if (availableInterfaces.Interfaces.FirstOrDefault(i => i.ID == "FittingDongle:0") != null)
                {
                    availableInterfacesWithoutUSBDongle = (CommunicationInterfaces)CyveZo.Fuse.Support.Utils.Clone(availableInterfaces);
                    // First cannot fail here because the FirstOrDefault check above found a match;
                    // only the first entry with that ID is removed.
                    availableInterfacesWithoutUSBDongle.Interfaces.Remove(availableInterfacesWithoutUSBDongle.Interfaces.First(i => i.ID == "FittingDongle:0"));
                }
            }
            return availableInterfacesWithoutUSBDongle;
        }
    }
}
