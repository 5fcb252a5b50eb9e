namespace CyveZo.Fuse3.Component;

using Interfaces;
using Prism.Mvvm;
using Presentation.Interfaces;
using Material;

/// <summary>
/// The ItemsViewModel
/// </summary>
public class ItemsViewModel : BindableBase, IItemsViewModel
{
    /// <summary>
    /// Defines the _orientation
    /// </summary>
    private ItemOrientation _Orientation;

    /// <summary>
    /// Defines the _spacing
    /// </summary>
    private MaterialAllSizes _Spacing;

    /// <summary>
    /// Defines the _background
    /// </summary>
    private PresentationBrush _Background;

    /// <summary>
    /// Defines the _isVisible
    /// </summary>
    private bool _IsVisible;

    /// <summary>
    /// Gets or sets the Orientation
    /// </summary>
    public ItemOrientation Orientation
    {
        get => _Orientation;
        // SetProperty raises change notification only when the value actually differs.
        set => SetProperty(ref _Orientation, value);
    }

    /// <summary>
    /// Gets or sets the Spacing
    /// </summary>
    public MaterialAllSizes Spacing
    {
        get => _Spacing;
        set => SetProperty(ref _Spacing, value);
    }

    /// <summary>
    /// Gets or sets the Background
    /// </summary>
    public PresentationBrush Background
    {
        get => _Background;
        set => SetProperty(ref _Background, value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether IsVisible
    /// </summary>
    public bool IsVisible
    {
        get => _IsVisible;
        set => SetProperty(ref _IsVisible, value);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ItemsViewModel"/> class.
    /// </summary>
    protected internal ItemsViewModel()
    {
        // These are the defaults; derived types such as FullNameViewModel override them after this
        // constructor has run. IsVisible starts out false here.
        Orientation = ItemOrientation.Stack;
        Spacing = MaterialAllSizes.Smallest;
        Background = PresentationBrush.Colorless;
    }
}
