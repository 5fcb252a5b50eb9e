using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;

namespace CyveZo.Fuse2.PhysicalProperties.ViewModels
{
    /// <summary>
    /// A combo box item that shows an image together with a name and string id, and can flag the
    /// recommended choice.
    /// </summary>
    public class PhysicalPropertiesComboBoxItemImageViewModel : PhysicalPropertiesComboBoxItemViewModel
    {
        #region Content

        /// <summary>
        /// Content
        /// </summary>
        private ObjectName _Content;

        /// <summary>
        /// The PhysicalPropertiesComboBoxItem Name and StringId
        /// </summary>
        public ObjectName Content
        {
            get { return _Content; }
            set { SetProperty(ref _Content, value); }
        }

        #endregion

        #region Image      

        /// <summary>
        /// The image
        /// </summary>
        private IFadingImageViewModel _Image;

        /// <summary>
        /// Gets or sets the view's image.
        /// </summary>
        ///
        /// <value>
        /// The image.
        /// </value>
        public IFadingImageViewModel Image
        {
            get { return _Image; }
            set { SetProperty(ref _Image, value); }
        }

        #endregion

        #region IsRecommendedValue

        /// <summary>
        /// IsRecommendedValue
        /// </summary>
        private bool _IsRecommendedValue;

        /// <summary>
        /// Gets a value indicating whether this instance is recommended value.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is recommended value; otherwise, <c>false</c>.
        /// </value>
        public bool IsRecommendedValue
        {
            get { return _IsRecommendedValue; }
            set { SetProperty(ref _IsRecommendedValue, value); }
        }
        #endregion

        #region Constructor

        public PhysicalPropertiesComboBoxItemImageViewModel(IControlsExtendedFactory controlsExtendedFactory, ILogger logger) : base(logger)
        {
            // A null factory leaves Image null, and the image settings are skipped.
            this.Image = controlsExtendedFactory?.CreateFadingImageViewModel();
            if (this.Image != null)
            {
                this.Image.Logger = logger;
                // Caching is off, so every item loads its image afresh from its path.
                this.Image.IsCached = false;
                // The image is decoded to 50 pixels high, which limits the bitmap memory per item
                // in long lists.
                this.Image.DecodePixelHeight = 50;
            }
        }

        #endregion
    }
}
