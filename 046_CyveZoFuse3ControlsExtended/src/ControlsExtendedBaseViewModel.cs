using CyveZo.Fuse3.Bindable;

namespace CyveZo.Fuse3.Controls.Extended;

/// <summary>
/// Base of the extended control view models: change notification and validation of the bindable
/// view models.
/// </summary>
public abstract class ControlsExtendedBaseViewModel : BindableBaseViewModel
{
}
