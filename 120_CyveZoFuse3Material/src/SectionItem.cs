/*
 * Holds one section of a sectioned layout as a view model: column settings, thicknesses, shadow
 * flag, content, tag, visibility, vertical centering and a weight. Every settable property stores
 * its value through the base class's SetProperty. The constructors assign default card thickness
 * paddings, pass the weight through SetWeight so it is clamped into 1 to 12, and turn vertical
 * centering on; the parameterless one uses weight 12.
 */
using System.Windows;
using Prism.Mvvm;

namespace CyveZo.Fuse3.Material;

public class SectionItem : MaterialBindableBaseViewModel, ISectionItem
{
    #region Properties

    #region MaterialColumns
    private MaterialColumns _MaterialColumns;
    public MaterialColumns MaterialColumns
    {
        get => _MaterialColumns; 
        set => SetProperty(ref _MaterialColumns, value);
    }
    #endregion MaterialColumns

    #region MaterialColumn
    private MaterialColumn _MaterialColumn;
    public MaterialColumn MaterialColumn
    {
        get => _MaterialColumn; 
        set => SetProperty(ref _MaterialColumn, value);
    }
    #endregion MaterialColumn

    #region MaterialThicknesses
    private MaterialThicknesses _MaterialThicknesses;
    public MaterialThicknesses MaterialThicknesses
    {
        get => _MaterialThicknesses;
        set => SetProperty(ref _MaterialThicknesses, value);
    }
    #endregion MaterialThicknesses

    #region ShowShadow
    /// <summary>
    /// Starts true, like IsPaddingBasedOfBreakpoint and IsVisible, while IsVerticallyCentered
    /// starts false and becomes true only in the constructor.
    /// </summary>
    private bool _ShowShadow = true;
    public bool ShowShadow
    {
        get => _ShowShadow;
        set => SetProperty(ref _ShowShadow, value);
    }
    #endregion ShowShadow

    #region Content
    private object _Content;
    public object Content
    {
        get => _Content;
        set => SetProperty(ref _Content, value);
    }
    #endregion Content

    #region Tag
    private object _Tag;
    public object Tag
    {
        get => _Tag;
        set => SetProperty(ref _Tag, value);
    }
    #endregion Tag

    #region Weight
    private int _Weight;
    public int Weight
    {
        get => _Weight;
        // Private setter, so only SetWeight and its clamp can change Weight.
        private set => SetProperty(ref _Weight, value);
    }
    #endregion Weight

    #region IsPaddingBasedOfBreakpoint
    private bool _IsPaddingBasedOfBreakpoint = true;
    public bool IsPaddingBasedOfBreakpoint
    {
        get => _IsPaddingBasedOfBreakpoint;
        set => SetProperty(ref _IsPaddingBasedOfBreakpoint, value);
    }
    #endregion

    #region IsVisible
    private bool _IsVisible = true;
    public bool IsVisible
    {
        get => _IsVisible;
        set => SetProperty(ref _IsVisible, value);
    }
    #endregion

    #region IsVerticallyCentered
    private bool _IsVerticallyCentered;
    public bool IsVerticallyCentered
    {
        get => _IsVerticallyCentered;
        set => SetProperty(ref _IsVerticallyCentered, value);
    }
    #endregion
    #endregion

    #region Public Methods

    public SectionItem() : this(12) { }

    public SectionItem(int weight)
    {
        MaterialThicknesses = MaterialThicknessesConstants.DefaultMaterialCardMaterialThicknessPaddings;
        

        SetWeight(weight);
        IsVerticallyCentered = true;
    }
    #endregion

    #region Methods

    /// <summary>
    /// Clamps into 1 to 12 before storing: SetWeight(0) or SetWeight(-5) stores 1, SetWeight(20)
    /// stores 12, SetWeight(7) stores 7 unchanged.
    /// </summary>
    public void SetWeight(int weight)
    {
        if (weight < 1)
        {
            weight = 1;
        }            

        if (weight > 12)
        {
            weight = 12;
        }

        Weight = weight;
    }
    #endregion
}
