/*
 * Hosts a single MaterialGridLinesDrawingVisual as the element's only visual child and keeps it in
 * step with thirteen dependency properties. The child exists only between Loaded and Unloaded:
 * Loaded builds it from the current property values and draws, Unloaded detaches and drops it.
 * While it exists, each property change copies the new value into the child and redraws. A redraw
 * finds the nearest MaterialGrid ancestor in the visual tree and passes it with the grid's actual
 * size, so the overlay covers the grid's area rather than this element's own size.
 */
namespace CyveZo.Fuse3.Material.WPF;
using System.Windows;
using System.Windows.Media;

public class MaterialGridLinesRenderer : FrameworkElement
{
    /// <summary>
    /// Registered in the static constructor with null brushes and false Show flags, so with the
    /// defaults both render passes draw nothing.
    /// </summary>
    public static readonly DependencyProperty EvenPenBrushProperty;
    public static readonly DependencyProperty OddPenBrushProperty;
    public static readonly DependencyProperty ColumnGutterBrushProperty;
    public static readonly DependencyProperty ColumnBrushProperty;
    public static readonly DependencyProperty RowGutterBrushProperty;
    public static readonly DependencyProperty RowBrushProperty;
    public static readonly DependencyProperty ShowColumnGuttersProperty;
    public static readonly DependencyProperty ShowColumnsProperty;
    public static readonly DependencyProperty ShowColumnGridLinesProperty;
    public static readonly DependencyProperty ShowColumnLabelsProperty;
    public static readonly DependencyProperty ShowRowGuttersProperty;
    public static readonly DependencyProperty ShowRowsProperty;
    public static readonly DependencyProperty ShowRowGridLinesProperty;

    /// <summary>
    /// Null before Loaded and after Unloaded; every change handler and both Render methods allow
    /// for that, so changes made meanwhile live only in the dependency properties until the next
    /// Loaded reads them.
    /// </summary>
    private MaterialGridLinesDrawingVisual? _Child;

    public Brush? EvenPenBrush { get => (Brush?)GetValue(EvenPenBrushProperty); set => SetValue(EvenPenBrushProperty, value); }
    public Brush? OddPenBrush { get => (Brush?)GetValue(OddPenBrushProperty); set => SetValue(OddPenBrushProperty, value); }
    public Brush? ColumnGutterBrush { get => (Brush?)GetValue(ColumnGutterBrushProperty); set => SetValue(ColumnGutterBrushProperty, value); }
    public Brush? ColumnBrush { get => (Brush?)GetValue(ColumnBrushProperty); set => SetValue(ColumnBrushProperty, value); }
    public Brush? RowGutterBrush { get => (Brush?)GetValue(RowGutterBrushProperty); set => SetValue(RowGutterBrushProperty, value); }
    public Brush? RowBrush { get => (Brush?)GetValue(RowBrushProperty); set => SetValue(RowBrushProperty, value); }
    public bool ShowColumnGutters { get => (bool)GetValue(ShowColumnGuttersProperty); set => SetValue(ShowColumnGuttersProperty, value); }
    public bool ShowColumns { get => (bool)GetValue(ShowColumnsProperty); set => SetValue(ShowColumnsProperty, value); }
    public bool ShowColumnGridLines { get => (bool)GetValue(ShowColumnGridLinesProperty); set => SetValue(ShowColumnGridLinesProperty, value); }
    public bool ShowColumnLabels { get => (bool)GetValue(ShowColumnLabelsProperty); set => SetValue(ShowColumnLabelsProperty, value); }
    public bool ShowRowGutters { get => (bool)GetValue(ShowRowGuttersProperty); set => SetValue(ShowRowGuttersProperty, value); }
    public bool ShowRows { get => (bool)GetValue(ShowRowsProperty); set => SetValue(ShowRowsProperty, value); }
    public bool ShowRowGridLines { get => (bool)GetValue(ShowRowGridLinesProperty); set => SetValue(ShowRowGridLinesProperty, value); }

    #region Construction

    static MaterialGridLinesRenderer()
    {
        EvenPenBrushProperty = DependencyProperty.Register("EvenPenBrush", typeof(Brush), typeof(MaterialGridLinesRenderer),
            new PropertyMetadata(null, OnEvenPenBrushChanged));
        OddPenBrushProperty = DependencyProperty.Register("OddPenBrush", typeof(Brush), typeof(MaterialGridLinesRenderer),
            new PropertyMetadata(null, OnOddPenBrushChanged));
        ColumnGutterBrushProperty = DependencyProperty.Register("ColumnGutterBrush", typeof(Brush), typeof(MaterialGridLinesRenderer),
            new PropertyMetadata(null, OnColumnGutterBrushChanged));
        ColumnBrushProperty = DependencyProperty.Register("ColumnBrush", typeof(Brush), typeof(MaterialGridLinesRenderer),
            new PropertyMetadata(null, OnColumnBrushChanged));
        RowGutterBrushProperty = DependencyProperty.Register("RowGutterBrush", typeof(Brush), typeof(MaterialGridLinesRenderer),
            new PropertyMetadata(null, OnRowGutterBrushChanged));
        RowBrushProperty = DependencyProperty.Register("RowBrush", typeof(Brush), typeof(MaterialGridLinesRenderer),
            new PropertyMetadata(null, OnRowBrushChanged));
        ShowColumnGuttersProperty = DependencyProperty.Register("ShowColumnGutters", typeof(bool), typeof(MaterialGridLinesRenderer),
            new PropertyMetadata(false, OnShowColumnGuttersChanged));
        ShowColumnsProperty = DependencyProperty.Register("ShowColumns", typeof(bool), typeof(MaterialGridLinesRenderer),
            new PropertyMetadata(false, OnShowColumnsChanged));
        ShowColumnGridLinesProperty = DependencyProperty.Register("ShowColumnGridLines", typeof(bool), typeof(MaterialGridLinesRenderer),
            new PropertyMetadata(false, OnShowColumnGridLinesChanged));
        ShowColumnLabelsProperty = DependencyProperty.Register("ShowColumnLabels", typeof(bool), typeof(MaterialGridLinesRenderer),
            new PropertyMetadata(false, OnShowColumnLabelsChanged));
        ShowRowGuttersProperty = DependencyProperty.Register("ShowRowGutters", typeof(bool), typeof(MaterialGridLinesRenderer),
            new PropertyMetadata(false, OnShowRowGuttersChanged));
        ShowRowsProperty = DependencyProperty.Register("ShowRows", typeof(bool), typeof(MaterialGridLinesRenderer),
            new PropertyMetadata(false, OnShowRowsChanged));
        ShowRowGridLinesProperty = DependencyProperty.Register("ShowRowGridLines", typeof(bool), typeof(MaterialGridLinesRenderer),
            new PropertyMetadata(false, OnShowRowGridLinesChanged));

        // Makes WPF pick the default style keyed by this type rather than one keyed by a base
        // type.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(MaterialGridLinesRenderer),
            new FrameworkPropertyMetadata(typeof(MaterialGridLinesRenderer)));
    }

    public MaterialGridLinesRenderer()
    {
        // Both handlers stay attached for the element's whole life, so each load builds a new
        // child and each unload discards it.
        Loaded += MaterialGridLinesRenderer_Loaded;
        Unloaded += MaterialGridLinesRenderer_Unloaded;
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// WPF calls this when the property's value changes, so assigning the same brush again causes
    /// no redraw; the instance method hands the brush to the child's pen builder and then redraws.
    /// </summary>
    private static void OnEvenPenBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialGridLinesRenderer materialGridLinesRenderer)
        {
            materialGridLinesRenderer.EvenPenBrushChanged();
        }
    }

    private void EvenPenBrushChanged()
    {
        _Child?.SetEvenBrush(EvenPenBrush);
        Render();
    }

    private static void OnOddPenBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialGridLinesRenderer materialGridLinesRenderer)
        {
            materialGridLinesRenderer.OddPenBrushChanged();
        }
    }

    private void OddPenBrushChanged()
    {
        _Child?.SetOddBrush(OddPenBrush);
        Render();
    }

    private static void OnColumnGutterBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialGridLinesRenderer materialGridLinesRenderer)
        {
            materialGridLinesRenderer.ColumnGutterBrushChanged();
        }
    }

    /// <summary>
    /// The remaining handlers share this shape: copy the value into the child if it exists, then
    /// redraw through Render, which does nothing while unloaded or with no MaterialGrid ancestor.
    /// </summary>
    private void ColumnGutterBrushChanged()
    {
        if (_Child is not null)
        {
            _Child.ColumnGutterBrush = ColumnGutterBrush;
        }

        Render();
    }

    private static void OnColumnBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialGridLinesRenderer materialGridLinesRenderer)
        {
            materialGridLinesRenderer.ColumnBrushChanged();
        }
    }

    private void ColumnBrushChanged()
    {
        if (_Child is not null)
        {
            _Child.ColumnBrush = ColumnBrush;
        }

        Render();
    }

    private static void OnRowGutterBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialGridLinesRenderer materialGridLinesRenderer)
        {
            materialGridLinesRenderer.RowGutterBrushChanged();
        }
    }

    private void RowGutterBrushChanged()
    {
        if (_Child is not null)
        {
            _Child.RowGutterBrush = RowGutterBrush;
        }

        Render();
    }

    private static void OnRowBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialGridLinesRenderer materialGridLinesRenderer)
        {
            materialGridLinesRenderer.RowBrushChanged();
        }
    }

    private void RowBrushChanged()
    {
        if (_Child is not null)
        {
            _Child.RowBrush = RowBrush;
        }

        Render();
    }

    private static void OnShowColumnGuttersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialGridLinesRenderer materialGridLinesRenderer)
        {
            materialGridLinesRenderer.ShowColumnGuttersChanged();
        }
    }

    private void ShowColumnGuttersChanged()
    {
        if (_Child is not null)
        {
            _Child.ShowColumnGutters = ShowColumnGutters;
        }

        Render();
    }

    private static void OnShowColumnsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialGridLinesRenderer materialGridLinesRenderer)
        {
            materialGridLinesRenderer.ShowColumnsChanged();
        }
    }

    private void ShowColumnsChanged()
    {
        if (_Child is not null)
        {
            _Child.ShowColumns = ShowColumns;
        }

        Render();
    }

    private static void OnShowColumnGridLinesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialGridLinesRenderer materialGridLinesRenderer)
        {
            materialGridLinesRenderer.ShowColumnGridLinesChanged();
        }
    }

    private void ShowColumnGridLinesChanged()
    {
        if (_Child is not null)
        {
            _Child.ShowColumnGridLines = ShowColumnGridLines;
        }

        Render();
    }

    private static void OnShowColumnLabelsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialGridLinesRenderer materialGridLinesRenderer)
        {
            materialGridLinesRenderer.ShowColumnLabelsChanged();
        }
    }

    private void ShowColumnLabelsChanged()
    {
        if (_Child is not null)
        {
            _Child.ShowColumnLabels = ShowColumnLabels;
        }

        Render();
    }

    private static void OnShowRowGuttersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialGridLinesRenderer materialGridLinesRenderer)
        {
            materialGridLinesRenderer.ShowRowGuttersChanged();
        }
    }

    private void ShowRowGuttersChanged()
    {
        if (_Child is not null)
        {
            _Child.ShowRowGutters = ShowRowGutters;
        }

        Render();
    }

    private static void OnShowRowsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialGridLinesRenderer materialGridLinesRenderer)
        {
            materialGridLinesRenderer.ShowRowsChanged();
        }
    }

    private void ShowRowsChanged()
    {
        if (_Child is not null)
        {
            _Child.ShowRows = ShowRows;
        }

        Render();
    }

    private static void OnShowRowGridLinesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is MaterialGridLinesRenderer materialGridLinesRenderer)
        {
            materialGridLinesRenderer.ShowRowGridLinesChanged();
        }
    }

    private void ShowRowGridLinesChanged()
    {
        if (_Child is not null)
        {
            _Child.ShowRowGridLines = ShowRowGridLines;
        }

        Render();
    }

    private void MaterialGridLinesRenderer_Loaded(object sender, RoutedEventArgs e)
    {
        // Building the child here from the current property values picks up anything set before
        // loading or while unloaded, when no child existed to receive it.
        _Child = new()
        {
            ColumnGutterBrush = ColumnGutterBrush,
            ColumnBrush = ColumnBrush,
            RowGutterBrush = RowGutterBrush,
            RowBrush = RowBrush,
            ShowColumnGutters = ShowColumnGutters,
            ShowColumns = ShowColumns,
            ShowColumnGridLines = ShowColumnGridLines,
            ShowColumnLabels = ShowColumnLabels,
            ShowRowGutters = ShowRowGutters,
            ShowRows = ShowRows,
            ShowRowGridLines = ShowRowGridLines
        };
        // Pens go through SetPen rather than the object initializer because they are built from
        // the brushes, not stored as plain properties.
        _Child.SetOddBrush(OddPenBrush);
        _Child.SetEvenBrush(EvenPenBrush);
        // AddVisualChild links the child as this element's visual child, and the
        // VisualChildrenCount and GetVisualChild overrides below are how WPF then finds it to
        // render; AddLogicalChild adds it to the logical tree as well.
        AddVisualChild(_Child);
        AddLogicalChild(_Child);
        // Draws once at load, since no property callback fires for values that were already set
        // before the child existed.
        Render();
    }

    private void MaterialGridLinesRenderer_Unloaded(object sender, RoutedEventArgs e)
    {
        // The child leaves both trees and is dropped, so VisualChildrenCount falls to 0 and a
        // later Loaded starts from a fresh visual.
        RemoveLogicalChild(_Child);
        RemoveVisualChild(_Child);
        _Child = null;
    }

    protected override int VisualChildrenCount => _Child is not null ? 1 : 0;

    /// <summary>
    /// Returns the single child for whatever index is asked, as VisualChildrenCount reports at most
    /// one.
    /// </summary>
    protected override Visual? GetVisualChild(int index)
    {
        return _Child;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Lets outside code redraw against a grid and size of its choosing; nothing happens while the
    /// element is not loaded, and the child's Render skips a null grid.
    /// </summary>
    public void Render(MaterialGrid? materialGrid, Size boundsSize)
    {
        if (IsLoaded)
        {
            _Child?.Render(materialGrid, boundsSize);
        }
    }

    /// <summary>
    /// Redraw shared by all property handlers and Loaded. It needs a child, the loaded state and a
    /// MaterialGrid ancestor; without one of these nothing is drawn. The bounds are the grid's
    /// ActualWidth and ActualHeight, not this element's.
    /// </summary>
    private void Render()
    {
        if (_Child is not null && IsLoaded)
        {
            MaterialGrid? materialGrid = FindMaterialGrid(this);
            if (materialGrid is not null)
            {
                Render(materialGrid, new(materialGrid.ActualWidth, materialGrid.ActualHeight));
            }
        }
    }

    /// <summary>
    /// Walks up the visual tree one parent at a time, starting from the element's parent, and
    /// returns the first MaterialGrid met, so the closest grid wins when grids are nested; reaching
    /// the root returns null.
    /// </summary>
    private MaterialGrid? FindMaterialGrid(DependencyObject parent)
    {
        DependencyObject? depParent = VisualTreeHelper.GetParent(parent);
        if (depParent is not null)
        {
            if (depParent is MaterialGrid materialGrid)
            {
                return materialGrid;
            }
            else
            {
                return FindMaterialGrid(depParent);
            }
        }
        else
        {
            return null;
        }
    }

    #endregion
}
