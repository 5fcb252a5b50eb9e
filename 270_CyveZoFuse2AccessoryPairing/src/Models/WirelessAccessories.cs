/*
 * Groups the wireless accessories of one FuseAccessoryType into a bindable view model that holds
 * the collection, the current selection, an overall PairingState and a Slot number. The type is
 * fixed at construction. The collection, the selection and the state can be replaced later through
 * setters that use the base SetProperty. PairedCount is worked out on each read from the members'
 * PairingStateVisual, so it follows whatever WirelessAccessory objects the collection holds at
 * that moment.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.AccessoryPairing.Models
{
    public class WirelessAccessories : BaseViewModel
    {
        #region Private Fields
        private ObservableCollection<WirelessAccessory> _Accessories;
        private WirelessAccessory _SelectedAccessory;
        private FuseAccessoryType _Type;
        private PairingState _PairingState;
        private int _Slot;
        #endregion

        #region Public Properties

        public ObservableCollection<WirelessAccessory> Accessories
        {
            get { return _Accessories; }
            set { SetProperty(ref _Accessories, value); }
        }

        public WirelessAccessory SelectedAccessory
        {
            get { return _SelectedAccessory; }
            set { SetProperty(ref _SelectedAccessory, value); }
        }

        public FuseAccessoryType Type => _Type;

        public PairingState PairingState
        {
            get { return _PairingState; }
            set { SetProperty(ref _PairingState, value); }
        }

        /// <summary>
        /// Counted on each read, so three members with two Paired give 2. PairingState.Paired names
        /// the enum member, because the property of the same name has that enum as its type.
        /// Accessories must be non-null.
        /// </summary>
        public int PairedCount => _Accessories.Count(wa => wa.PairingStateVisual == PairingState.Paired);

        /// <summary>
        /// Unlike the other settable properties, Slot writes its field directly and does not go
        /// through SetProperty.
        /// </summary>
        public int Slot { get => _Slot; set => _Slot = value; }

        #endregion

        #region Constructor

        /// <summary>
        /// Starts with an empty collection, no selection and Unpaired, so PairedCount reads 0 until
        /// accessories are added.
        /// </summary>
        public WirelessAccessories(FuseAccessoryType type, IStringServiceManager stringServiceManager)
            : base(stringServiceManager, null)
        {
            AddStrings(typeof(StringIDs));

            _Type = type;
            _PairingState = PairingState.Unpaired;
            _Accessories = new ObservableCollection<WirelessAccessory>();
            _SelectedAccessory = null;
        }
        #endregion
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
