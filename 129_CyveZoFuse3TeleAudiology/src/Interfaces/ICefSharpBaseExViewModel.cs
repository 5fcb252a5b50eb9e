/*
 * Combines browser setup with the tele-audiology base. It adds presentation and bindable
 * factories, a keyboard helper, the OpenTok JavaScript wrapper, the start view model, a settable
 * snackbar item, profile-picture state, and mouse and key handlers.
 */
using CefSharp;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse3.TeleAudiology.Interfaces;

public interface ICefSharpBaseExViewModel : ICefSharpBaseViewModel, IBaseTeleAudiologyViewModel
{
    #region Factories

    IPresentationFactory PresentationFactory { get; }

    IBindableFactory BindableFactory { get; }

    IBindableKeyBoard BindableKeyBoard { get; }

    #endregion Factories

    #region ViewModels

    IOpenTokJSWrapperViewModel OpenTokJSWrapperViewModel { get; }

    IStartViewModel StartViewModel { get; }

    #region Opening Any Of The Below Needs Call The InitializeWrapper() Method

    MaterialSnackbarItem MaterialSnackbarItem { get; set; }

    #endregion Opening Any Of The Below Needs Call The InitializeWrapper() Method

    #region Profile Pictures

    bool IsFallbackViewVisible { get; set; }

    /// <summary>
    /// ProfilePicture is typed as object, so consumers must not assume an image type. The fallback
    /// visibility flag is set separately.
    /// </summary>
    object ProfilePicture { get; }

    #endregion Profile Pictures

    #endregion ViewModels

    #region To be shared in the whole application

    void OnMouseRightButtonDown(MouseCommandParameter parameter);

    void OnKeyDownCommand(KeyCommandParameter parameter);

    #endregion To be shared in the whole application
}
