/*
 * Links an audiogram's in-situ air-conduction curve to a chart. When that curve exists and has at
 * least one assigned frequency, it is wrapped as a chart curve with a fixed stroke brush.
 */
using System.Windows.Media;

using CyveZo.Fuse.DomainSupport.Interfaces;
using CyveZo.Fuse.UI.CustomControls.Interfaces;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.Common;

namespace CyveZo.Fuse.UI.CustomControls.AudiogramDisplayOptions
{
    /// <summary>
    /// CurveChartRelation subclass for the in-situ audiogram.
    /// </summary>
    public class InSituCurveChartRelation : CurveChartRelation
    {
        /// <summary>
        /// An opaque brush shared by every in-situ relation and used for the curve's stroke.
        /// </summary>
        private static SolidColorBrush _CurveBrush = new SolidColorBrush(Color.FromArgb(255, 216, 108, 0));

        public InSituCurveChartRelation(IAudiogram audiogram, IAudiogramCtrl chart) : base(audiogram, chart)
        {
            GetCurveFromAudiogram(Audiogram);
        }

        public override CurveChartRelation CopyForChart(IAudiogramCtrl chart)
        {
            VerifyOrThrow(chart);
            // Building a new relation re-reads the curve from the same audiogram for the other
            // chart.
            return new InSituCurveChartRelation(Audiogram, chart);
        }
        
        protected override void GetCurveFromAudiogram(IAudiogram audiogram)
        {
            VerifyOrThrow(audiogram);

            SysCurve curve = audiogram.GetInSituACCurve();
            // If the curve is missing or has no assigned frequencies, ChartCurve is not set here.
            if (curve != null && curve.AssignedFrequencies != null && curve.AssignedFrequencies.Count > 0)
            {
                ChartCurve = new UICurve(curve, audiogram.EarSide) {CurveStroke = _CurveBrush};
            }
        }
    }
}
