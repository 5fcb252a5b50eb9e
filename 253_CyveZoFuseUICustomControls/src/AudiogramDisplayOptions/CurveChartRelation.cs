using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainSupport.Interfaces;
using CyveZo.Fuse.UI.CustomControls.Interfaces;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.CustomControls.AudiogramDisplayOptions
{
    /// <summary>
    /// Relates one audiogram's curve to one audiogram chart: the subclass picks the curve
    /// (GetCurveFromAudiogram, called from its constructor), SetDisplay puts it on the chart or
    /// takes it off.
    /// </summary>
    public abstract class CurveChartRelation
    {
        private bool _IsDisplayed;

        protected CurveChartRelation(IAudiogram audiogram, IAudiogramCtrl chart)
        {
            VerifyOrThrow(audiogram);
            VerifyOrThrow(chart);

            Audiogram = audiogram;
            Chart = chart;
        }

        protected IAudiogram Audiogram { get; private set; }

        protected IAudiogramCtrl Chart { get; private set; }

        /// <summary>
        /// The curve drawn on the chart; null when the audiogram has none of this type.
        /// </summary>
        protected UICurve ChartCurve { get; set; }

        public string ChartName
        {
            get { return Chart.Name; }
        }

        public EarSide AudiogramEarSide
        {
            get { return Audiogram.EarSide; }
        }

        public abstract CurveChartRelation CopyForChart(IAudiogramCtrl chart);

        protected abstract void GetCurveFromAudiogram(IAudiogram audiogram);

        public bool DoesCurveExist()
        {
            return ChartCurve != null;
        }

        /// <summary>
        /// Adds the curve to the chart once when shown, removes it when hidden.
        /// </summary>
        public void SetDisplay(bool display)
        {
            if (ChartCurve == null || display == _IsDisplayed)
                return;

            if (display)
                Chart.Add(ChartCurve);
            else
                Chart.Remove(ChartCurve.Type, ChartCurve.SoundInputLevel);
            _IsDisplayed = display;
        }

        protected static void VerifyOrThrow<T>(T arg) where T : class
        {
            if (arg == null)
            {
                throw new ArgumentNullException("arg", "Invalid null argument in CurveChartRelation");
            }
        }
    }
}
