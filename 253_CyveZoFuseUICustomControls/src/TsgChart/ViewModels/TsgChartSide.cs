using System;
using CyveZo.Fuse.Domain.DomainSupport.SessionServices.Interfaces;
using CyveZo.Fuse.DomainSupport.Interfaces;
using CyveZo.Fuse.UI.CustomControls.Interfaces;
using CyveZo.Fuse.UI.CustomControls.TsgChart.BusinessLogic;
using CyveZo.Fuse.UI.CustomControls.TsgChart.Interfaces;

namespace CyveZo.Fuse.UI.CustomControls.TsgChart.ViewModels
{
    /// <summary>
    /// One ear of the TSG chart: the program's TSG curve and the ear's audiogram drawn on the ear's
    /// chart by the builder of the current scale (dB SPL or HL), redrawn when either changes; a
    /// side without a builder draws nothing.
    /// </summary>
    public class TsgChartSide : IDisposable
    {
        private ITsgChartSessionService _SessionService;
        private IAudiogramsService _AudiogramsService;
        private AudiogramBuilder _Builder;
        private RatatoskPropertyModeler _TsgModel;
        private TsgChartViewModel.CurveViews _CurveView = TsgChartViewModel.CurveViews.DbSpl;

        public TsgChartSide(ITsgChartSessionService sessionService, IAudiogramsService audiogramsService, AudiogramBuilder builder)
        {
            if (sessionService == null || audiogramsService == null)
            {
                throw new ArgumentNullException("Constructor arguments to TsgChartSide cannot be null.");
            }

            _SessionService = sessionService;
            _AudiogramsService = audiogramsService;
            _Builder = builder;
            ShouldDraw = true;

            _TsgModel = _SessionService.GetTsgAudiogramModel();
            if (_TsgModel != null)
                _TsgModel.PropertyChangedHandler = RefreshAudiogram;
            _SessionService.AllFeaturesChangedCallback = RefreshTsgModel;
            _AudiogramsService.AudiogramChangedCallback = RefreshAudiogram;
        }

        /// <summary>
        /// While false, changes are not drawn.
        /// </summary>
        public bool ShouldDraw { get; set; }

        public IAudiogramCtrl Audiogram
        {
            get { return _Builder == null ? null : _Builder.Control; }
        }

        /// <summary>
        /// A new scale takes a builder of that scale over the same chart (none without a chart);
        /// the caller redraws.
        /// </summary>
        public TsgChartViewModel.CurveViews CurveView
        {
            get { return _CurveView; }
            set
            {
                if (value == _CurveView)
                    return;

                _CurveView = value;
                if (_Builder != null)
                    _Builder = value == TsgChartViewModel.CurveViews.Hl
                    ? (AudiogramBuilder)new HlAudiogramBuilder(_Builder)
                    : new DbSplAudiogramBuilder(_Builder);
            }
        }

        /// <summary>
        /// Draws the TSG curve and the audiogram's air conduction curve on the chart.
        /// </summary>
        public void RefreshAudiogram()
        {
            if (!ShouldDraw || _Builder == null)
                return;

            IAudiogram audiogram = _AudiogramsService.GetAudiogram();
            _Builder.TsgCurve = _TsgModel == null ? null : _TsgModel.Curve;
            _Builder.HlCurve = audiogram == null ? null : audiogram.GetConventionalACCurve();
            _Builder.BuildAudiogram();
        }

        private void RefreshTsgModel()
        {
            if (_TsgModel != null)
                _TsgModel.RefreshListeners();
        }

        public void Dispose()
        {
            if (_TsgModel != null)
            {
                _TsgModel.Dispose();
                _TsgModel = null;
            }
            if (_SessionService != null)
            {
                _SessionService.Dispose();
                _SessionService = null;
            }
            if (_AudiogramsService != null)
            {
                _AudiogramsService.Dispose();
                _AudiogramsService = null;
            }
            if (_Builder != null)
            {
                _Builder.Dispose();
                _Builder = null;
            }
        }
    }
}
