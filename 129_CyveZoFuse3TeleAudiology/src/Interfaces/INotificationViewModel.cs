/*
 * Declares a notification view model with a settable snackbar item, which receives the wrapper
 * through InitializeWrapper.
 */
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;

namespace CyveZo.Fuse3.TeleAudiology.Interfaces;

public interface INotificationViewModel : IBaseViewModel
{
    MaterialSnackbarItem MaterialSnackbarItem { get; set; }

    void InitializeWrapper(IOpenTokJSWrapperViewModel openTokJSWrapperViewModel);
}
