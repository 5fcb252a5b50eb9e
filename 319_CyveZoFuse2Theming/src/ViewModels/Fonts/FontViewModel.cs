using CyveZo.Fuse2.Theming.ViewModels.Support;
using CyveZo.Fuse2.UICommon;
using NavigationBaseViewModel = CyveZo.Fuse2.Theming.ViewModels.Support.NavigationBaseViewModel;

namespace CyveZo.Fuse2.Theming.ViewModels.Fonts
{
    public class FontViewModel : NavigationBaseViewModel
    {
        #region Constructor
        public FontViewModel() : this(null) { }
        public FontViewModel(ISyneNia syneNia) : base(syneNia, "Font") { }
        #endregion

        #region RegionContextBaseViewModel Override
        public override void Initialize()
        {
            if (IsInitialized == false)
            {
                base.Initialize();
                // With no region context the menu starts in Simple mode, which hides the font sizing
                // item.
                UserMode(RegionContext != null ? RegionContext.UserMode : Serializable.Configuration.UserModes.Simple);
                IsInitialized = true;
            }
        }
        public override void Dispose()
        {
            if (IsInitialized == true)
            {
                base.Dispose();

                IsInitialized = false;
            }
        }
        public override void UserMode(Serializable.Configuration.UserModes? userMode)
        {
            base.UserMode(userMode);
            if (userMode.HasValue == true)
            {
                // The FontSize item is shown only for user modes at Advanced or above,
                // based on the order of the enum values.
                SetNavigationItemVisibility("FontSize", userMode.Value >= Serializable.Configuration.UserModes.Advanced);
            }
        }
        #endregion
    }
}
