/*
 * Registers the accessories page's localized string IDs with the shared string helper, then loads
 * the page's XAML. The IDs are constants in a nested static class. The helper receives that
 * class's type, not its individual values, under the key "AccessoriesPage". Registration happens
 * in the constructor, before InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Interaction logic for AccessoriesPage.xaml
    /// </summary>
    public partial class AccessoriesPage : Page
    {
        /// <summary>
        /// Each constant pairs a readable name with a numeric string ID. Several IDs, such as Done
        /// and Family, are the same ones the Bluetooth smart devices page registers under its own
        /// key.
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
            public const string NetworkSummary       = "3870";
            public const string Add                  = "3871";
            public const string Cancel               = "2190";
            public const string Retry                = "2199";
            public const string Remove               = "3876";
            public const string Refresh              = "3872";
            public const string SearchingRemote      = "3873";
            public const string SearchingBTB         = "3874";
            public const string SearchingStreamer    = "3875";
            public const string NoRemoteFound        = "3901";
            public const string NoBTBFound           = "3902";
            public const string NoStreamersFound     = "3903";
            public const string Connect              = "2182";
            public const string SerialNumberColon    = "3764";
            public const string AccessoryUpdater     = "6151";
            public const string Channel1             = "7003";
            public const string Channel2             = "7004";
            public const string Channel3             = "7002";
            public const string ManageAccessories    = "3771";
            public const string RightInstrument      = "3760";
            public const string LeftInstrument       = "3761";
            public const string Family               = "3762";
            public const string Model                = "3763";
            public const string SerialNumber         = "3765";
            public const string Beep                 = "3773";
            public const string None                 = "3766";
            public const string ViewAssociatedHIs    = "8240";
        }

        public AccessoriesPage()
        {
            // This runs before InitializeComponent, so the strings are already registered when the
            // XAML markup is loaded and its elements are created.
            UIStringHelper.Instance.AddStrings("AccessoriesPage", typeof(LocalStringIDs));
            InitializeComponent();
        }

    }
}
