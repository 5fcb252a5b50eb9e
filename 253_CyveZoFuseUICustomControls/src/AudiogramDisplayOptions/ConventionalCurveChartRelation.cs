using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport.Interfaces;
using CyveZo.Fuse.UI.CustomControls.Interfaces;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.CustomControls.AudiogramDisplayOptions
{
    /// <summary>
    /// CurveChartRelation subclass for the conventional audiogram (its air conduction curve).
    /// </summary>
    public class ConventionalCurveChartRelation : CurveChartRelation
    {
        public ConventionalCurveChartRelation(IAudiogram audiogram, IAudiogramCtrl chart) : base(audiogram, chart)
        {
            GetCurveFromAudiogram(Audiogram);
        }

        public override CurveChartRelation CopyForChart(IAudiogramCtrl chart)
        {
            VerifyOrThrow(chart);
            return new ConventionalCurveChartRelation(Audiogram, chart);
        }

        protected override void GetCurveFromAudiogram(IAudiogram audiogram)
        {
            VerifyOrThrow(audiogram);

            SysCurve curve = audiogram.GetConventionalACCurve();
            if (curve != null && curve.AssignedFrequencies != null && curve.AssignedFrequencies.Count > 0)
            {
                ChartCurve = new UICurve(curve, audiogram.EarSide);
            }
        }
    }
}
