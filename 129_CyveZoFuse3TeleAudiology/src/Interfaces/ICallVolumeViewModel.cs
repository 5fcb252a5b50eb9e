using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse3.TeleAudiology.Interfaces;

/// <summary>
/// Volume slider for the call; it is tied to the subscriber connection state.
/// </summary>
public interface ICallVolumeViewModel : IBaseViewModel, ILazyInitializable, IDisposable
{
    /// <summary>
    /// Gets the volume action.
    /// </summary>
    /// <value>
    /// The volume action.
    /// </value>
    IBindableSliderViewModel VolumeAction { get; }

    /// <summary>
    /// Gets a value indicating whether this instance is subscriber connected.
    /// </summary>
    /// <value>
    /// <c>true</c> if this instance is subscriber connected; otherwise, <c>false</c>.
    /// </value>
    bool IsSubscriberConnected { get; }

    /// <summary>
    /// Initializes the wrapper.
    /// </summary>
    /// <param name="openTokJSWrapperViewModel">The open tok js wrapper view model.</param>
    void InitializeWrapper(IOpenTokJSWrapperViewModel openTokJSWrapperViewModel);
}
