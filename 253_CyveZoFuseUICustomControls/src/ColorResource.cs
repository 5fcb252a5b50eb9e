/*
 * Holds one shared set of WPF brushes, styles and images, reached through Instance, so that bound
 * UI elements can all read from the same object. Each property setter stores the value and raises
 * PropertyChanged with the property's own name, so bindings to Instance refresh when any value is
 * replaced. LoadDefaults fills the four brushes and eight styles in one call by going through
 * those same setters. The four image properties are set only through their own setters.
 */
using System.Windows.Media;
using System.Windows;

namespace CyveZo.Fuse.UI.CustomControls
{
    public sealed class ColorResource : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Created once, when the class is first used; with the private constructor this is the
        /// only instance, so every caller reading Instance sees and changes the same values.
        /// </summary>
        private static readonly ColorResource _instance = new ColorResource();
        public static ColorResource Instance { get { return _instance; } }

        /// <summary>
        /// Backing fields use shorter names than their properties; notifications always carry the
        /// property name, which is what bindings match on.
        /// </summary>
        private Brush _Header;
        private Brush _Border;
        private Brush _Divider;
        private Brush _Pressed;
        private Style _LightBack;
        private Style _DarkBack;
        private Style _Menu;
        private Style _Info;
        private Style _Confirm;
        private Style _UIExpander;
        private Style _GroupRight;
        private Style _GroupLeft;
        private ImageSource _LaunchImage;
        private ImageSource _Logo;
        private ImageSource _LeftProdImage;
        private ImageSource _RightProdImage;

        /// <summary>
        /// Private so that the static instance above is the only way to reach these values.
        /// </summary>
        private ColorResource() { }

        /// <summary>
        /// Assigns through the property setters rather than the fields, so each of the twelve
        /// assignments raises its own PropertyChanged, in parameter order. Null arguments are
        /// stored as given, and the image properties keep whatever they held before.
        /// </summary>
        public void LoadDefaults(
            Brush headerBrush,
            Brush headerBorderBrush,
            Brush dividerBrush,
            Brush isPressedBrush,
            Style lightBackgroundStyle,
            Style darkBackgroundStyle,
            Style menuTabItemStyle,
            Style infoPanelStyle,
            Style uiExpanderStyle,
            Style confirmationStyle,
            Style groupBoxRightEarStyle,
            Style groupBoxLeftEarStyle)
        {
            HeaderBrush = headerBrush;
            HeaderBorderBrush = headerBorderBrush;
            DividerBrush = dividerBrush;
            IsPressedBrush = isPressedBrush;
            LightBackgroundStyle = lightBackgroundStyle;
            DarkBackgroundStyle = darkBackgroundStyle;
            MenuTabItemStyle = menuTabItemStyle;
            InfoPanelStyle = infoPanelStyle;
            UIExpanderStyle = uiExpanderStyle;
            ConfirmationStyle = confirmationStyle;
            GroupBoxRightEarStyle = groupBoxRightEarStyle;
            GroupBoxLeftEarStyle = groupBoxLeftEarStyle;
        }

        /// <summary>
        /// Like every setter here, there is no comparison with the old value, so assigning the same
        /// brush again still raises a notification.
        /// </summary>
        public Brush HeaderBrush
        {
            get { return _Header; }
            set
            {
                _Header = value;
                OnPropertyChanged("HeaderBrush");
            }
        }

        public Brush HeaderBorderBrush
        {
            get { return _Border; }
            set
            {
                _Border = value;
                OnPropertyChanged("HeaderBorderBrush");
            }
        }

        public Brush DividerBrush
        {
            get { return _Divider; }
            set
            {
                _Divider = value;
                OnPropertyChanged("DividerBrush");
            }
        }

        public Brush IsPressedBrush
        {
            get { return _Pressed; }
            set
            {
                _Pressed = value;
                OnPropertyChanged("IsPressedBrush");
            }
        }

        public Style LightBackgroundStyle
        {
            get { return _LightBack; }
            set
            {
                _LightBack = value;
                OnPropertyChanged("LightBackgroundStyle");
            }
        }

        public Style DarkBackgroundStyle
        {
            get { return _DarkBack; }
            set
            {
                _DarkBack = value;
                OnPropertyChanged("DarkBackgroundStyle");
            }
        }

        public Style MenuTabItemStyle
        {
            get { return _Menu; }
            set
            {
                _Menu = value;
                OnPropertyChanged("MenuTabItemStyle");
            }
        }

        public Style InfoPanelStyle
        {
            get { return _Info; }
            set
            {
                _Info = value;
                OnPropertyChanged("InfoPanelStyle");
            }
        }

        public Style UIExpanderStyle
        {
            get { return _UIExpander; }
            set
            {
                _UIExpander = value;
                OnPropertyChanged("UIExpanderStyle");
            }
        }

        public Style ConfirmationStyle
        {
            get { return _Confirm; }
            set
            {
                _Confirm = value;
                OnPropertyChanged("ConfirmationStyle");
            }
        }
        
        public Style GroupBoxRightEarStyle
        {
            get { return _GroupRight; }
            set
            {
                _GroupRight = value;
                OnPropertyChanged("GroupBoxRightEarStyle");
            }
        }
        
        public Style GroupBoxLeftEarStyle
        {
            get { return _GroupLeft; }
            set
            {
                _GroupLeft = value;
                OnPropertyChanged("GroupBoxLeftEarStyle");
            }
        }

        /// <summary>
        /// Images are not part of LoadDefaults and start out null until this or the other image
        /// setters are called.
        /// </summary>
        public ImageSource LaunchJALLERIXImage
        {
            get { return _LaunchImage; }
            set
            {
                _LaunchImage = value;
                OnPropertyChanged("LaunchJALLERIXImage");
            }
        }

        public ImageSource BrandLogo
        {
            get { return _Logo; }
            set
            {
                _Logo = value;
                OnPropertyChanged("BrandLogo");
            }
        }

        public ImageSource LeftProductImage
        {
            get { return _LeftProdImage; }
            set
            {
                _LeftProdImage = value;
                OnPropertyChanged("LeftProductImage");
            }
        }

        public ImageSource RightProductImage
        {
            get { return _RightProdImage; }
            set
            {
                _RightProdImage = value;
                OnPropertyChanged("RightProductImage");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Public, so outside code can raise a notification for any name; the name is not checked
        /// against real properties, and nothing happens when there are no subscribers.
        /// </summary>
        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
