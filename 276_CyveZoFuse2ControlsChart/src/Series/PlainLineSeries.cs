using System;
using System.Windows.Media;
using CyveZo.Fuse2.Controls.Chart.Support;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using OxyPlot;
using OxyPlot.Series;

namespace CyveZo.Fuse2.Controls.Chart.Series
{
  // --------------------------------------------------------------------------------
  /// <summary>
  ///   A custom line series to manipulate the line and marker properties independently.
  /// </summary>
  // --------------------------------------------------------------------------------
  class PlainLineSeries : LineSeries
  {
    #region Private Properties

    private CurveType _CurveType;
    private InputLevel _InputLevel;

    #endregion

    #region Internal Properties

    /// <summary>
    /// Identifies the series for callers; it is set once and never changes.
    /// </summary>
    internal string SeriesID { get; }

    internal CurveType CurveType
    {
      get { return _CurveType; }
      set
      {
        // The title is rebuilt only on a real change, as "CurveType (InputLevel)".
        if (_CurveType != value)
        {
          _CurveType = value;
          UpdateTitle();
        }
      }
    }

    internal InputLevel InputLevel
    {
      get { return _InputLevel; }
      set
      {
        if (_InputLevel != value)
        {
          _InputLevel = value;
          UpdateTitle();
        }
      }
    }
    #endregion

    // --------------------------------------------------------------------------------
    /// <summary>
    ///   Initializes a new instance of the <see cref="PlainLineSeries" /> class.
    /// </summary>
    /// <param name="brush"> The brush to define the source color. </param>
    /// <param name="seriesID"> The id. </param>
    /// <param name="isDashed"> If the src is to be a solid line or dashes. </param>
    // --------------------------------------------------------------------------------
    public PlainLineSeries(SolidColorBrush brush, string seriesID, bool isDashed = false)
    {
      SeriesID = seriesID;
      Initialize(brush, isDashed);
    }

    private void Initialize(SolidColorBrush brush, bool isDashed)
    {
      UpdateBrush(brush);
      // Non-dashed lines keep OxyPlot's automatic style.
      LineStyle = isDashed ? LineStyle.LongDash : LineStyle.Automatic;
      UpdateTitle();
    }

    private void UpdateTitle()
    {
      Title = $"{_CurveType} ({InputLevel})";
    }

    /// <summary>
    /// A null brush leaves the current colour as it is.
    /// </summary>
    internal void UpdateBrush(SolidColorBrush brush)
    {
      if (brush != null)
      {
        Color = OxyColor.FromArgb(brush.Color.A, brush.Color.R, brush.Color.G, brush.Color.B);
      }
    }

    public override string ToString()
    {
      return $"Curve Type: {CurveType}, InputModel: {InputLevel}";
    }
  }
}
