/*
 * Holds an icon's type, stroke thickness and fill flag as bindable properties, each set through
 * Prism's SetProperty, which notifies listeners only when the value changes.
 */
using Prism.Mvvm;

namespace CyveZo.Fuse3.IconPack
{
    public class IconViewModel : BindableBase
    {
        private IconTypes _IconType;
        private double _StrokeThickness;
        private bool _IsFill;

        public IconTypes IconType
        {
            get => _IconType;
            set => SetProperty(ref _IconType, value);
        }
        

        public double StrokeThickness
        {
            get => _StrokeThickness;
            set => SetProperty(ref _StrokeThickness, value);
        }

        public bool IsFill
        {
            get => _IsFill;
            set => SetProperty(ref _IsFill, value);
        }
        
        public IconViewModel()
        {
            // Fill starts on, set through the field so no notification fires.
            _IsFill = true;
        }
    }
}
