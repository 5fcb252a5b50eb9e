/*
 * Draws a dashed rectangle outline over an adorned element, using the brush, dash pattern and
 * thickness fixed at construction.
 */
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows;

namespace CyveZo.Fuse.InSitu
{
	public class DashedTextBoxAdorner : Adorner
	{
		Brush _Stroke;
		DoubleCollection _StrokeDashArray;
		double _StrokeThickness;

		public DashedTextBoxAdorner(UIElement adornedElement, Brush stroke, DoubleCollection strokeDashArray, double strokeThickness) : base(adornedElement)
		{
			_Stroke = stroke;
			_StrokeDashArray = strokeDashArray;
			_StrokeThickness = strokeThickness;
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			// The rectangle starts at the element's origin and uses its DesiredSize from the last
			// measure pass, not its arranged size.
			Rect adornedElementRect = new Rect(AdornedElement.DesiredSize);
			Pen renderPen = new Pen(_Stroke, _StrokeThickness);
			DashStyle ds = new DashStyle();
			ds.Dashes = _StrokeDashArray;
			renderPen.DashStyle = ds;
			// A null brush leaves the rectangle unfilled, so the element stays visible.
			drawingContext.DrawRectangle(null, renderPen, adornedElementRect);
		}
	}
}
