namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    using Prism.Mvvm;
    using CyveZo.Fuse2.UICommon;
    using CyveZo.Fuse3.Controls.Extended.Interfaces;
    using CyveZo.Fuse3.DomainSupport.Interfaces;
    using CyveZo.XPlatform.Logging.Interfaces;

    /// <summary>
    /// List item that shows a fading image for a feature value and can be flagged as the
    /// recommended choice.
    /// </summary>
    public class PhysicalPropertiesComboBoxItemImageViewModel : PhysicalPropertiesComboBoxItemViewModel
    {
        private IFeatureValue _FeatureValue;

        private IFadingImageViewModel _Image;

        private bool _IsRecommendedValue;

        public IFeatureValue FeatureValue
        {
            get { return this._FeatureValue; }
            set { this.SetProperty(ref this._FeatureValue, value); }
        }

        public IFadingImageViewModel Image
        {
            get { return this._Image; }
            set { this.SetProperty(ref this._Image, value); }
        }

        public bool IsRecommendedValue
        {
            get { return this._IsRecommendedValue; }
            set { this.SetProperty(ref this._IsRecommendedValue, value); }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PhysicalPropertiesComboBoxItemImageViewModel"/> class.
        /// </summary>
        /// <param name="controlsExtendedFactory">The image controls factory that is used to create the image view model.</param>
        /// <param name="logger">The application logger.</param>
        public PhysicalPropertiesComboBoxItemImageViewModel(IControlsExtendedFactory controlsExtendedFactory, ILogger logger)
            : base(logger)
        {
            // A null factory leaves Image null, so every step that configures the image is guarded
            // by the null check below.
            this.Image = controlsExtendedFactory?.CreateFadingImageViewModel();
            if (this.Image != null)
            {
                // AutomationId's for images in a list is set using the FeatureValue
                this.Image.Logger = logger;
                // Caching is turned off for each image created here, so list images are not reused
                // from a shared cache.
                this.Image.IsCached = false;

                // on a phone screen the height of the PPCB is 100, so 50 is more than enough.
                this.Image.DecodePixelHeight = 50;
            }
        }
    }
}
