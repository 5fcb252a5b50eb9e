/*
 * Displays an image whose source the user can replace. When IsEditable is set, releasing the left
 * mouse button opens a file dialog for JPEG or PNG files and loads the chosen file through
 * ImageLib, optionally downscaled. Otherwise the click is handed to
 * UIHelper.BubbleUpMouseDownEvent with MouseDownEvent so an outer host can react to it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using System.Threading.Tasks;

namespace CyveZo.Fuse2.Controls.Extended.WPF
{
    public class ImageControl : Control
    {
        /// <summary>
        /// Target size in pixels for the longer image side. It is the CompressionValue default and
        /// is also used whenever CompressionValue is zero or negative.
        /// </summary>
        private const int DEFAULT_COMPRESSION_VALUE = 314;

        /// <summary>
        /// Two-way by default, so a picked image flows back to a bound property without Mode being
        /// set in the binding.
        /// </summary>
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.Register("ImageSource", typeof(ImageSource), typeof(ImageControl),
                        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        public static readonly DependencyProperty ImageNotFoundTemplateProperty =
            DependencyProperty.Register("ImageNotFoundTemplate", typeof(ControlTemplate), typeof(ImageControl));
        public ControlTemplate ImageNotFoundTemplate
        {
            get => (ControlTemplate)GetValue(ImageNotFoundTemplateProperty);
            set => SetValue(ImageNotFoundTemplateProperty, value);
        }

        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register(nameof(IsEditable), typeof(bool), typeof(ImageControl), new PropertyMetadata(false));
        public bool IsEditable
        {
            get => (bool)GetValue(IsEditableProperty);
            set => SetValue(IsEditableProperty, value);
        }

        /// <summary>
        /// When false, the chosen file is loaded at its full size.
        /// </summary>
        public static readonly DependencyProperty EnableImageCompressionProperty =
            DependencyProperty.Register(nameof(EnableImageCompression), typeof(bool), typeof(ImageControl), new PropertyMetadata(false));
        public bool EnableImageCompression
        {
            get => (bool)GetValue(EnableImageCompressionProperty);
            set => SetValue(EnableImageCompressionProperty, value);
        }

        /// <summary>
        /// Only read when EnableImageCompression is true.
        /// </summary>
        public static readonly DependencyProperty CompressionValueProperty =
            DependencyProperty.Register(nameof(CompressionValue), typeof(int), typeof(ImageControl), new PropertyMetadata(DEFAULT_COMPRESSION_VALUE));
        public int CompressionValue
        {
            get => (int)GetValue(CompressionValueProperty);
            set => SetValue(CompressionValueProperty, value);
        }

        public static readonly DependencyProperty ScaleXProperty =
            DependencyProperty.Register(nameof(ScaleX), typeof(double), typeof(ImageControl), new PropertyMetadata(1.0));
        public double ScaleX
        {
            get => (double)GetValue(ScaleXProperty);
            set => SetValue(ScaleXProperty, value);
        }

        public static readonly DependencyProperty ScaleYProperty =
            DependencyProperty.Register(nameof(ScaleY), typeof(double), typeof(ImageControl), new PropertyMetadata(1.0));
        public double ScaleY
        {
            get => (double)GetValue(ScaleYProperty);
            set => SetValue(ScaleYProperty, value);
        }

        public static readonly DependencyProperty HideOpacityMaskWhenNullProperty =
            DependencyProperty.Register(nameof(HideOpacityMaskWhenNull), typeof(bool), typeof(ImageControl), new PropertyMetadata(false));
        public bool HideOpacityMaskWhenNull
        {
            get => (bool)GetValue(HideOpacityMaskWhenNullProperty);
            set => SetValue(HideOpacityMaskWhenNullProperty, value);
        }

        static ImageControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ImageControl), new FrameworkPropertyMetadata(typeof(ImageControl)));
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            if (IsEditable)
                ChooseImage().Await();
            else
                UIHelper.BubbleUpMouseDownEvent(this, e, MouseDownEvent);   // bubble up the event to outer host
        }

        /// <summary>
        /// A cancelled dialog leaves ImageSource unchanged.
        /// </summary>
        private async Task ChooseImage()
        {
            OpenFileDialog fileDialog = new()
            {
                Title = "Select a picture",
                Filter = "All supported graphics|" + "*.jpg;*.jpeg;*.png|" +
                              "JPEG (*.jpg;*.jpeg)|" + "*.jpg;*.jpeg|" +
                              "Portable Network Graphic (*.png)|" + "*.png"
            };

            // ShowDialog returns a nullable bool, and only true means a file was picked.
            if (fileDialog.ShowDialog() == true)
            {
                // images which are embedded directly in the host controller should be already compressed
                try
                {
                    // With a CompressionValue of 314, a 4000 by 3000 photo becomes 314 by 235,
                    // since 3000 * 314 / 4000 = 235.5 is truncated.
                    ImageSource = EnableImageCompression
                            ? await ImageLib.CompressBitmap(fileDialog.FileName, CompressionValue > 0 ? CompressionValue : DEFAULT_COMPRESSION_VALUE)
                            : ImageLib.CreateBitmapSource(fileDialog.FileName);
                }
                catch { }
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
    }
}
