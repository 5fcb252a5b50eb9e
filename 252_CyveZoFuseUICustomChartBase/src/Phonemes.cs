/*
 * Draws bold letter labels for speech sounds, each centred on the chart point for a fixed
 * frequency and level. Draw rebuilds all twenty-four labels on each call, after a zero-width check
 * and OkayToDraw.
 */
using System.Windows.Controls;

namespace CyveZo.Fuse.UI.CustomChartBase
{
	public class Phonemes : ChartBaseCanvas
	{
		public override void Draw(ChartCtrlProperties props)
		{
			// A zero-width chart returns before clearing, which leaves the previous labels in
			// place.
			if (props.MainChartWidth == 0)
			{
				return;
			}

			this.Children.Clear();

			if (!OkayToDraw())
			{
				return;
			}

			// The second argument is the frequency in Hz and the third is the level in dB, as
			// passed to ChartMathLib.
			AddPhoneme("f", 4200, 25, props);
			AddPhoneme("th", 5400, 25, props);
			AddPhoneme("s", 5000, 28, props);
			AddPhoneme("p", 1150, 38, props);
			AddPhoneme("k", 2500, 38, props);
			AddPhoneme("v", 310, 30, props);
			AddPhoneme("z", 260, 30, props);
			AddPhoneme("ch", 1300, 45, props);
			AddPhoneme("sh", 1450, 48, props);
			AddPhoneme("i", 520, 40, props);
			AddPhoneme("m", 270, 40, props);
			AddPhoneme("a", 680, 40, props);
			AddPhoneme("o", 520, 45, props);
			AddPhoneme("e", 325, 50, props);
			AddPhoneme("u", 400, 55, props);
			AddPhoneme("j", 210, 40, props);
			AddPhoneme("d", 325, 40, props);
			AddPhoneme("b", 390, 40, props);
			AddPhoneme("n", 325, 42, props);
			AddPhoneme("ng", 310, 45, props);
			AddPhoneme("r", 730, 43, props);
			AddPhoneme("h", 1300, 40, props);
			AddPhoneme("g", 1765, 40, props);
			AddPhoneme("L", 400, 50, props);
		}

		private void AddPhoneme(string sPhoneme, int iFreq, int iIntensity, ChartCtrlProperties props)
		{
			Label theLabel = new Label();
			theLabel.Content = sPhoneme;
			theLabel.FontWeight = System.Windows.FontWeights.Bold;
			double x = ChartMathLib.ConvertHzToX(iFreq, props);
			double y = ChartMathLib.ConvertdBToY(iIntensity, props);

			// Measuring with unlimited space gives the label's natural size before layout, and
			// subtracting half of it centres the label: a 20 by 26 label at (100, 200) lands at
			// Left 90, Top 187.
			theLabel.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
			x = x - (theLabel.DesiredSize.Width / 2);
			y = y - (theLabel.DesiredSize.Height / 2);
			this.Children.Add(theLabel);
			Canvas.SetLeft(theLabel, x);
			Canvas.SetTop(theLabel, y);
		}
	}
}
