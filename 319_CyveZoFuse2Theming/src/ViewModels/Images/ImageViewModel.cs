/*
 * Navigation view model registered under the name "Image" with the given ISyneNia. Its Initialize
 * and Dispose add nothing beyond the base except toggling IsInitialized, so each runs once per
 * cycle.
 */
using CyveZo.Fuse2.UICommon;
using NavigationBaseViewModel = CyveZo.Fuse2.Theming.ViewModels.Support.NavigationBaseViewModel;
using CyveZo.Fuse2.Theming.ViewModels.Support;

namespace CyveZo.Fuse2.Theming.ViewModels.Images
{
    public class ImageViewModel : NavigationBaseViewModel
    {
        #region Constructor
        /// <summary>
        /// Passes a null ISyneNia to the base.
        /// </summary>
        public ImageViewModel()
            : this(null) { }

        public ImageViewModel(ISyneNia syneNia)
            : base(syneNia, "Image") { }

        public override void Initialize()
        {
            if (!IsInitialized)
            {
                base.Initialize();

                IsInitialized = true;
            }
        }
        public override void Dispose()
        {
            if (IsInitialized)
            {
                base.Dispose();

                IsInitialized = false;
            }
        }
        #endregion
    }
}
