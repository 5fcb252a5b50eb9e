/*
 * Extends FrameworkElementTag with an item template, an items panel, an items presenter margin and
 * an item container style. All four are typed as object, so any value can be assigned, and each
 * setter goes through SetProperty.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable;

public class ItemsControlTag : FrameworkElementTag, IItemsControlTag
{
    private object _ItemTemplate;
    public object ItemTemplate { get => _ItemTemplate; set => SetProperty(ref _ItemTemplate, value); }

    private object _ItemsPanel;
    public object ItemsPanel { get => _ItemsPanel; set => SetProperty(ref _ItemsPanel, value); }

    private object _ItemsPresenterMargin;
    public object ItemsPresenterMargin { get => _ItemsPresenterMargin; set => SetProperty(ref _ItemsPresenterMargin, value); }

    private object _ItemContainerStyle;
    public object ItemContainerStyle { get => _ItemContainerStyle; set => SetProperty(ref _ItemContainerStyle, value); }
}
