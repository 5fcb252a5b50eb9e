/*
 * Keeps Left, Top, Right and Bottom in step with an All value. Assigning All pushes it to all four
 * sides. Assigning any side recomputes All as their common value, or as -1 when they differ. The
 * _IgnoreAllUpdate flag keeps each assignment to one direction, so the setters do not recurse into
 * each other.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable;

public class BindableThickness : BindableBaseViewModel, IBindableThickness
{
    /// <summary>
    /// Set while one setter updates the others, so that the nested setters only store their value.
    /// </summary>
    private bool _IgnoreAllUpdate;

    private double _All;
    public double All
    {
        get => _All;
        set
        {
            SetProperty(ref _All, value);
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
        get => _Left;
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
        get => _Top;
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
        get => _Right;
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
        get => _Bottom;
        set
        {
            SetProperty(ref _Bottom, value);
            if (!_IgnoreAllUpdate)
            {
                UpdateAllIfNeeded();
            }
        }
    }

    public BindableThickness() : this(0)
    {
    }

    /// <summary>
    /// For example, (2, 5) gives Left = Right = 2 and Top = Bottom = 5, so All becomes -1. The pair
    /// (3, 3) gives All = 3.
    /// </summary>
    public BindableThickness(int horizontalValue, int verticalValue)
    {
        _Left = _Right = horizontalValue;
        _Top = _Bottom = verticalValue;
        UpdateAllIfNeeded();
    }

    public BindableThickness(int value)
    {
        // The fields are assigned directly so that no setter logic runs before the recompute
        // below.
        _All = _Left = _Right = _Top = _Bottom = value;
        UpdateAllIfNeeded();
    }

    private void UpdateAllIfNeeded()
    {
        _IgnoreAllUpdate = true;
        // -1 signals that the four sides are not all equal.
        All = Left == Top && Left == Right && Left == Bottom ? Left : -1;
        _IgnoreAllUpdate = false;
    }
}
