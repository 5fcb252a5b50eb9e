/*
 * Base class for chart canvases that draw filled polygons from a PointCollection whose X values
 * are in Hz and Y values in dB. Styling lives in dependency properties. SetCanvasProperties fills
 * them from a ChartCanvasProperties object. ConvertPointCollectionToPolygon maps each point into
 * canvas coordinates through ChartMathLib, then stamps the current styling onto the new Polygon.
 * SetCanvasProperties should therefore run before conversion. OkayToDraw gates drawing on the base
 * check plus a non-empty stored point collection.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.CustomChartBase
{
    public abstract class ChartBasePolygonCanvas : ChartBaseCanvas
    {
        #region Dependency Properties
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(ChartBasePolygonCanvas), new FrameworkPropertyMetadata(Brushes.LightGreen));
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(ChartBasePolygonCanvas), new FrameworkPropertyMetadata(Brushes.Green));
        /// <summary>
        /// Unlike the curve canvas, the default stroke thickness here is 0, so a polygon shows no
        /// outline unless a thickness is set.
        /// </summary>
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(ChartBasePolygonCanvas), new FrameworkPropertyMetadata((double)0));
        public static readonly DependencyProperty StrokeDashArrayProperty = DependencyProperty.Register("StrokeDashArray", typeof(DoubleCollection), typeof(ChartBasePolygonCanvas), new FrameworkPropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.Register("ToolTipText", typeof(String), typeof(ChartBasePolygonCanvas), new FrameworkPropertyMetadata(String.Empty));
        #endregion

        #region Class Member Variables
        /// <summary>
        /// Point collection given to the constructor; OkayToDraw tests it, while
        /// ConvertPointCollectionToPolygon works on whatever collection is passed to it.
        /// </summary>
        protected PointCollection _PC;
        #endregion

        #region Constructor
        protected ChartBasePolygonCanvas(PointCollection pc)
        {
            _PC = pc;
        }
        #endregion

        #region Public Properties
        public Brush Fill
        {
            get
            {
                return (Brush)GetValue(FillProperty);
            }
            set
            {
                SetValue(FillProperty, value);
            }
        }

        public Brush Stroke
        {
            get
            {
                return (Brush)GetValue(StrokeProperty);
            }
            set
            {
                SetValue(StrokeProperty, value);
            }
        }

        public DoubleCollection StrokeDashArray
        {
            get
            {
                return (DoubleCollection)GetValue(StrokeDashArrayProperty);
            }
            set
            {
                SetValue(StrokeDashArrayProperty, value);
            }
        }

        public double StrokeThickness
        {
            get
            {
                return (double)GetValue(StrokeThicknessProperty);
            }
            set
            {
                SetValue(StrokeThicknessProperty, value);
            }
        }

        public String ToolTipText
        {
            get
            {
                return (String)GetValue(ToolTipTextProperty);
            }
            set
            {
                SetValue(ToolTipTextProperty, value);
            }
        }
        #endregion

        #region Custom Methods

        /// <summary>
        /// Returns false when the base check fails or when _PC is null or empty; a single point is
        /// enough to pass.
        /// </summary>
        protected override bool OkayToDraw()
        {

            //IS BASE IF OK TO DRAW
            if (!base.OkayToDraw())
            {
                return false;
            }

            //MUST HAVE A VALID POINT COLLECTION
            if (_PC == null || _PC.Count < 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike the curve canvas, this copies StrokeDashArray too. The tooltip is replaced only
        /// when the text is non-empty, so an empty or null text leaves any earlier tooltip in
        /// place.
        /// </summary>
        public void SetCanvasProperties(ChartCanvasProperties cnvsProps)
        {
            //SET THE PROPERTIES PASSES IN
            this.Fill = cnvsProps.Fill;
            this.Stroke = cnvsProps.Stroke;
            this.StrokeDashArray = cnvsProps.StrokeDashArray;
            this.StrokeThickness = cnvsProps.StrokeThickness;
            this.ToolTipText = cnvsProps.ToolTipText;

            //NEED TO SET SPECIFIC PROPERTIES FOR THE CONTROL TOOL TIP
            if (!String.IsNullOrEmpty(this.ToolTipText))
            {
                this.ToolTip = new TextBlock { Text = this.ToolTipText };
            }
        }

        /// <summary>
        /// A null collection returns null, and an empty one yields an empty but styled Polygon.
        /// Each point becomes a new Point: X is converted from Hz and Y from dB using the scaling
        /// in props. Point order is kept, and that order sets the polygon's outline.
        /// </summary>
        public Polygon ConvertPointCollectionToPolygon(ChartCtrlProperties props, PointCollection pc)
        {
            //VALID PointCollection
            if (pc == null)
            {
                return null;
            }

            //CREATE A NEW POLYGON AND CREATE THE POINT COLLECTION USING THE PASSED PointCollection
            //THE PASSED POINTS ARE IN dB FOR THE Y Axis
            Polygon polygon = new Polygon();
            foreach (Point pt in pc)
            {
                Point currPoint = new Point();
                currPoint.X = ChartMathLib.ConvertHzToX(pt.X, props);
                currPoint.Y = ChartMathLib.ConvertdBToY(pt.Y, props);
                polygon.Points.Add(currPoint);
            }
            // Styling is read from the canvas at this moment, so later changes to the canvas
            // properties do not reach this polygon.
            ApplyCanvasProperties(polygon);

            return polygon;
        }
        /// <summary>
        /// Stroke, dash array, thickness, fill, tooltip and opacity all come from the canvas, so
        /// every polygon built here looks like its canvas. ToolTip is the canvas's own tooltip
        /// object and may be null if none was set.
        /// </summary>
        protected void ApplyCanvasProperties(Polygon pg)
        {
            pg.Stroke = this.Stroke;
            pg.StrokeDashArray = this.StrokeDashArray;
            pg.StrokeThickness = this.StrokeThickness;

            pg.Fill = this.Fill;
            pg.ToolTip = this.ToolTip;
            pg.Opacity = this.Opacity;
        }

        #endregion
    }
}
