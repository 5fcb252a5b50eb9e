/*
 * Paints a guide overlay for a MaterialGrid into one DrawingVisual: shaded row bands, shaded
 * column bands with numbered labels, and dashed lines along row and column edges. Callers set the
 * brushes and Show flags, call SetOddBrush and SetEvenBrush to build the two dash pens, then call
 * Render with the grid and the area to cover. Render redraws in one pass, rows first and columns
 * second, so column bands and labels land above row bands.
 */
namespace CyveZo.Fuse3.Material.WPF;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

public class MaterialGridLinesDrawingVisual : DrawingVisual
{
    /// <summary>
    /// Length of each dash and each gap for both pens, in multiples of the pen width, so with a
    /// width of 1 each spans 4 units.
    /// </summary>
    private const double DASH_LENGTH = 4.0;
    private const double PEN_WIDTH = 1.0;

    /// <summary>
    /// Both pens stay null until their Set method runs, and DrawGridLine skips a null pen, so with
    /// only one pen set the gaps between dashes stay empty.
    /// </summary>
    private Pen? _OddDashPen;
    private Pen? _EvenDashPen;

    public Brush? ColumnGutterBrush { get; set; }
    public Brush? ColumnBrush { get; set; }
    public Brush? RowGutterBrush { get; set; }
    public Brush? RowBrush { get; set; }
    public bool ShowColumnGutters { get; set; }
    public bool ShowColumns { get; set; }
    public bool ShowColumnGridLines { get; set; }
    public bool ShowColumnLabels { get; set; }
    public bool ShowRowGutters { get; set; }
    public bool ShowRows { get; set; }
    public bool ShowRowGridLines { get; set; }

    #region Construction

    static MaterialGridLinesDrawingVisual()
    {
    }

    public MaterialGridLinesDrawingVisual()
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Opening the context replaces the visual's whole content, and disposing it at the end of the
    /// using block commits what the two passes drew. A null grid or a false ShowMaterialGridLines
    /// opens and draws nothing.
    /// </summary>
    public void Render(MaterialGrid? materialGrid, Size boundsSize)
    {
        if (materialGrid is not null && materialGrid.ShowMaterialGridLines)
        {
            using DrawingContext drawingContext = RenderOpen();
            RenderRows(materialGrid, boundsSize, drawingContext);
            RenderColumns(materialGrid, boundsSize, drawingContext);
        }
    }

    /// <summary>
    /// The even pen's pattern is shifted by one dash length against the odd pen's, which starts at
    /// 0, so its dashes fall in the odd pen's gaps and the two brushes alternate along each line.
    /// </summary>
    public void SetEvenBrush(Brush brush)
    {
        SetPen(brush, DASH_LENGTH, ref _EvenDashPen!);
    }

    public void SetOddBrush(Brush brush)
    {
        SetPen(brush, 0, ref _OddDashPen!);
    }

    private void RenderColumns(MaterialGrid materialGrid, Size boundsSize, DrawingContext drawingContext)
    {
        if (!materialGrid.ColumnDefinitions.IsReadOnly)
        {
            if (ShowColumns || ShowColumnGutters || ShowColumnGridLines || ShowColumnLabels)
            {
                // Columns alternate gutter and content, starting with a gutter at index 0, and
                // only content columns are filled and labelled, numbered from 1. Widths 16, 100,
                // 16, 100, 16 put gutters at x 0, 116 and 232, and content at x 16 labelled 1 and
                // x 132 labelled 2.
                int columnLabel = 1;
                bool isOddColumn = false;
                double left = 0;
                for (int i = 0; i < materialGrid.ColumnDefinitions.Count; i++)
                {
                    double width = materialGrid.ColumnDefinitions[i].ActualWidth;
                    if (isOddColumn && (ShowColumns || ShowColumnLabels))
                    {
                        if (ShowColumns)
                        {
                            drawingContext.DrawRectangle(ColumnBrush, null, new(left, 0, width, boundsSize.Height));
                        }

                        if (ShowColumnLabels)
                        {
                            FormattedText columnLabelFormattedText = new(columnLabel.ToString(), CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new(new FontFamily("Century"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal), 24, Brushes.Black, VisualTreeHelper.GetDpi(materialGrid).PixelsPerDip);
                            // Centres the label on the column at the top edge: a column at 16 with
                            // width 100 and text 14 wide gives x = 16 + 50 - 7 = 59.
                            drawingContext.DrawText(columnLabelFormattedText, new(left + width * 0.5 - columnLabelFormattedText.Width * 0.5, 0));
                        }

                        columnLabel++;
                    }
                    else
                    {
                        // gutters are not numbered
                        if (!isOddColumn && ShowColumnGutters)
                        {
                            drawingContext.DrawRectangle(ColumnGutterBrush, null, new(left, 0, width, boundsSize.Height));
                        }
                    }

                    if (ShowColumnGridLines)
                    {
                        DrawGridLine(drawingContext, new(left, 0), new(left, boundsSize.Height));
                    }

                    left += width;
                    isOddColumn = !isOddColumn;
                }
            }
        }
    }

    private void RenderRows(MaterialGrid materialGrid, Size boundsSize, DrawingContext drawingContext)
    {
        if (!materialGrid.RowDefinitions.IsReadOnly)
        {
            if (ShowRows || ShowRowGutters || ShowRowGridLines)
            {
                // Rows use the opposite pattern to columns: even indexes get RowBrush and odd ones
                // RowGutterBrush. A grid with a single row gets lines but no fill.
                bool isOddRow = false;
                double top = 0;
                for (int i = 0; i < materialGrid.RowDefinitions.Count; i++)
                {
                    double height = materialGrid.RowDefinitions[i].ActualHeight;
                    if (materialGrid.RowDefinitions.Count > 1)
                    {
                        if (isOddRow && ShowRowGutters)
                        {
                            drawingContext.DrawRectangle(RowGutterBrush, null, new(0, top, boundsSize.Width, height));
                        }
                        else if (!isOddRow && ShowRows)
                        {
                            drawingContext.DrawRectangle(RowBrush, null, new(0, top, boundsSize.Width, height));
                        }
                    }

                    if (ShowRowGridLines)
                    {
                        DrawGridLine(drawingContext, new(0, top), new(boundsSize.Width, top));
                    }

                    top += height;
                    isOddRow = !isOddRow;
                }

                // After the loop top holds the summed row heights, so this line closes the last
                // row; heights 50, 10, 50 give lines at 0, 50, 60 and 110.
                if (ShowRowGridLines)
                {
                    DrawGridLine(drawingContext, new(0, top), new(boundsSize.Width, top));
                }
            }
        }
    }

    private void DrawGridLine(DrawingContext drawingContext, Point start, Point end)
    {
        if (drawingContext is not null)
        {
            if (_OddDashPen is not null)
            {
                drawingContext.DrawLine(_OddDashPen, start, end);
            }

            if (_EvenDashPen is not null)
            {
                drawingContext.DrawLine(_EvenDashPen, start, end);
            }
        }
    }

    /// <summary>
    /// Every pen built here is frozen and a frozen pen cannot be changed, so each call replaces it
    /// with a new pen in the referenced field; only an unfrozen pen has its brush swapped in place.
    /// </summary>
    private void SetPen(Brush brush, double offset, ref Pen pen)
    {
        if (pen is null || (pen is not null && pen.IsFrozen))
        {
            pen = new(brush, PEN_WIDTH);
            DoubleCollection dashArray = [DASH_LENGTH, DASH_LENGTH];
            pen.DashStyle = new(dashArray, offset);
            pen.DashCap = PenLineCap.Flat;
            pen.Freeze();
        }
        else if (pen is not null && !pen.IsFrozen)
        {
            pen.Brush = brush;
        }
    }

    #endregion
}
