/*
 * Navigation view model that hands the injected ISyneNia and the text "Style" to its base. Apart
 * from that, it only wraps the base Initialize and Dispose with the IsInitialized flag.
 */
using CyveZo.Fuse2.Theming.Serializable.Configuration;
using CyveZo.Fuse2.Theming.ViewModels.Support;
using CyveZo.Fuse2.UICommon;
using NavigationBaseViewModel = CyveZo.Fuse2.Theming.ViewModels.Support.NavigationBaseViewModel;

namespace CyveZo.Fuse2.Theming.ViewModels.Styles
{
    public class StyleViewModel : NavigationBaseViewModel
    {
        #region Constructor

        public StyleViewModel()
            : this(null)
        {
        }

        public StyleViewModel(ISyneNia syneNia)
            : base(syneNia, "Style")
        {
        }

        #endregion Constructor

        #region Public Methods

        public override void Initialize()
        {
            // The flag makes repeated Initialize calls no-ops until Dispose clears it.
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
                // Runs only after a successful Initialize. Clearing the flag lets Initialize run
                // again.
                base.Dispose();

                IsInitialized = false;
            }
        }

        #endregion Public Methods
    }
}
