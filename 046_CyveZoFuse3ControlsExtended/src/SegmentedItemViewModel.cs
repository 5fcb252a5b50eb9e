/*
 * Segmented items reuse the content-control selection view model unchanged. The generic class and
 * its object-typed subclass add only the item interfaces and non-public constructors.
 */
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;

namespace CyveZo.Fuse3.Controls.Extended;

public class SegmentedItemViewModel<T> : BindableContentControlSelectionViewModel<T>, ISegmentedItemViewModel<T>
{
    #region Constructor

    protected internal SegmentedItemViewModel()
    {
    }

    #endregion
}


public class ObjectSegmentedItemViewModel : SegmentedItemViewModel<object>, IObjectSegmentedItemViewModel
{
    #region Constructor

    protected internal ObjectSegmentedItemViewModel()
    {
    }

    #endregion
}
