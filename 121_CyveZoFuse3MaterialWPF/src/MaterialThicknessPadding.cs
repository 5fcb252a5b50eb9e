/*
 * Holds a MaterialSize and a Thickness and raises PropertyChanged with the property's name each
 * time either setter runs, even when the value is unchanged, so bindings to either property
 * refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace CyveZo.Fuse3.Material.WPF
{
    public class MaterialThicknessPadding : INotifyPropertyChanged
    {
        private MaterialSizes _MaterialSize;
        private Thickness _Thickness;

        public MaterialSizes MaterialSize
        {
            get => _MaterialSize;
            set
            {
                _MaterialSize = value;
                OnPropertyChanged();
            }
        }

        public Thickness Thickness
        {
            get => _Thickness;
            set
            {
                _Thickness = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the name of the setter that calls this.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
