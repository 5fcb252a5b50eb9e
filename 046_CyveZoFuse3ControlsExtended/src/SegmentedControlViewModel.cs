/*
 * A segmented control is modelled as a list box view model whose Orientation is set to horizontal
 * at construction. The object-typed subclass fixes T to object and adds nothing else.
 */
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Controls.Extended.Interfaces;

namespace CyveZo.Fuse3.Controls.Extended;

public class SegmentedControlViewModel<T> : BindableListBoxViewModel<T>, ISegmentedControlViewModel<T>
{
    #region Local Data Members

    #endregion

    #region Events/Delegates

    #endregion

    #region Public Properties

    #endregion

    #region Constructor

    protected internal SegmentedControlViewModel()
    {
        // This runs after the base constructor, so it replaces whatever orientation the base set.
        Orientation = Orientation.Horizontal;
    }

    #endregion

    #region Private Methods

    #endregion
}


/// <summary>
/// Non-generic form for items held as object. It inherits the horizontal orientation.
/// </summary>
public class ObjectSegmentedControlViewModel : SegmentedControlViewModel<object>, IObjectSegmentedControlViewModel
{
    #region Constructor

    protected internal ObjectSegmentedControlViewModel()
    {
    }

    #endregion
}
