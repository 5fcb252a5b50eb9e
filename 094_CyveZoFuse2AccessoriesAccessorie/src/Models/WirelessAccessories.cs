/*
 * View model for the accessories of one FuseAccessoryType: it holds their collection, the selected
 * one, an overall pairing state and a slot number. The type is fixed in the constructor, while
 * collection, selection and pairing state are set through SetProperty from BaseViewModel.
 * PairedCount is recomputed from the collection on every read, and the nested string IDs are
 * passed to AddStrings when the object is built.
 */
using System.Collections.ObjectModel;
using System.Linq;
using CyveZo.Fuse2.Accessories.Accessories.Support;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Accessories.Accessories.Models
{
    public class WirelessAccessories : BaseViewModel
    {
        #region Fields
        private ObservableCollection<WirelessAccessory> _Accessories;
        private WirelessAccessory _SelectedAccessory;
        private FuseAccessoryType _Type;
        private PairingState _PairingState;
        private int _Slot;
        #endregion
        #region Properties
        public ObservableCollection<WirelessAccessory> Accessories
        {
            get
            {
                return _Accessories;
            }
            set
            {
                SetProperty(ref _Accessories, value);
            }
        }
        public WirelessAccessory SelectedAccessory
        {
            get
            {
                return _SelectedAccessory;
            }
            set
            {
                SetProperty(ref _SelectedAccessory, value);
            }
        }
        /// <summary>
        /// Read-only: set once in the constructor.
        /// </summary>
        public FuseAccessoryType Type
        {
            get
            {
                return _Type;
            }
        }

        public PairingState PairingState
        {
            get => _PairingState;
            set => SetProperty(ref _PairingState, value);
        }

        public int PairedCount
        {
            // Counted on each read from entries whose PairingStateVisual is Paired, e.g. 2 of 3
            // paired gives 2. It needs _Accessories to be non-null, and no change is signalled for
            // it when entries change.
            get => _Accessories.Count(wa => wa.PairingStateVisual == PairingState.Paired);
        }

        /// <summary>
        /// Unlike the other settable properties, the setter assigns the field directly instead of
        /// going through SetProperty.
        /// </summary>
        public int Slot
        {
            get
            {
                return _Slot;
            }
            set
            {
                _Slot = value;
            }
        }
        #endregion
        #region Constructors
        /// <summary>
        /// Starts unpaired, with an empty collection and nothing selected; null is passed as the
        /// base class's second argument.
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
        #region Strings
        /// <summary>
        /// Keys for the string service, held as text; the wording each one stands for comes from
        /// that service.
        /// </summary>
        private static class StringIDs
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
        #endregion
    }
}
