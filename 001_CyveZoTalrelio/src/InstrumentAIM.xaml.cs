/*
 * Shows a modal window with the product pictures for one ear. A caller builds the window with a
 * string service manager, then calls ShowAIM, which records the ear side, fills the dependency
 * properties from the product and blocks in ShowDialog until the window closes. The XAML binds to
 * those properties, so each assignment updates the view. Clicking a thumbnail replaces the large
 * preview with that thumbnail's image.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace CyveZo.Talrelio
{
    public partial class InstrumentAIM : Window
    {
        #region Statics

        /// <summary>
        /// Registered as dependency properties so XAML bindings see each change; the string
        /// properties start as empty strings until ProductChanged fills them.
        /// </summary>
        public static DependencyProperty ProductNameProperty = DependencyProperty.Register(
            "ProductName", typeof(string), typeof(InstrumentAIM),
            new PropertyMetadata(string.Empty));

        public static DependencyProperty ImageSourceProperty = DependencyProperty.Register(
            "ImageSource", typeof(string), typeof(InstrumentAIM),
            new PropertyMetadata(string.Empty));

        public static DependencyProperty ProductImageSourceProperty = DependencyProperty.Register(
            "ProductImageSource", typeof(string), typeof(InstrumentAIM),
            new PropertyMetadata(string.Empty));

        public static DependencyProperty InEarImageSourceProperty = DependencyProperty.Register(
            "InEarImageSource", typeof(string), typeof(InstrumentAIM),
            new PropertyMetadata(string.Empty));

        /// <summary>
        /// Defaults to false; ProductChanged sets it true for the left ear and false for the right
        /// ear.
        /// </summary>
        public static DependencyProperty IsImageFlippedProperty = DependencyProperty.Register(
            "IsImageFlipped", typeof(bool), typeof(InstrumentAIM),
            new PropertyMetadata(false));
        #endregion

        #region Properties

        /// <summary>
        /// Written by ShowAIM before ProductChanged reads it, so the side must be set first.
        /// </summary>
        private CyveZo.Fuse.Common.EarSide _side;
        private readonly CyveZo.Fuse.Library.StringService.IStringServiceManager _StringServiceManager;

        public string ProductName
        {
            get { return (string)GetValue(ProductNameProperty); }
            set { SetValue(ProductNameProperty, value); }
        }

        public string ImageSource
        {
            get { return (string)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public string ProductImageSource
        {
            get { return (string)GetValue(ProductImageSourceProperty); }
            set { SetValue(ProductImageSourceProperty, value); }
        }

        public string InEarImageSource
        {
            get { return (string)GetValue(InEarImageSourceProperty); }
            set { SetValue(InEarImageSourceProperty, value); }
        }

        public bool IsImageFlipped
        {
            get { return (bool)GetValue(IsImageFlippedProperty); }
            set { SetValue(IsImageFlippedProperty, value); }
        }
        #endregion

        #region Constructor

        public InstrumentAIM(CyveZo.Fuse.Library.StringService.IStringServiceManager strManager)
        {
            // Fails at construction, because ProductChanged needs the manager to look up the title
            // text.
            if (strManager == null)
                throw new ArgumentNullException("strManager", "String Manager cannot be null");

            _StringServiceManager = strManager;

            InitializeComponent();
        }
        #endregion

        /// <summary>
        /// Order matters: the side is stored first because ProductChanged branches on it, and
        /// ShowDialog comes last so the values are in place before the window shows and blocks.
        /// </summary>
        public void ShowAIM(CyveZo.Fuse.DomainSupport.Product prod, CyveZo.Fuse.Common.EarSide side)
        {
            _side = side;
            ProductChanged(prod);
            ShowDialog();
        }

        private void ProductChanged(CyveZo.Fuse.DomainSupport.Product prod)
        {
            // With a null product no property is touched, so the window keeps its defaults or the
            // values from an earlier call.
            if (prod != null)
            {
                ProductImageSource = prod.MainPicturePath;
                InEarImageSource = prod.InEarPicturePath;
                // Any side other than LEFT_EAR or RIGHT_EAR sets only the two picture paths and
                // leaves the preview, title and flip as they were.
                if (_side == CyveZo.Fuse.Common.EarSide.LEFT_EAR)
                {
                    // The stored session path is used only when it already equals the product
                    // picture path; null or any other value gives the product's main picture, so
                    // the preview starts on that picture.
                    ImageSource = WinSession.Instance.LeftSelectedImagePath == null || WinSession.Instance.LeftSelectedImagePath != ProductImageSource ? ProductImageSource : WinSession.Instance.LeftSelectedImagePath;
                    // The title comes from the string service by key, not from the product object.
                    ProductName = _StringServiceManager.GetString("3378").StringValue;
                    IsImageFlipped = true;
                }
                else if (_side == CyveZo.Fuse.Common.EarSide.RIGHT_EAR)
                {
                    ImageSource = WinSession.Instance.RightSelectedImagePath == null || WinSession.Instance.RightSelectedImagePath != ProductImageSource ? ProductImageSource : WinSession.Instance.RightSelectedImagePath;
                    ProductName = _StringServiceManager.GetString("3379").StringValue;
                    IsImageFlipped = false;
                }
            }
        }

        private void imgThumbnail_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Takes the clicked thumbnail's source as a string and puts it in the bound preview.
            ImageSource = (sender as System.Windows.Controls.Image).Source.ToString();
        }
    }
}
