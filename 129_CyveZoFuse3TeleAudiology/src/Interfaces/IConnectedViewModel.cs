/*
 * Joins the call base and tele-audiology view model contracts and adds one undock button typed by
 * Geometries.
 */
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Logging.Analytics.Interfaces;

namespace CyveZo.Fuse3.TeleAudiology.Interfaces;

public interface IConnectedViewModel : ICallBaseViewModel, ITeleAudiologyViewModel
{
    #region Dock Undock Actions

    IBindableSimpleButtonViewModel<Geometries> UndockAction { get; }

    #endregion Dock Undock Actions
}
