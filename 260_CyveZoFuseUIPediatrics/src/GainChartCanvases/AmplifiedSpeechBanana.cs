using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using CyveZo.Fuse.UI.CustomChartBase;

namespace CyveZo.Fuse.UI.Pediatrics.GainChartCanvases
{
    /// <summary>
    /// Canvas for the anmplified speech banana
    /// </summary>
    public class AmplifiedSpeechBanana : ChartBaseCanvas
    {
        #region Instance Fields
        private PointCollection _PC;
        private Polygon _AmplifiedSpeechBanana;
        private Brush _FillBrush;
        private double _Opacity = 1.0D;
        #endregion

        #region Constructors
        /// <summary>
        /// Creates the banana canvas from its Hz/dB points, fill brush and opacity
        /// </summary>
        public AmplifiedSpeechBanana(PointCollection points, Brush fillBrush, double Opacity)
        {
            // With null points _PC stays null and BuildBanana will throw on its first call to
            // Draw.
            if (points != null)
            {
                _PC = points;
            }
            _FillBrush = fillBrush;
            _Opacity = Opacity;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Builds the polygon for the banana canvas
        /// </summary>
        private void BuildBanana(ChartCtrlProperties props)
        {
            // A new polygon is built on every draw because the pixel positions depend on the
            // current chart size.
            _AmplifiedSpeechBanana = new Polygon();
            
            foreach (Point p in _PC)
            {
                // _PC holds X as Hz and Y as dB; only this converted copy goes into the polygon,
                // so the source points stay in chart units.
                var shape = new Point {
					X = ChartMathLib.ConvertHzToX(p.X, props),
					Y = ChartMathLib.ConvertdBToY(p.Y, props)
				};
                _AmplifiedSpeechBanana.Points.Add(shape);
            }
            ColorBanana();
        }

        /// <summary>
        /// Adds a Hz/dB point to the banana polygon
        /// </summary>
        /// <param name="Hz"></param>
        /// <param name="dB"></param>
        private void AddPoint(double Hz, double dB)
        {
            Point p = new Point(Hz, dB);
            _AmplifiedSpeechBanana.Points.Add(p);
        }

        /// <summary>
        /// Colors the Amplified Speech banana
        /// </summary>
        private void ColorBanana()
        {
            // Brushes are cloned so that setting Opacity never changes the shared brush passed to
            // the constructor.
            Brush fillBrush = _FillBrush.Clone();
            fillBrush.Opacity = _Opacity;
            _AmplifiedSpeechBanana.Fill = fillBrush;

            Brush strokeBrush = _FillBrush.Clone();
            // The outline is drawn slightly more opaque than the fill, e.g. 0.30 fill gives a 0.35
            // stroke.
            strokeBrush.Opacity = _Opacity + 0.05D;
            _AmplifiedSpeechBanana.Stroke = strokeBrush;
        }
        #endregion

        #region Overridden Methods
        /// <summary>
        /// Draws the amplified speech banana
        /// </summary>
        /// <param name="props"></param>
        public override void Draw(ChartCtrlProperties props)
        {
            // A zero-width chart is skipped before Children.Clear, so the last drawing stays on
            // screen.
            if (props.MainChartWidth == 0D)
            {
                return;
            }

            // clear object and constructor draw based on current chart size
            Children.Clear();
            if (!OkayToDraw())
            {
                return;
            }
            BuildBanana(props);

            // add the banana to the canvas
            Children.Add(_AmplifiedSpeechBanana);
        }
        #endregion
    }
}
