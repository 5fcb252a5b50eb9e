/*
 * Base of the tag classes here. It holds an untyped Margin and Tag, each stored through the
 * inherited SetProperty.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable;

public class FrameworkElementTag : BindableBaseViewModel, IFrameworkElementTag
{
    private object _Margin;
    public object Margin { get => _Margin; set => SetProperty(ref _Margin, value); }

    private object _Tag;
    public object Tag { get => _Tag; set => SetProperty(ref _Tag, value); }

}
