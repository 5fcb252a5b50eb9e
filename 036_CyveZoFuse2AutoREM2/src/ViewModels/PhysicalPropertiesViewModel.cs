/*
 * Holds bindable display state for one physical property: a title, a fading image, and flags for
 * availability and for being the recommended value. Each setter goes through Prism's SetProperty,
 * which notifies bindings only when the value actually changes. The constructor creates and
 * configures the image once, and no other code in this class touches it afterwards.
 */
using Prism.Mvvm;

using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;


namespace CyveZo.Fuse2.AutoREM2.ViewModels
{
    public class PhysicalPropertiesViewModel : BindableBase
    {
        #region private members

        private ObjectName _Content;
        private IFadingImageViewModel _Image;
        private bool _IsAvailable;
        private bool _IsRecommendedValue;

        #endregion

        #region public properties


        /// <summary>
        /// Content title
        /// </summary>
        public ObjectName Content
        {
            get { return _Content; }
            set { SetProperty(ref _Content, value); }
        }

        /// <summary>
        /// Image
        /// </summary>
        public IFadingImageViewModel Image
        {
            get { return _Image; }
            set { SetProperty(ref _Image, value); }
        }

        /// <summary>
        /// Is Available 
        /// </summary>
        public bool IsAvailable
        {
            get { return _IsAvailable; }
            set { SetProperty(ref _IsAvailable, value); }
        }

        /// <summary>
        /// IsRecommendedValue  
        /// </summary>
        public bool IsRecommendedValue
        {
            get { return _IsRecommendedValue; }
            set { SetProperty(ref _IsRecommendedValue, value); }
        }

        #endregion

        #region ctor

        public PhysicalPropertiesViewModel(IControlsExtendedFactory controlsExtendedFactory, ILogger logger)
        {
            // A null factory leaves Image null, and the guard below then skips configuration
            // instead of throwing.
            Image = controlsExtendedFactory?.CreateFadingImageViewModel();
            if (Image != null)
            {
                // The new image gets the logger, has caching turned off and is decoded at a height
                // of 50 pixels.
                Image.Logger = logger;
                Image.IsCached = false;
                Image.DecodePixelHeight = 50;
            }
        }

        #endregion
    }
}
