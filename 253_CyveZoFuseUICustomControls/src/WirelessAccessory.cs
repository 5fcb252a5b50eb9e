using System.ComponentModel;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// One accessory the wireless screens list: the accessory, whether it is valid, its pairing
    /// state (told to the list when it changes) and its Bluetooth device name.
    /// </summary>
    public class WirelessAccessory : INotifyPropertyChanged
    {
        private PairingState _PairingState;

        public event PropertyChangedEventHandler PropertyChanged;

        public FuseAccessory Accessory { get; set; }

        public bool IsValid { get; set; }

        public string DeviceName { get; set; }

        public PairingState PairingState
        {
            get { return _PairingState; }
            set
            {
                _PairingState = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("PairingState"));
            }
        }
    }
}
