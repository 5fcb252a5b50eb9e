/*
 * Extends the base tele-audiology view model with a start button and a way to show or hide the
 * progress shown on that button.
 */
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse3.TeleAudiology.Interfaces
{
    public interface IStartViewModel : IBaseTeleAudiologyViewModel
    {
        /// <summary>
        /// In the nested type, an action item wraps content that holds an ObjectName.
        /// </summary>
        CyveZo.Fuse3.Bindable.Interfaces.IBindableButtonViewModel<CyveZo.Fuse3.Bindable.Interfaces.IBindableContentControlViewModel<Component.Interfaces.IActionItemViewModel<CyveZo.Fuse3.Bindable.Interfaces.IBindableContentControlViewModel<ObjectName>>>> StartButton { get; }
        void SetStartButtonProgressVisibility(bool isVisible);
    }
}
