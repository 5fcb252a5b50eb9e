/*
 * Base class for chart canvases that draw one curve held as a UICurve. Fill, stroke and tooltip
 * text live as WPF dependency properties, so they can be bound or styled. A subclass's drawing is
 * gated by OkayToDraw, which requires both the base canvas check and a curve with at least one
 * point. SetCanvasProperties copies styling from a ChartCanvasProperties object onto the canvas in
 * one call.
 */
using CyveZo.Fuse.UI.Support;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace CyveZo.Fuse.UI.CustomChartBase
{
    public abstract class ChartBaseCurveCanvas : ChartBaseCanvas
    {
        #region Dependency Properties

        /// <summary>
        /// Defaults: light green fill, green stroke, stroke thickness 1, no dash array and empty
        /// tooltip text; these apply until SetCanvasProperties or a binding overrides them.
        /// </summary>
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(ChartBaseCurveCanvas), new FrameworkPropertyMetadata(Brushes.LightGreen));
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(ChartBaseCurveCanvas), new FrameworkPropertyMetadata(Brushes.Green));
        public static readonly DependencyProperty StrokeDashArrayProperty = DependencyProperty.Register("StrokeDashArray", typeof(DoubleCollection), typeof(ChartBaseCurveCanvas), new FrameworkPropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(ChartBaseCurveCanvas), new FrameworkPropertyMetadata((double)1));
        public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.Register("ToolTipText", typeof(String), typeof(ChartBaseCurveCanvas), new FrameworkPropertyMetadata(String.Empty));
        #endregion

        #region Class Member Variables

        /// <summary>
        /// The curve given to the constructor; it may be null, and OkayToDraw then blocks drawing.
        /// </summary>
        protected UICurve _UICurve;

        #endregion

        #region Constructor

        protected ChartBaseCurveCanvas(UICurve uiCurve)
        {
            _UICurve = uiCurve;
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
        /// The base canvas check runs first, so its conditions take priority. A null curve, a null
        /// UIPoints list or zero points each return false, so subclasses can read UIPoints[0]
        /// without further checks.
        /// </summary>
        protected override bool OkayToDraw()
        {

            //IS BASE IF OK TO DRAW
            if (!base.OkayToDraw())
            {
                return false;
            }

            //MUST HAVE A VALID CURVE WITH POINTS
            if (_UICurve == null || _UICurve.UIPoints == null || _UICurve.UIPoints.Count < 1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies fill, stroke, thickness and tooltip text. StrokeDashArray is not among the copied
        /// values, so it keeps its current value. A TextBlock tooltip is assigned even when the
        /// text is empty, replacing any earlier tooltip.
        /// </summary>
        public void SetCanvasProperties(ChartCanvasProperties cnvsProps)
        {
            //SET THE PROPERTIES PASSES IN
            this.Fill = cnvsProps.Fill;
            this.Stroke = cnvsProps.Stroke;
            this.StrokeThickness = cnvsProps.StrokeThickness;
            this.ToolTipText = cnvsProps.ToolTipText;
            this.ToolTip = new TextBlock { Text = this.ToolTipText };
        }
        #endregion

    }
}
