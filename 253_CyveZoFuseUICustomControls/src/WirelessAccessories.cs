using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// The wireless wizard's accessories of one type (used by the wizard): the accessories
    /// found, how many are paired, and the group's pairing state (told to the screens when it changes).
    /// </summary>
    public class WirelessAccessories : INotifyPropertyChanged
    {
        private PairingState _PairingState;

        public WirelessAccessories(FuseAccessoryType type)
        {
            Type = type;
            Accessories = new ObservableCollection<WirelessAccessory>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public FuseAccessoryType Type { get; private set; }

        public ObservableCollection<WirelessAccessory> Accessories { get; private set; }

        public int PairedCount
        {
            get { return Accessories.Count(a => a.PairingState == PairingState.Paired); }
        }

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
