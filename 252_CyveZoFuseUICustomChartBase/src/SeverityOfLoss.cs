/*
 * Covers the chart's full width with four hearing-loss severity bands. Their edges are the dB
 * borders in FamiliarSoundsConstants, and the last band ends at the far end of the dB axis. Draw
 * converts each border to a Y position and then adds one of two things per band. By default that
 * is a filled rectangle with a text label; when DisplaySeverityOfLossAsLine is set, it is a
 * horizontal panel holding the label and a dashed line. Brushes, opacities and texts come from
 * dependency properties with no change callbacks, so new values appear only at the next Draw.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CyveZo.Fuse.UI.CustomChartBase
{
	public class SeverityOfLoss : ChartBaseCanvas
	{
		#region Dependency Properties

		/// <summary>
		/// In rectangle mode each of these brushes becomes a band rectangle's Fill; all four
		/// default to the same LightGray, so only the opacities below tell the bands apart.
		/// </summary>
		public static readonly DependencyProperty SeverityProfoundStrokeProperty = DependencyProperty.Register("SeverityProfoundStroke", typeof(Brush), typeof(SeverityOfLoss), new FrameworkPropertyMetadata(Brushes.LightGray));
		public static readonly DependencyProperty SeveritySevereStrokeProperty = DependencyProperty.Register("SeveritySevereStroke", typeof(Brush), typeof(SeverityOfLoss), new FrameworkPropertyMetadata(Brushes.LightGray));
		public static readonly DependencyProperty SeverityModerateStrokeProperty = DependencyProperty.Register("SeverityModerateStroke", typeof(Brush), typeof(SeverityOfLoss), new FrameworkPropertyMetadata(Brushes.LightGray));
		public static readonly DependencyProperty SeverityMildStrokeProperty = DependencyProperty.Register("SeverityMildStroke", typeof(Brush), typeof(SeverityOfLoss), new FrameworkPropertyMetadata(Brushes.LightGray));
		/// <summary>
		/// Defaults rise with severity, from 0.25 for mild to 0.75 for profound, so deeper bands
		/// look darker.
		/// </summary>
		public static readonly DependencyProperty SeverityProfoundOpacityProperty = DependencyProperty.Register("SeverityProfoundOpacity", typeof(double), typeof(SeverityOfLoss), new FrameworkPropertyMetadata(0.75));
		public static readonly DependencyProperty SeveritySevereOpacityProperty = DependencyProperty.Register("SeveritySevereOpacity", typeof(double), typeof(SeverityOfLoss), new FrameworkPropertyMetadata(0.6));
		public static readonly DependencyProperty SeverityModerateOpacityProperty = DependencyProperty.Register("SeverityModerateOpacity", typeof(double), typeof(SeverityOfLoss), new FrameworkPropertyMetadata(0.4));
		public static readonly DependencyProperty SeverityMildOpacityProperty = DependencyProperty.Register("SeverityMildOpacity", typeof(double), typeof(SeverityOfLoss), new FrameworkPropertyMetadata(0.25));
		/// <summary>
		/// Label texts shown at the left of each band in both modes.
		/// </summary>
		public static readonly DependencyProperty SeverityProfoundTextProperty = DependencyProperty.Register("SeverityProfoundText", typeof(string), typeof(SeverityOfLoss), new FrameworkPropertyMetadata("Profound"));
		public static readonly DependencyProperty SeveritySevereTextProperty = DependencyProperty.Register("SeveritySevereText", typeof(string), typeof(SeverityOfLoss), new FrameworkPropertyMetadata("Severe"));
		public static readonly DependencyProperty SeverityModerateTextProperty = DependencyProperty.Register("SeverityModerateText", typeof(string), typeof(SeverityOfLoss), new FrameworkPropertyMetadata("Moderate"));
		public static readonly DependencyProperty SeverityMildTextProperty = DependencyProperty.Register("SeverityMildText", typeof(string), typeof(SeverityOfLoss), new FrameworkPropertyMetadata("Mild"));
		/// <summary>
		/// Foreground of every label, read when CreateTextBlock builds it.
		/// </summary>
		public static readonly DependencyProperty SeverityTextStrokeProperty = DependencyProperty.Register("SeverityTextStroke", typeof(Brush), typeof(SeverityOfLoss), new FrameworkPropertyMetadata(Brushes.Black));
		/// <summary>
		/// False, the default, draws filled rectangles, and true draws labelled dashed lines.
		/// </summary>
		public static readonly DependencyProperty DisplaySeverityOfLossAsLineProperty = DependencyProperty.Register("DisplaySeverityOfLossAsLine", typeof(bool), typeof(SeverityOfLoss), new FrameworkPropertyMetadata(false));

		#endregion
		
		#region Properties
		
		public Brush SeverityProfoundStroke { get { return (Brush)GetValue(SeverityProfoundStrokeProperty); } set { SetValue(SeverityProfoundStrokeProperty, value); } }
		public Brush SeveritySevereStroke { get { return (Brush)GetValue(SeveritySevereStrokeProperty); } set { SetValue(SeveritySevereStrokeProperty, value); } }
		public Brush SeverityModerateStroke { get { return (Brush)GetValue(SeverityModerateStrokeProperty); } set { SetValue(SeverityModerateStrokeProperty, value); } }
		public Brush SeverityMildStroke { get { return (Brush)GetValue(SeverityMildStrokeProperty); } set { SetValue(SeverityMildStrokeProperty, value); } }
		public double SeverityProfoundOpacity { get { return (double)GetValue(SeverityProfoundOpacityProperty); } set { SetValue(SeverityProfoundOpacityProperty, value); } }
		public double SeveritySevereOpacity { get { return (double)GetValue(SeveritySevereOpacityProperty); } set { SetValue(SeveritySevereOpacityProperty, value); } }
		public double SeverityModerateOpacity { get { return (double)GetValue(SeverityModerateOpacityProperty); } set { SetValue(SeverityModerateOpacityProperty, value); } }
		public double SeverityMildOpacity { get { return (double)GetValue(SeverityMildOpacityProperty); } set { SetValue(SeverityMildOpacityProperty, value); } }
		public string SeverityProfoundText { get { return (string)GetValue(SeverityProfoundTextProperty); } set { SetValue(SeverityProfoundTextProperty, value); } }
		public string SeveritySevereText { get { return (string)GetValue(SeveritySevereTextProperty); } set { SetValue(SeveritySevereTextProperty, value); } }
		public string SeverityModerateText { get { return (string)GetValue(SeverityModerateTextProperty); } set { SetValue(SeverityModerateTextProperty, value); } }
		public string SeverityMildText { get { return (string)GetValue(SeverityMildTextProperty); } set { SetValue(SeverityMildTextProperty, value); } }
		public Brush SeverityTextStroke { get { return (Brush)GetValue(SeverityTextStrokeProperty); } set { SetValue(SeverityTextStrokeProperty, value); } }
		public bool DisplaySeverityOfLossAsLine { get { return (bool)GetValue(DisplaySeverityOfLossAsLineProperty); } set { SetValue(DisplaySeverityOfLossAsLineProperty, value); } }

		#endregion

		public override void Draw(ChartCtrlProperties props)
		{
			// A zero-width chart returns before clearing, so the previous bands stay.
			if (props.MainChartWidth == 0)
			{
				return;
			}

			// Clearing before OkayToDraw means a refused draw leaves the canvas empty.
			this.Children.Clear();

			if (!OkayToDraw())
			{
				return;
			}

			// Band edges as Y positions: mild spans 25 to 40 dB, moderate 40 to 70, severe 70 to
			// 90, and profound 90 to the axis end.
			double mildTop = ChartMathLib.ConvertdBToY(FamiliarSoundsConstants.MildTopBorder, props);
			double mildBottom = ChartMathLib.ConvertdBToY(FamiliarSoundsConstants.MildModerateBorder, props);
			double moderateBottom = ChartMathLib.ConvertdBToY(FamiliarSoundsConstants.ModerateSevereBorder,  props);
			double severeBottom = ChartMathLib.ConvertdBToY(FamiliarSoundsConstants.SevereProfoundBorder, props);
			double profoundBottom;
			// The profound band runs to whichever axis end has the larger dB value, shifted by
			// DecibelIndent; with Top at -10 and Bottom at 120 it ends at the Y for 120 plus the
			// indent.
			if (props.YAxis_Bottom_dB > props.YAxis_Top_dB)
			{
				profoundBottom = ChartMathLib.ConvertdBToY(props.YAxis_Bottom_dB, props) + props.DecibelIndent;
			}
			else
			{
				profoundBottom = ChartMathLib.ConvertdBToY(props.YAxis_Top_dB, props) + props.DecibelIndent;
			}

			if (DisplaySeverityOfLossAsLine)
			{
				// Each call gets one band's two edges; AddSeverityLine puts its panel at the
				// smaller of the two Y values, so the line sits near that edge rather than
				// spanning the band.
				AddSeverityLine(mildTop, mildBottom, SeverityMildOpacity, SeverityMildStroke, SeverityMildText, props);
				AddSeverityLine(mildBottom, moderateBottom, SeverityModerateOpacity, SeverityModerateStroke, SeverityModerateText, props);
				AddSeverityLine(moderateBottom, severeBottom, SeveritySevereOpacity, SeveritySevereStroke, SeveritySevereText, props);
				AddSeverityLine(severeBottom, profoundBottom, SeverityProfoundOpacity, SeverityProfoundStroke, SeverityProfoundText, props);
			}
			else
			{
				// Each rectangle spans from one border's Y to the next, so adjacent bands meet
				// without gaps.
				AddSeverityRectangle(mildTop, mildBottom, SeverityMildOpacity, SeverityMildStroke, SeverityMildText, props);
				AddSeverityRectangle(mildBottom, moderateBottom, SeverityModerateOpacity, SeverityModerateStroke, SeverityModerateText, props);
				AddSeverityRectangle(moderateBottom, severeBottom, SeveritySevereOpacity, SeveritySevereStroke, SeveritySevereText, props);
				AddSeverityRectangle(severeBottom, profoundBottom, SeverityProfoundOpacity, SeverityProfoundStroke, SeverityProfoundText, props); 
			}
		}

		#region Private Methods

		private void AddSeverityRectangle(double top, double bottom, double opacity, Brush fill, string text, ChartCtrlProperties props)
		{
			// The rectangle is added before its label so that the text is drawn over the fill.
			Rectangle rect = CreateRectangle(top, bottom, opacity, fill, props.MainChartWidth);
			TextBlock theText = CreateTextBlock(text);
			this.Children.Add(rect);
			this.Children.Add(theText);
			SetTopLeftOnCanvas(top, bottom, props, rect, theText);
		}

		private void AddSeverityLine(double top, double bottom, double opacity, Brush fill, string text, ChartCtrlProperties props)
		{
			// A horizontal StackPanel puts the line to the right of the text, so the line starts
			// after the label's width.
			StackPanel stack = new StackPanel(){ Orientation = System.Windows.Controls.Orientation.Horizontal };
			stack.Children.Add(CreateTextBlock(text));
			stack.Children.Add(CreateDashedLine(props.MainChartWidth));
			this.Children.Add(stack);
			SetTopLeftOnCanvas(top, bottom, props, stack);
		}

		/// <summary>
		/// Uses the smaller Y as the top edge, which fits either axis direction; with top 150 and
		/// bottom 100 both elements go to 100. The rectangle starts at the left edge, and its label
		/// sits half of FrequencyIndent in.
		/// </summary>
		private void SetTopLeftOnCanvas(double top, double bottom, ChartCtrlProperties props, System.Windows.Shapes.Shape shape, TextBlock theText)
		{
			if (top < bottom)
			{
				Canvas.SetTop(shape, top);
				Canvas.SetTop(theText, top);
			}
			else
			{
				Canvas.SetTop(shape, bottom);
				Canvas.SetTop(theText, bottom);
			}
			Canvas.SetLeft(shape, 0);
			Canvas.SetLeft(theText, (props.FrequencyIndent / 2));
		}

		/// <summary>
		/// Same vertical rule as above; the panel ends up at half of FrequencyIndent from the left,
		/// because the later SetLeft call overrides the first.
		/// </summary>
		private void SetTopLeftOnCanvas(double top, double bottom, ChartCtrlProperties props, Panel panel)
		{
			if (top < bottom)
			{
				Canvas.SetTop(panel, top);
			}
			else
			{
				Canvas.SetTop(panel, bottom);
			}
			Canvas.SetLeft(panel, 0);
			Canvas.SetLeft(panel, (props.FrequencyIndent / 2));
		}

		private TextBlock CreateTextBlock(string text)
		{
			TextBlock theText = new TextBlock();
			theText.Text = text;
			// A transparent background lets the band's fill show behind the text.
			theText.Background = Brushes.Transparent;
			theText.Foreground = SeverityTextStroke;
			return theText;
		}

		private Rectangle CreateRectangle(double top, double bottom, double opacity, Brush fill, double width)
		{
			// Math.Abs makes the height independent of which edge is larger, matching the
			// smaller-Y placement: edges 100 and 150 give a rectangle 50 high at Top 100.
			Rectangle rect = new Rectangle()
			{
				Height = Math.Abs(top - bottom),
				Width = width,
				Fill = fill,
				Opacity = opacity
			};
			return rect;
		}

		private Line CreateDashedLine(double width)
		{
			Line theDash = new Line();
			// The line runs horizontally from X 0 to the given width, its colour here is black
			// whatever the band brush, and VerticalAlignment centres it against the label in the
			// panel.
			theDash.Stroke = Brushes.Black;
			theDash.VerticalAlignment = System.Windows.VerticalAlignment.Center;
			theDash.Margin = new Thickness(3);
			theDash.Y1 = 0;
			theDash.Y2 = 0;
			theDash.X1 = 0;
			theDash.X2 = width;
			// Dash lengths scale with StrokeThickness, so the pattern is a dash 10 long, a gap of
			// 3, a dot 3 long and a gap of 3, repeated.
			DoubleCollection collection = new DoubleCollection();
			collection.Add(10);
			collection.Add(3);
			collection.Add(3);
			collection.Add(3);
			theDash.StrokeDashArray = collection;
			return theDash;
		}

		#endregion
	}
}
