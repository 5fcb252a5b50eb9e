/*
 * Wraps one FuseAccessory as a view model, copying its type, its validity, its paired flag and,
 * for MFI accessories only, its BLE device name into settable properties. The copies are taken
 * once in the constructor. The properties never read Accessory again, so later edits change only
 * this wrapper. WirelessAccessories.PairedCount counts these objects by their PairingStateVisual.
 */
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.Fuse3.Theme.Interfaces;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.AccessoryPairing.Models
{
    public class WirelessAccessory : BaseViewModel
    {
        #region Private Fields
        /// <summary>
        /// Kept for the wrapper's whole lifetime and assigned only by the constructor.
        /// </summary>
        readonly private FuseAccessory _Accessory;

        private PairingState _PairingStateVisual;
        private bool _IsValid;
        private string _DeviceName;
        private FuseAccessoryType _AccessoryType;
        #endregion Private Fields

        #region Public Properties
        public FuseAccessory Accessory => _Accessory;

        public PairingState PairingStateVisual
        {
            get { return _PairingStateVisual; }
            set { SetProperty(ref _PairingStateVisual, value); }
        }

        public bool IsValid
        {
            get { return _IsValid; }
            set { SetProperty(ref _IsValid, value ); }
        }

        public string DeviceName 
        {
            get { return _DeviceName; }
            set { SetProperty(ref _DeviceName, value); }
        }

        public FuseAccessoryType AccessoryType
        {
            get { return _AccessoryType; }
            set { SetProperty(ref _AccessoryType, value); }
        }
        #endregion Public Properties

        #region Constructor
        /// <summary>
        /// The accessory must be non-null, because its Type is read straight away. AddStrings
        /// registers the nested StringIDs table, whose entries match those in WirelessAccessories.
        /// </summary>
        public WirelessAccessory(FuseAccessory accessory, IStringServiceManager stringServiceManager)
            : base(stringServiceManager, null)
        {
            AddStrings(typeof(StringIDs));

            _Accessory = accessory;
            AccessoryType = _Accessory.Type;
            IsValid = accessory.IsValid;
            // The flag maps to only two states: true gives Paired and false gives Unpaired.
            // Pairing and NotFound are never chosen here and can only arrive through the setter.
            PairingStateVisual = accessory.IsPaired ? PairingState.Paired : PairingState.Unpaired;
            // Any accessory type other than MFI gets an empty name instead of null.
            DeviceName = accessory.Type == FuseAccessoryType.MFI ?
                         accessory.BleDeviceName : 
                         string.Empty;
        }
        #endregion Constructor

        internal static class StringIDs
        {
            public const string Add = "3871";
            public const string Cancel = "2190";
            public const string Remove = "3876";
            public const string Retry = "2199";
            public const string SearchingRemote = "3873";
            public const string SearchingBTB = "3874";
            public const string SearchingStreamer = "3875";
            public const string RemoteNotFound = "3901";
            public const string BTBNotFound = "3902";
            public const string StreamerNotFound = "3903";
            public const string Channel1 = "7003";
            public const string Channel2 = "7004";
            public const string Channel3 = "7002";
            public const string BLEInfoFlyOut = "8279";
        }
    }
}
