/*
 * Draws an audiogram curve whose per-point symbol and line visibility come from a list of marker
 * elements kept beside the series points. Each element holds a data point, a masking mode, a line
 * style and a marker looked up from CyvezoMarkers by curve type, direction and masking mode.
 * Callers set a mode for one point or fill the gaps with a default mode. Both render overrides
 * first top up missing elements and then pair element i with screen point i, so the list has to
 * stay sorted and at least as long as Points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.XPlatform.Curves;
using OxyPlot;
using OxyPlot.Series;

namespace CyveZo.Fuse2.Controls.Chart.Series
{
  internal abstract class AudiogramSeries : CyveZoLineSeries
  {
    /// <summary>
    /// Part of the marker lookup key, so changing it through Direction re-resolves the marker of
    /// every element.
    /// </summary>
    private Direction _Direction;
    //required for the line being displayed as 'shortdash' whilst retaining markers
    private readonly double[] _Dashes = {5, 2};

    internal AudiogramSeries(SolidColorBrush brush, Direction direction = Direction.Right) : base(brush, true, false)
    {
      _Direction = direction;
      MarkerElements = new List<CurveMarkerElement>();
    }

    internal Direction Direction
    {
      get { return _Direction; }
      set
      {
        if (!_Direction.Equals(value))
        {
          _Direction = value;
          // Each element keeps its own masking mode here. Only its marker is replaced; its line
          // style is left as it is.
          MarkerElements?.ForEach(m => UpdateCurveMarkerElement(m, m.MaskingMode));
        }
      }
    }
    /// <summary>
    /// By default every point is reported as having no masking.
    /// </summary>
    internal Func<DataPoint, MaskingMode> GetMaskingForSeriesPoint { get; set; } = x => MaskingMode.None;

    protected internal List<CurveMarkerElement> MarkerElements { get; set; } 

    internal AudiogramCurveType CurveType { get; set; }

    internal MaskingMode CurveMode { get; set; }

    internal void UpdateMarkerElementForPoint(MaskingMode maskingMode, DataPoint point)
    {
      // Elements are matched to points by exact X equality, so this method creates at most one
      // element per X value.
      var markerElement = MarkerElements.FirstOrDefault(m => m.DataPoint.X.Equals(point.X));
      if (markerElement == null)
      {
        markerElement = new CurveMarkerElement
                        {
                          LineStyle = LineStyle,
                          DataPoint = point
                        };
        MarkerElements.Add(markerElement);
      }
      SetMarkerElementProperties(maskingMode, markerElement);
      // Sorting restores the order the render methods rely on when they pair elements with screen
      // points by index.
      MarkerElements.Sort();
    }

    internal void AddMissingMarkerElements(MaskingMode maskingMode)
    {
      Points.ForEach(point =>
                     {
                       // Existing elements keep their masking mode. Only X values that have no
                       // element yet get the given mode.
                       if (!MarkerElements.Any(x => x.DataPoint.X.Equals(point.X)))
                       {
                         var markerElement = new CurveMarkerElement
                                             {
                                               LineStyle = LineStyle,
                                               DataPoint = point
                                             };
                         SetMarkerElementProperties(maskingMode, markerElement);
                         MarkerElements.Add(markerElement);
                       }
                     });
      MarkerElements.Sort();
    }

    internal void Clear()
    {
      // Both lists are emptied together, so the next render rebuilds the elements from the new
      // points.
      MarkerElements.Clear();
      Points.Clear();
    }

    protected override void OnMouseDown(OxyMouseDownEventArgs e)
    {
      base.OnMouseDown(e);
    }

    private void SetMarkerElementProperties(MaskingMode maskingMode, CurveMarkerElement markerElement)
    {
      UpdateCurveMarkerElement(markerElement, maskingMode);
      SetMarkerElementLineStyle(markerElement, maskingMode);
      markerElement.MaskingMode = maskingMode;
    }

    private void UpdateCurveMarkerElement(CurveMarkerElement markerElement, MaskingMode maskingMode)
    {
      if (markerElement != null)
      {
        // The marker is null when markers are hidden or no resource key matches. RenderMarkers
        // then draws nothing for that point.
        CyvezoMarker marker =  DisplayMarker ? CyvezoMarkers.Marker(CurveType, _Direction, maskingMode) : null;
        markerElement.Marker = marker;
      }
    }

    private void SetMarkerElementLineStyle(CurveMarkerElement markerElement, MaskingMode maskingMode)
    {
      if (markerElement != null)
      {
        // A no-response point breaks the curve: RenderLine skips both segments that touch an
        // element whose style is None.
        if (maskingMode.Equals(MaskingMode.MaskedAndNoResponse) || maskingMode.Equals(MaskingMode.NoResponse))
        {
          markerElement.LineStyle = LineStyle.None;
        }
        else
        {
          markerElement.LineStyle = LineStyle;
        }
      }
    }
    // --------------------------------------------------------------------------------
    /// <summary>
    ///   Renders the line for this series.
    /// </summary>
    /// <param name="renderContext"> The render context. </param>
    /// <param name="screenPoints"> The points that defines the line. </param>
    // --------------------------------------------------------------------------------
    protected internal override void RenderLine(IRenderContext renderContext, IList<ScreenPoint> screenPoints)
    {
      if (!DisplayMarker)
      {
        base.RenderLine(renderContext, screenPoints);
        return;
      }

      // The top-up only adds elements with masking None, for X values that are not yet present.
      if (!MarkerElements.Any() || Points.Count > MarkerElements.Count)
      {
        AddMissingMarkerElements(MaskingMode.None);
      }

      List<ScreenPoint> markeredPoints = new List<ScreenPoint>();
      int totalPoints = screenPoints.Count;
      // Segment i joins points i-1 and i, so with 4 points segments 1 to 3 are tested. A segment
      // is dropped when either of its ends has line style None.
      for (int i = 1; i < totalPoints; i++)
      {
        CurveMarkerElement previousMarkerElement = MarkerElements[i - 1];
        CurveMarkerElement currentMarkerElement = MarkerElements[i];

        if ((i < MarkerElements.Count) && (previousMarkerElement.LineStyle != LineStyle.None) &&
            (currentMarkerElement.LineStyle != LineStyle.None))
        {
          IList<ScreenPoint> marginalizedPoints = GenerateMarginedPoints(screenPoints[i - 1], screenPoints[i],
                                                                         previousMarkerElement, currentMarkerElement);
          if (!DisplayLastMarker && (i == (totalPoints - 1)))
          {
            //remove the lastmarkerpoint from mariginalisedpoints and add it to ensure the OxyPlot.Segment isn't totally removed
            marginalizedPoints[1] = screenPoints[i];
          }
          markeredPoints.AddRange(marginalizedPoints);
        }
      }

      if (markeredPoints.Count > 1)
      {
        //LineStyle.Dash is unsupported due to the OxyLine DashArray being null; so we explicitly set it here.
        //this issue has been resolved in V2 of OxyPlot
        double[] dashArray = (LineStyle == LineStyle.Dash) ? _Dashes : null;
        // DrawLineSegments draws the collected points as separate segments, so the gaps left by
        // skipped segments stay empty.
        renderContext.DrawLineSegments(markeredPoints, Color, StrokeThickness, EdgeRenderingMode.Adaptive, dashArray, LineJoin.Round);
      }
    }

    // --------------------------------------------------------------------------------
    /// <summary>
    ///   Renders the markers for this series.
    /// </summary>
    /// <param name="renderContext"> The render context. </param>
    /// <param name="pointsToRender"> The points that defines the line. </param>
    // --------------------------------------------------------------------------------
    protected internal override void RenderMarkers(IRenderContext renderContext, IList<ScreenPoint> pointsToRender)
    {
      if (!MarkerElements.Any() || Points.Count > MarkerElements.Count)
      {
        AddMissingMarkerElements(MaskingMode.None);
      }

      // With DisplayLastMarker false and 5 points, only the first 4 markers are drawn. The loop
      // also stops at the element count.
      int pointCount = DisplayLastMarker ? pointsToRender.Count : pointsToRender.Count - 1;
      for (int i = 0; i < Math.Min(pointCount, MarkerElements.Count); i++)
      {
        var marker = MarkerElements[i].Marker;
        marker?.Draw(renderContext, pointsToRender[i], MarkerSize, MarkerFill, MarkerStroke,
          MarkerStrokeThickness);
      }
    }
  }
}
