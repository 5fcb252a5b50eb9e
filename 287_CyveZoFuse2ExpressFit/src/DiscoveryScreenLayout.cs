/*
 * Extends the full-screen layout, whose header and footer view models are handed straight to the
 * base, with one untyped main-content property kept in a private field.
 */
using CyveZo.Fuse3.Component;
using CyveZo.Fuse3.Component.Interfaces;
using CyveZo.Fuse3.Material;

namespace CyveZo.Fuse2.ExpressFit
{
    public class DiscoveryScreenLayout : FullScreenLayout, IDiscoveryScreenLayout
    {
        private object _MainContent;

        public DiscoveryScreenLayout(IMaterialHeaderViewModel headerViewModel, IFooterViewModel footerViewModel) : base(headerViewModel, footerViewModel)
        {

        }

        /// <summary>
        /// Typed as object, so any value, including null, can be assigned; the setter stores it
        /// through the base class's SetProperty instead of writing the field directly.
        /// </summary>
        public object MainContent
        {
            get { return _MainContent; }
            set { SetProperty(ref _MainContent, value); }
        }
    }
}
