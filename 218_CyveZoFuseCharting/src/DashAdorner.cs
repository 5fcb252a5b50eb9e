using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace CyveZo.Fuse.Charting
{
	/// <summary>
	/// Represents an <see cref="Adorner"/> that provides visual indication about elements that are part of a selection.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	public class DashAdorner : Adorner
	{
		private Brush _Stroke;
		private DoubleCollection _StrokeDashArray;
		private double _StrokeThickness;

        /// <summary>
        /// Initializes a new instance of the <see cref="DashAdorner" /> class.
        /// </summary>
        /// <param name="adornedElement">The <see cref="FrameworkElement"/> to bind to.</param>
        /// <param name="stroke">The dash stroke color.</param>
        /// <param name="strokeDashArray">The dash array.</param>
        /// <param name="strokeThickness">The dash stroke thickness.</param>
        public DashAdorner(FrameworkElement adornedElement, Brush stroke, DoubleCollection strokeDashArray, double strokeThickness)
				: base(adornedElement)
		{
			// Frozen copies stop later changes to the caller's brush or dash array from affecting
			// this adorner, and let them be used inside frozen pens. A null argument leaves the
			// field null.
			if(stroke != null)
				_Stroke = (Brush)stroke.GetAsFrozen();

			if(strokeDashArray != null)
				_StrokeDashArray = (DoubleCollection)strokeDashArray.GetAsFrozen();

			_StrokeThickness = strokeThickness;

			// Pixel snapping and aliased edges keep the one-pixel dashes crisp instead of blurring
			// them across two device pixels.
			this.SnapsToDevicePixels = true;
			RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
		}

		/// <summary>
		/// Draws the adorner.
		/// </summary>
		/// <param name="drawingContext">The drawing instructions for a specific element. This context is provided to the layout system.</param>
		protected override void OnRender(DrawingContext drawingContext)
		{
			var adorned = this.AdornedElement as FrameworkElement;
			if (adorned == null) return;

			// Insetting by half the stroke keeps the whole stroke inside the element's bounds. For
			// example, thickness 2 on a 100x50 element gives a rect at (1,1) sized 98x48. Inflate
			// clamps to an empty rect when the thickness is larger than the element.
			double x = _StrokeThickness/-2;
			double y = _StrokeThickness/-2;
			var size = new Size(adorned.ActualWidth, adorned.ActualHeight);
			var rect = new Rect(size);
			rect.Inflate(x, y);

			var geometry = new RectangleGeometry(rect);
			geometry.Freeze();

			var pen = new Pen(_Stroke, _StrokeThickness);
			// A null dash array leaves Dashes null on the new DashStyle.
			pen.DashStyle = new DashStyle() { Dashes = _StrokeDashArray, };
			pen.Freeze();
			drawingContext.DrawGeometry(null, pen, geometry);
		}
	}
}
