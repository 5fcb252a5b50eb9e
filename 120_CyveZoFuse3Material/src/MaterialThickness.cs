/*
 * Keeps four edge values and a summary All value in sync. Setting All copies it to Left, Top,
 * Right and Bottom. Setting any single edge recomputes All: it becomes the shared value when all
 * four edges match, or -1 when they differ. The private flag keeps these two paths from triggering
 * each other.
 */
namespace CyveZo.Fuse3.Material;

/// <summary>Represents a single MaterialThickness.</summary>
public class MaterialThickness : MaterialBindableBaseViewModel
{
    #region Fields

    /// <summary>
    /// True only while one of the two sync paths is running. Edge setters check it to skip
    /// recomputing All.
    /// </summary>
    private bool _IgnoreAllUpdate;

    private MaterialSizes _MaterialSize;
    public MaterialSizes MaterialSize
    {
        get { return _MaterialSize; }
        set { SetProperty(ref _MaterialSize, value); }
    }

    private double _All;
    public double All
    {
        get { return _All; }
        set
        {
            SetProperty(ref _All, value);

            // Without the flag, setting Left first would recompute All from a half-updated set of
            // edges and briefly set it to -1.
            if (!_IgnoreAllUpdate)
            {
                _IgnoreAllUpdate = true;
                Left = value;
                Top = value;
                Right = value;
                Bottom = value;
                _IgnoreAllUpdate = false;
            }
        }
    }

    private double _Left;
    public double Left
    {
        get { return _Left; }
        set
        {
            SetProperty(ref _Left, value);

            if (!_IgnoreAllUpdate)
            {
                UpdateAllIfNeeded();
            }
        }
    }

    private double _Top;
    public double Top
    {
        get { return _Top; }
        set
        {
            SetProperty(ref _Top, value);

            if (!_IgnoreAllUpdate)
            {
                UpdateAllIfNeeded();
            }
        }
    }
    private double _Right;
    public double Right
    {
        get { return _Right; }
        set
        {
            SetProperty(ref _Right, value);

            if (!_IgnoreAllUpdate)
            {
                UpdateAllIfNeeded();
            }
        }
    }

    private double _Bottom;
    public double Bottom
    {
        get { return _Bottom; }
        set
        {
            SetProperty(ref _Bottom, value);

            if (!_IgnoreAllUpdate)
            {
                UpdateAllIfNeeded();
            }
        }
    }
    #endregion

    public MaterialThickness()
        : this(MaterialSizes.XLarge)//Default assumption is Desktop Wide
    { }

    /// <summary>
    /// All four edges start at 0, so this call sets All to 0.
    /// </summary>
    public MaterialThickness(MaterialSizes size)
    {
        _MaterialSize = size;
        UpdateAllIfNeeded();
    }

    /// <summary>
    /// The int arguments are stored as doubles. For example, horizontal 8 and vertical 4 give All =
    /// -1, while 5 and 5 give All = 5.
    /// </summary>
    public MaterialThickness(MaterialSizes size, int horizontalValue, int verticalValue)
    {
        _MaterialSize = size;
        _Left = _Right = horizontalValue;
        _Top = _Bottom = verticalValue;

        UpdateAllIfNeeded();
    }

    public MaterialThickness(MaterialSizes size, int value)
    {
        _MaterialSize = size;
        _All = _Left = _Right = _Top = _Bottom = value;

        UpdateAllIfNeeded();
    }
    #region Methods

    private void UpdateAllIfNeeded()
    {
        _IgnoreAllUpdate = true;
        // Example: with Left=2, Top=2, Right=4 and Bottom=2, All becomes -1. Because the flag is
        // set, the All setter does not copy -1 back to the edges.
        All = Left == Top && Left == Right && Left == Bottom ? Left : -1;
        _IgnoreAllUpdate = false;
    }

    #endregion
}
