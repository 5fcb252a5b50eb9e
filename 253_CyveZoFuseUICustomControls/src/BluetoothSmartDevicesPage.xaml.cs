/*
 * Registers the Bluetooth smart devices page's localized string IDs with the shared string helper
 * under the key "BluetoothSmartDevicesPage", then loads the page's XAML. Its nested constant class
 * repeats many of the accessories page's IDs. It adds BLEInfoFlyOut, which that page lacks.
 */
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Interaction logic for BluetoothSmartDevicesPage.xaml
    /// </summary>
    public partial class BluetoothSmartDevicesPage : Page
    {
        /// <summary>
        /// Each constant maps a name to a numeric string ID. The class is handed to the helper
        /// whole, by type, rather than constant by constant.
        /// </summary>
        private static class LocalStringIDs
        {
            public const string Done                 = "3772";
            public const string Streamers            = "3866";
            public const string RemoteControls       = "3867";
            public const string BluetoothBridges     = "3868";
            public const string RemoteControls2      = "7689";
            public const string BluetoothBridges2    = "7688";
            public const string ManagaeInstruments   = "3869";
            public const string ManageAccessories    = "3771";
            public const string RightInstrument      = "3760";
            public const string LeftInstrument       = "3761";
            public const string Family               = "3762";
            public const string Model                = "3763";
            public const string SerialNumberColon    = "3764";
            public const string SerialNumber         = "3765";
            public const string Beep                 = "3773";
            public const string None                 = "3766";
            public const string Channel1             = "7003";
            public const string Channel2             = "7004";
            public const string Channel3             = "7002";
            public const string ViewAssociatedHIs    = "8240";
            public const string BLEInfoFlyOut        = "8279";
        }

        public BluetoothSmartDevicesPage()
        {
            // Registration precedes InitializeComponent so it is done before the XAML is loaded.
            UIStringHelper.Instance.AddStrings("BluetoothSmartDevicesPage", typeof(LocalStringIDs));
            InitializeComponent();
        }
    }
}
