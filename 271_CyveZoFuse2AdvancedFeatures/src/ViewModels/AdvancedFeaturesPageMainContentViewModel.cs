/*
 * Declares a view model subclass with no members of its own, built without any services.
 */
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;

namespace CyveZo.Fuse2.AdvancedFeatures.ViewModels;

public class AdvancedFeaturesPageMainContentViewModel : BaseViewModel
{
    /// <summary>
    /// Casting each null fixes its type, so the base constructor is chosen by these two parameter
    /// types.
    /// </summary>
    public AdvancedFeaturesPageMainContentViewModel() : base((IStringServiceManager)null, (ICyveZoDialogService)null)
    {
    }
}
