/*
 * Builds the curves shown on a counseling audiogram chart and hands them to the chart one ear at a
 * time. Curves are collected per ear in a dictionary. ResetCurves rebuilds that dictionary with
 * empty left and right lists. Setting CounselingAudiogram or calling the Display methods adds to
 * those lists, and RenderToUI passes the current Side's list to the chart. ResetCurves has to run
 * first, because the dictionary starts empty and every add or render looks up an ear key.
 */
using System.Collections.Generic;
using CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Interfaces;
using CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Models;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.CustomChartBase;
using System.Windows;

namespace CyveZo.Fuse.UI.CustomControls.CounselingHLSim.Services
{
    public class AudiogramControlService : IAudiogramControl, IBaseAudiogramUIService, System.IDisposable
    {
        public CounselingAudiogram CounselingAudiogram
        {
            get { return _CounselingAudiogram; }
            set { ChangeCounselingAudiogram(value); }
        }
        private AudiogramCtrl _AudiogramChart;
        /// <summary>
        /// Opacity for the chart's hearing-area fill, applied once in the constructor.
        /// </summary>
        private double HEARING_AREA_OPACITY = 0.4;

        private CounselingAudiogram _CounselingAudiogram;
        private Dictionary<EarSide, List<UICurve>> _UICurves = new Dictionary<EarSide, List<UICurve>>();

        public EarSide Side { get; set; }

        public AudiogramControlService(AudiogramCtrl audiogramChart)
        {
            if (audiogramChart == null)
                throw new System.ArgumentNullException("Audiogram chart is null");

            _AudiogramChart = audiogramChart;
            _AudiogramChart.DisplayHearingAreaCurve = true;
            _AudiogramChart.HearingAreaOpacity = HEARING_AREA_OPACITY;
        }

        /// <summary>
        /// Only LEFT_EAR or RIGHT_EAR contribute curves; for NO_EARS or BOTH_EARS an empty list is
        /// passed to the chart.
        /// </summary>
        public void RenderToUI()
        {
            List<UICurve> curves = new List<UICurve>();
            if (Side == EarSide.LEFT_EAR)
                curves.AddRange(_UICurves[EarSide.LEFT_EAR]);

            if (Side == EarSide.RIGHT_EAR)
                curves.AddRange(_UICurves[EarSide.RIGHT_EAR]);

            _AudiogramChart.SetCurves(curves);
        }

        /// <summary>
        /// The curve goes into the current Side's list with that ear's default LDL stroke and
        /// appears only after RenderToUI.
        /// </summary>
        public void DisplayLoudnessDiscomfort(SysCurve curve)
        {
            UICurve uICurve = new UICurve(curve, Side);
            uICurve.CurveStroke = ChartSymbols.GetDefaultCurveStroke(CurveTypes.LDL, InputLevels.Undefined, Side);
            _UICurves[Side].Add(uICurve);
        }

        public void DisplayBoneConduction(SysCurve curve)
        {
            UICurve uICurve = new UICurve(curve, Side);
            uICurve.CurveStroke = ChartSymbols.GetDefaultCurveStroke(CurveTypes.BoneConduction, InputLevels.Undefined, Side);
            _UICurves[Side].Add(uICurve);
        }

        /// <summary>
        /// Clears the chart and recreates both ear lists so that later adds and renders find their
        /// keys.
        /// </summary>
        public void ResetCurves()
        {
            _AudiogramChart.ClearCurves();
            _UICurves.Clear();
            _UICurves.Add(EarSide.LEFT_EAR, new List<UICurve>());
            _UICurves.Add(EarSide.RIGHT_EAR, new List<UICurve>());
        }

        /// <summary>
        /// A null audiogram is ignored and the previous one is kept. The field is stored before the
        /// curves are built because DisplayHearingAreaHighlight, reached through CreateUICurve,
        /// reads it. Curves are appended, not replaced, so ResetCurves is needed to drop an earlier
        /// audiogram's curves.
        /// </summary>
        private void ChangeCounselingAudiogram(CounselingAudiogram counselingAudiogram)
        {
            if (counselingAudiogram == null)
                return;

            _CounselingAudiogram = counselingAudiogram;
            _UICurves[EarSide.LEFT_EAR].Add(CreateUICurve(counselingAudiogram, EarSide.LEFT_EAR));
            _UICurves[EarSide.RIGHT_EAR].Add(CreateUICurve(counselingAudiogram, EarSide.RIGHT_EAR));

        }

        private UICurve CreateUICurve(CounselingAudiogram counselingAudiogram, EarSide side)
        {
            if (counselingAudiogram == null)
                return null;

            UICurve uICurve = new UICurve(counselingAudiogram.Curve, side);
            uICurve.CurveStroke = ChartSymbols.GetDefaultCurveStroke(counselingAudiogram.Curve.Type, InputLevels.Undefined, side);

            DisplayHearingAreaHighlight();

            return uICurve;
        }

        /// <summary>
        /// The highlight is a copy of the audiogram curve retyped as HearingArea and coloured with
        /// the current Side's text colour. It goes into that side's list only, and it is skipped
        /// for NO_EARS or BOTH_EARS.
        /// </summary>
        private void DisplayHearingAreaHighlight()
        {
            if (Side == EarSide.NO_EARS || Side == EarSide.BOTH_EARS)
                return;

            SysCurve sysCurve = _CounselingAudiogram.Curve.Clone();
            sysCurve.Type = CurveTypes.HearingArea;
            _AudiogramChart.HearingAreaCanvasProperties = new ChartCanvasProperties() { Stroke = ChartSymbols.GetDefaultTextColor(Side), Fill = ChartSymbols.GetDefaultTextColor(Side) };
            UICurve uICurve = new UICurve(sysCurve, Side);
            _UICurves[Side].Add(uICurve);

        }
        /// <summary>
        /// After this the dictionary and chart references are null, so any further call on the
        /// service throws.
        /// </summary>
        public void Dispose()
        {
            _UICurves.Clear();
            _UICurves = null;
            _AudiogramChart = null;
        }
    }
}
