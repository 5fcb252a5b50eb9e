using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace CyveZo.Fuse.UI.CustomChartBase
{
	/// <summary>
	/// Shades the speech area: a closed polygon between 250 and 6000 Hz, from 10 to 50 dB.
	/// </summary>
	public class SpeechBanana : ChartBaseCanvas
	{
		public static readonly DependencyProperty BananaFillProperty = DependencyProperty.Register("BananaFill", typeof(Brush), typeof(SpeechBanana), new UIPropertyMetadata(Brushes.LightSlateGray));
		public static readonly DependencyProperty BananaOpacityProperty = DependencyProperty.Register("BananaOpacity", typeof(double), typeof(SpeechBanana), new UIPropertyMetadata(0.5));

		public Brush BananaFill { get { return (Brush)GetValue(BananaFillProperty); } set { SetValue(BananaFillProperty, value); } }
		public double BananaOpacity { get { return (double)GetValue(BananaOpacityProperty); } set { SetValue(BananaOpacityProperty, value); } }

		private Polygon theBanana;

		public override void Draw(ChartCtrlProperties props)
		{
			if (props.MainChartWidth == 0)
			{
				return;
			}

			this.Children.Clear();

			if (!OkayToDraw())
			{
				return;
			}

			BuildBanana(props);
			this.Children.Add(theBanana);
		}

		private void BuildBanana(ChartCtrlProperties props)
		{
			theBanana = new Polygon();

			// set Left and Right (X)
			double leftbottom = ChartMathLib.ConvertHzToX(250, props); // (250Hz) Bottom left
			double lefttop = ChartMathLib.ConvertHzToX(500, props); // (500Hz) Top left
			double righttop = ChartMathLib.ConvertHzToX(3500, props); // (3500Hz) Top right
			double rightbottom = ChartMathLib.ConvertHzToX(6000, props); // (6000Hz) Bottom right

			// set Top and Bottom (Y)
			double top = ChartMathLib.ConvertdBToY(10, props); // 10db
			double topBottom = ChartMathLib.ConvertdBToY(20, props); // 20db
			double bottomTop = ChartMathLib.ConvertdBToY(40, props); // 40db
			double bottom = ChartMathLib.ConvertdBToY(50, props); // 50db

			// (250Hz) Bottom left
			AddPoint(leftbottom, top);

			// (500Hz) Top left
			AddPoint(lefttop, topBottom);

			// (3500Hz) Top right
			AddPoint(righttop, topBottom);

			// (6000Hz) Bottom right
			AddPoint(rightbottom, top);

			// (6000Hz) Bottom right
			AddPoint(rightbottom, bottomTop);

			// (3500Hz) Top right
			AddPoint(righttop, bottom);

			// (500Hz) Top left
			AddPoint(lefttop, bottom);

			// (250Hz) Bottom left
			AddPoint(leftbottom, bottomTop);

			// (250Hz) Bottom left
			AddPoint(leftbottom, top);

			ColorBanana();
		}

		/// <summary>
		/// The parameters are already screen X and Y, despite their names.
		/// </summary>
		private void AddPoint(double Hz, double dB)
		{
			Point newPointX = new Point(Hz, dB);
			theBanana.Points.Add(newPointX);
		}

		private void ColorBanana()
		{
			// The brush is cloned so that setting its opacity never changes the shared BananaFill
			// brush, which is frozen when it is a Brushes member.
			Brush fill = BananaFill.Clone();
			fill.Opacity = BananaOpacity;
			theBanana.Fill = fill;

			Brush stroke = BananaFill.Clone();
			// The stroke is 0.05 more opaque than the fill so the edge stands out, for example
			// 0.55 against the default 0.5.
			stroke.Opacity = BananaOpacity + 0.05;
			theBanana.Stroke = stroke;
		}

	}
}
