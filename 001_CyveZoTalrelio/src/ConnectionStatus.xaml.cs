/*
 * A WPF user control for choosing a communication interface and starting a connection. The
 * constructor registers the control's local strings, loads the markup, then fills Interfaces from
 * configuration and selects the interface whose ID matches the session's stored device preference,
 * falling back to the first one. Any change to CommunicationInterface triggers a callback that
 * passes the new interface's ID to the device manager and writes the matching preference value
 * back to the session. The connect button and the chart click hand off to the shared window
 * session, the latter moving navigation to the ADL control panel.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Collections.ObjectModel;

using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainSupport;

namespace CyveZo.Talrelio
{
    /// <summary>
    /// Interaction logic for ConnectionStatus.xaml
    /// </summary>
    public partial class ConnectionStatus : UserControl
    {
        /// <summary>
        /// Registered with a false default, so the non-Insitu icon flag stays off unless markup or
        /// code sets it.
        /// </summary>
        public static readonly DependencyProperty ShowIconForNonInsituDevicesProperty = DependencyProperty.Register("ShowIconForNonInsituDevices", typeof(bool), typeof(ConnectionStatus), new FrameworkPropertyMetadata(false));
        public bool ShowIconForNonInsituDevices
        {
            get { return (bool)this.GetValue(ShowIconForNonInsituDevicesProperty); }
            set { this.SetValue(ShowIconForNonInsituDevicesProperty, value); }
        }

        /// <summary>
        /// A plain field rather than a dependency property, so WPF bindings cannot observe it being
        /// replaced.
        /// </summary>
        public CommunicationInterfaces CommunicationInterfaces;
        /// <summary>
        /// Registered without metadata, so it stays null until InitializeCommunicationDevices finds
        /// a configured interface list.
        /// </summary>
        public static readonly DependencyProperty InterfacesProperty = DependencyProperty.Register("Interfaces", typeof(ObservableCollection<CommunicationInterface>), typeof(ConnectionStatus));

        public ObservableCollection<CommunicationInterface> Interfaces
        {
            get { return (ObservableCollection<CommunicationInterface>)this.GetValue(InterfacesProperty); }

            set { this.SetValue(InterfacesProperty, value); }
        }

        /// <summary>
        /// The change callback is the only path that pushes a selection to the device manager; WPF
        /// invokes it only when the effective value changes, so assigning the same instance again
        /// does nothing.
        /// </summary>
        public static readonly DependencyProperty CommunicationInterfaceProperty = DependencyProperty.Register
        ("CommunicationInterface", typeof(CommunicationInterface), typeof(ConnectionStatus), new PropertyMetadata(OnCommunicationInterfaceChanged));

        public CommunicationInterface CommunicationInterface
        {
            get { return (CommunicationInterface)this.GetValue(CommunicationInterfaceProperty); }

            set { this.SetValue(CommunicationInterfaceProperty, value); }
        }

        /// <summary>
        /// Both size properties have no metadata, so they default to 0 until set.
        /// </summary>
        public static readonly DependencyProperty ConnectionControlWidthProperty = DependencyProperty.Register("ConnectionControlWidth", typeof(int), typeof(ConnectionStatus));

        public int ConnectionControlWidth
        {
            get { return (int)this.GetValue(ConnectionControlWidthProperty); }

            set { this.SetValue(ConnectionControlWidthProperty, value); }
        }

        public static readonly DependencyProperty ConnectionControlHeightProperty = DependencyProperty.Register("ConnectionControlHeight", typeof(int), typeof(ConnectionStatus));

        public int ConnectionControlHeight
        {
            get { return (int)this.GetValue(ConnectionControlHeightProperty); }

            set { this.SetValue(ConnectionControlHeightProperty, value); }
        }

        private static void OnCommunicationInterfaceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The type test alone already rejects null.
            if (d != null && d is ConnectionStatus)
            {
                ((ConnectionStatus)d).CommunicationInterfaceChanged();
            }
        }

        public ConnectionStatus()
        {
            WinSession.Instance.AddStrings("ConnectionStatus", typeof(LocalStrings));
            InitializeComponent();
            // Runs after InitializeComponent; selecting an interface here already fires the change
            // callback, so the device manager is updated during construction when a framework
            // controller exists.
            InitializeCommunicationDevices();
        }

        /// <summary>
        /// Eventhandler for CommunicationInterface Changed
        /// </summary>
        private void CommunicationInterfaceChanged()
        {
            UpdateDefaultCommunicationDevice();
        }

        private static class LocalStrings
        {
            public const string NonInsituDevice = "5940"; // Non Insitu capable device
        }

        /// <summary>
        /// Initalized default communicationdevice from session.
        /// </summary>
        internal void InitializeCommunicationDevices()
        {
            CommunicationInterfaces = ConfigMan.Instance.ComInterfaces;

            bool isExist = false;
            if (CommunicationInterfaces != null && CommunicationInterfaces.Interfaces != null)
            {
                // A copy of the configured list, so later changes to the configuration list are
                // not reflected in Interfaces.
                Interfaces = new ObservableCollection<CommunicationInterface>(CommunicationInterfaces.Interfaces);
                PreferenceEnum communicationIFDeviceEnum = Session.Instance.GetCommDevicePreference();
                if (communicationIFDeviceEnum != null && communicationIFDeviceEnum.Value != null)
                {
                    {
                        foreach (CommunicationInterface communicationInterface in CommunicationInterfaces.Interfaces)
                        {
                            // Interfaces are matched to the preference by ID, and the break keeps
                            // the first match.
                            if (communicationInterface.ID.Equals(communicationIFDeviceEnum.Value.ID))
                            {
                                isExist = true;
                                CommunicationInterface = communicationInterface;
                                break;
                            }
                        }
                    }
                }

                // Example: with three configured interfaces and a preference that is null or has
                // an ID absent from them, the first interface is chosen; an empty list leaves
                // CommunicationInterface unchanged.
                if (!isExist && CommunicationInterfaces.Interfaces.Count > 0)
                {
                    CommunicationInterface = CommunicationInterfaces.Interfaces[0];
                }
            }
        }

        /// <summary>
        /// Updates the default comminucation device in the device manager with the preferenced interface.
        /// </summary>
        private void UpdateDefaultCommunicationDevice()
        {
            // If the controller, its device manager or the selection is null, nothing happens, and
            // the session preference is left untouched as well.
            if (WinSession.Instance.FrameWorkControllerInstance != null && WinSession.Instance.FrameWorkControllerInstance.DeviceManager != null && CommunicationInterface != null)
            {
                WinSession.Instance.FrameWorkControllerInstance.DeviceManager.SetCommunicationDevice(CommunicationInterface.ID.ToString());

                // The device manager is always updated first; if the preference has no value with
                // this ID, only the preference update is skipped.
                PreferenceValue cElementInAvailable = Session.Instance.CommDevicePreference.Values.FirstOrDefault(c => c.ID == CommunicationInterface.ID);
                if (cElementInAvailable != null)
                {
                    //Update the preference to Led the Save mechanism
                    Session.Instance.CommDevicePreference.Value = cElementInAvailable;
                }
            }
        }


        /// <summary>
        /// Eventhandler for Connect Button -- click
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            WinSession.Instance.Connect();
        }

        private void ADLChart_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TalrelioNavObject navRoot = WinSession.Instance.NavigationRoot;
            if (navRoot == null)
                return;
            // The ADL panel is looked up among the navigation root's children, then selected
            // through its parent's child collection, so the parent's selection changes.
            TalrelioNavObject nav = navRoot.Children.FindNavigationObject(NavigationIDs.ADLControlPanel) as TalrelioNavObject;

            if (nav != null)
            {
                nav.Parent.Children.SelectNavigationObject(nav.NavigationID);
            }
        }
    }
}
