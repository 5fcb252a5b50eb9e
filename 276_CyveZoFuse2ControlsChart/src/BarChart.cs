using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Controls.Chart
{
  /// <summary>
  /// Chart of the data-logging values. As a bar chart, each category gets a band; the left
  /// (negative) series stand in its left half and the right (positive) ones in its right half, one
  /// bar per point in category order. As a line chart, each series' points are joined by X.
  /// </summary>
  public class BarChart : Control
  {
    private const double Margin = 8;
    private const double AxisTextWidth = 36;
    private const double AxisTextHeight = 20;

    public static readonly DependencyProperty ChartTypeProperty = DependencyProperty.Register(nameof(ChartType), typeof(ChartType), typeof(BarChart), new FrameworkPropertyMetadata(ChartType.Bar, FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(nameof(Series), typeof(ChartSeries), typeof(BarChart), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty CategoriesProperty = DependencyProperty.Register(nameof(Categories), typeof(CategoryAxes), typeof(BarChart), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty XAxisProperty = DependencyProperty.Register(nameof(XAxis), typeof(ChartAxis), typeof(BarChart), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
    public static readonly DependencyProperty YAxisProperty = DependencyProperty.Register(nameof(YAxis), typeof(ChartAxis), typeof(BarChart), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    public event EventHandler CategoryClicked;
    public event EventHandler FormatXAxisLabel;

    public ChartType ChartType
    {
      get { return (ChartType)GetValue(ChartTypeProperty); }
      set { SetValue(ChartTypeProperty, value); }
    }

    public ChartSeries Series
    {
      get { return (ChartSeries)GetValue(SeriesProperty); }
      set { SetValue(SeriesProperty, value); }
    }

    public CategoryAxes Categories
    {
      get { return (CategoryAxes)GetValue(CategoriesProperty); }
      set { SetValue(CategoriesProperty, value); }
    }

    public ChartAxis XAxis
    {
      get { return (ChartAxis)GetValue(XAxisProperty); }
      set { SetValue(XAxisProperty, value); }
    }

    public ChartAxis YAxis
    {
      get { return (ChartAxis)GetValue(YAxisProperty); }
      set { SetValue(YAxisProperty, value); }
    }

    /// <summary>
    /// Draws the chart again from its current data; the series are changed in place, so the
    /// chart is not told of it otherwise.
    /// </summary>
    public void Refresh()
    {
      InvalidateVisual();
    }

    private Rect PlotArea => new Rect(AxisTextWidth + Margin, Margin, Math.Max(0, ActualWidth - AxisTextWidth - 2 * Margin), Math.Max(0, ActualHeight - AxisTextHeight - 2 * Margin));

    private int CategoryCount => Categories?.Count ?? Series?.Select(points => points.Count).DefaultIfEmpty(0).Max() ?? 0;

    protected override void OnRender(DrawingContext drawingContext)
    {
      base.OnRender(drawingContext);
      var plot = PlotArea;
      if (plot.Width <= 0 || plot.Height <= 0)
      {
        return;
      }

      var axisPen = new Pen(Foreground ?? Brushes.Black, 1);
      var yAxis = YAxis ?? new ChartAxis();
      Func<double, double> toY = value => plot.Bottom - (Math.Clamp(value, yAxis.Min, yAxis.Max) - yAxis.Min) / (yAxis.Max - yAxis.Min) * plot.Height;

      drawingContext.DrawLine(axisPen, plot.BottomLeft, plot.TopLeft);
      drawingContext.DrawLine(axisPen, plot.BottomLeft, plot.BottomRight);
      if (!double.IsNaN(yAxis.MajorStep) && yAxis.MajorStep > 0)
      {
        for (var value = yAxis.Min; value <= yAxis.Max; value += yAxis.MajorStep)
        {
          DrawText(drawingContext, value.ToString(CultureInfo.CurrentCulture), new System.Windows.Point(plot.Left - 4, toY(value)), 1, 0.5);
        }
      }

      if (ChartType == ChartType.Line)
      {
        RenderLines(drawingContext, plot, toY);
      }
      else if (ChartType == ChartType.Bar)
      {
        RenderBars(drawingContext, plot, toY, Math.Max(yAxis.Min, 0));
      }
    }

    private void RenderBars(DrawingContext drawingContext, Rect plot, Func<double, double> toY, double baseline)
    {
      var count = CategoryCount;
      if (count == 0)
      {
        return;
      }

      var band = plot.Width / count;
      var series = Series?.ToList() ?? new System.Collections.Generic.List<Points>();
      var left = series.Where(points => points.Direction == Direction.Left).ToList();
      var right = series.Where(points => points.Direction == Direction.Right).ToList();
      for (int index = 0; index < count; index++)
      {
        var bandLeft = plot.Left + index * band;
        RenderBarGroup(drawingContext, left, index, bandLeft + band * 0.1, band * 0.4, toY, baseline);
        RenderBarGroup(drawingContext, right, index, bandLeft + band * 0.5, band * 0.4, toY, baseline);
        if (Categories != null && index < Categories.Count)
        {
          DrawText(drawingContext, Categories[index].Label?.ToString(), new System.Windows.Point(bandLeft + band / 2, plot.Bottom + 2), 0.5, 0);
        }
      }
    }

    private void RenderBarGroup(DrawingContext drawingContext, System.Collections.Generic.List<Points> group, int index, double groupLeft, double groupWidth, Func<double, double> toY, double baseline)
    {
      if (group.Count == 0)
      {
        return;
      }

      var width = groupWidth / group.Count;
      for (int seriesIndex = 0; seriesIndex < group.Count; seriesIndex++)
      {
        var points = group[seriesIndex];
        if (index >= points.Count)
        {
          continue;
        }

        var value = points[index].Y;
        var x = groupLeft + seriesIndex * width;
        var top = toY(Math.Max(value, baseline));
        var bottom = toY(Math.Min(value, baseline));
        drawingContext.DrawRectangle(new SolidColorBrush(points.Color), null, new Rect(x, top, width, Math.Max(0, bottom - top)));
        DrawText(drawingContext, string.Format(CultureInfo.CurrentCulture, points.LabelFormatString, value, value), new System.Windows.Point(x + width / 2, top - 2), 0.5, 1);
      }
    }

    private void RenderLines(DrawingContext drawingContext, Rect plot, Func<double, double> toY)
    {
      var xAxis = XAxis ?? new ChartAxis();
      Func<double, double> toX = value => plot.Left + (Math.Clamp(value, xAxis.Min, xAxis.Max) - xAxis.Min) / (xAxis.Max - xAxis.Min) * plot.Width;
      if (!double.IsNaN(xAxis.MajorStep) && xAxis.MajorStep > 0)
      {
        for (var value = xAxis.Min; value <= xAxis.Max; value += xAxis.MajorStep)
        {
          var args = new FormatLabelEventArgs(value, new ObjectName(-1, value.ToString(CultureInfo.CurrentCulture)));
          FormatXAxisLabel?.Invoke(this, args);
          DrawText(drawingContext, args.Label?.ToString(), new System.Windows.Point(toX(value), plot.Bottom + 2), 0.5, 0);
        }
      }

      foreach (var points in Series ?? Enumerable.Empty<Points>())
      {
        var brush = new SolidColorBrush(points.Color);
        var pen = new Pen(brush, points.StrokeThickness);
        for (int index = 0; index < points.Count; index++)
        {
          var position = new System.Windows.Point(toX(points[index].X), toY(points[index].Y));
          if (index > 0)
          {
            drawingContext.DrawLine(pen, new System.Windows.Point(toX(points[index - 1].X), toY(points[index - 1].Y)), position);
          }
          drawingContext.DrawEllipse(brush, null, position, points.MarkerSize / 2, points.MarkerSize / 2);
        }
      }
    }

    /// <summary>
    /// Draws a text aligned on the given point: 0 puts its left (or top) edge there, 0.5 its
    /// middle and 1 its right (or bottom) edge.
    /// </summary>
    private void DrawText(DrawingContext drawingContext, string text, System.Windows.Point at, double alignX, double alignY)
    {
      if (string.IsNullOrEmpty(text))
      {
        return;
      }

      var formattedText = new FormattedText(text, CultureInfo.CurrentCulture, FlowDirection, new Typeface(FontFamily, FontStyle, FontWeight, FontStretch), FontSize, Foreground ?? Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
      drawingContext.DrawText(formattedText, new System.Windows.Point(at.X - formattedText.Width * alignX, at.Y - formattedText.Height * alignY));
    }

    protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
    {
      base.OnMouseLeftButtonUp(e);
      var plot = PlotArea;
      var position = e.GetPosition(this);
      var count = CategoryCount;
      if (ChartType == ChartType.Bar && count > 0 && plot.Contains(position))
      {
        var index = Math.Min(count - 1, (int)((position.X - plot.Left) / (plot.Width / count)));
        CategoryClicked?.Invoke(this, new CategoryClickedEventArgs(index));
      }
    }
  }
}
