using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Displays an information icon based on the popup message types used in Windows UI
    /// </summary>
    public class InformationIcon : ToggleButton
    {
        #region Dependency Properties

        #region ImageType Dependency property

        public static readonly DependencyProperty ImageTypeProperty = DependencyProperty.Register("ImageType", typeof(MessageBoxImage), typeof(InformationIcon), new FrameworkPropertyMetadata(MessageBoxImage.None, FrameworkPropertyMetadataOptions.None, ImageTypeChanged));

        /// <summary>
        /// determines the popup icon type to show
        /// </summary>
        public MessageBoxImage ImageType
        {
            get { return (MessageBoxImage)GetValue(ImageTypeProperty); }
            set { SetValue(ImageTypeProperty, value); }
        }

        // On change to the image type - Change the image source to reflect the selected image type
        private static void ImageTypeChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            InformationIcon popUpIcon = source as InformationIcon;
            if (popUpIcon != null)
            {
                // The enum name is used as a SystemIcons property name; values with no matching
                // property, such as None, leave ImageSource null.
                popUpIcon.ImageSource = SetImageSource(popUpIcon.ImageType.ToString());
            }
        }
        #endregion ImageType Dependency property

        #region ImageSource Dependency property

        public static readonly DependencyProperty ImageSourceProperty = DependencyProperty.Register("ImageSource", typeof(BitmapSource), typeof(InformationIcon), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None));

        /// <summary>
        /// determines the popup icon shown
        /// updated based on ImageType as bitmap is readonly
        /// </summary>
        public BitmapSource ImageSource
        {
            get { return (BitmapSource)GetValue(ImageSourceProperty); }
            protected set { SetValue(ImageSourceProperty, value); }
        }
        #endregion ImageSource Dependency property

        #region TextWrapping Dependency Property

        /// <summary>
        /// Changes to TextWrapping also rerun ImageTypeChanged, which reloads the icon for the
        /// current ImageType.
        /// </summary>
        public static readonly DependencyProperty TextWrappingProperty = DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof (InformationIcon), new FrameworkPropertyMetadata(TextWrapping.NoWrap, FrameworkPropertyMetadataOptions.None, ImageTypeChanged));
      
        /// <summary>
        /// Gets/Sets The Wrapping Characteistics for the Text
        /// </summary>
        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }
        #endregion
        #endregion Dependency Properties

        // call Set Image Type - passed the image type as string
        // to get a bitmapSource
        private static BitmapSource SetImageSource(string iconTypeName)
        {
            // reflect to get the icon from the system using the
            // InformationIcon Type as a string e.g. WinLogo
            PropertyInfo property = typeof(System.Drawing.SystemIcons).GetProperty(iconTypeName, BindingFlags.Public | BindingFlags.Static);
            if (property != null)
            {
                // The icon handle is turned into a WPF bitmap at its native size, since
                // Int32Rect.Empty takes the whole image.
                if (property.GetValue(null, null) is System.Drawing.Icon icon)
                {
                    // return a bitmap source from the icon
                    return Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                }
            }

            return null;
        }
        
        /// <summary>
        /// initialize static class overriding the metadata for this class
        /// </summary>
        static InformationIcon()
        {
            // Make sure this class uses the proper lookless template
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InformationIcon), new FrameworkPropertyMetadata(typeof(InformationIcon)));
        }
    }
}
