/*
 * Keeps four corner radii and an All value in step. Setting All copies it to every corner. Setting
 * any corner recomputes All as the shared value, or as -1 when the corners differ. The
 * _IgnoreAllUpdate flag stops these two paths from calling each other, so each assignment makes a
 * single pass.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable;

public class BindableCornerRadius : BindableBaseViewModel, IBindableCornerRadius
{
    /// <summary>
    /// True while one setter is writing into the others, so the nested setters only store their
    /// value and do not start the reverse update.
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

                BottomLeft = value;
                BottomRight = value;
                TopLeft = value;
                TopRight = value;

                _IgnoreAllUpdate = false;
            }
        }
    }

    private double _TopLeft;
    public double TopLeft
    {
        get => _TopLeft;
        set
        {
            SetProperty(ref _TopLeft, value);
            if (!_IgnoreAllUpdate)
            {
                UpdateAllIfNeeded();
            }
        }
    }

    private double _TopRight;
    public double TopRight
    {
        get => _TopRight;
        set
        {
            SetProperty(ref _TopRight, value);
            if (!_IgnoreAllUpdate)
            {
                UpdateAllIfNeeded();
            }
        }
    }

    private double _BottomRight;
    public double BottomRight
    {
        get => _BottomRight;
        set
        {
            SetProperty(ref _BottomRight, value);
            if (!_IgnoreAllUpdate)
            {
                UpdateAllIfNeeded();
            }
        }
    }

    private double _BottomLeft;
    public double BottomLeft
    {
        get => _BottomLeft;
        set
        {
            SetProperty(ref _BottomLeft, value);
            if (!_IgnoreAllUpdate)
            {
                UpdateAllIfNeeded();
            }
        }
    }

    public BindableCornerRadius() : this(0)
    {
    }

    public BindableCornerRadius(int value)
    {
        // The fields are written directly so that no setter cascade runs. All is then recomputed
        // from the equal corners.
        _All = _BottomLeft = _TopLeft = _BottomRight = _TopRight = value;
        UpdateAllIfNeeded();
    }

    private void UpdateAllIfNeeded()
    {
        _IgnoreAllUpdate = true;
        // For example, with corners 4,4,4,4, setting TopLeft to 8 makes All -1. Setting TopLeft
        // back to 4 makes All 4 again.
        All = BottomLeft == BottomRight && BottomLeft == TopLeft && BottomLeft == TopRight ? BottomLeft : -1;
        _IgnoreAllUpdate = false;
    }
}
