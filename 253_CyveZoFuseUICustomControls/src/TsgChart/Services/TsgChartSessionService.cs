using System;
using System.ComponentModel;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceAccessLayer;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.DomainSupport.SessionServices;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.UI.CustomControls.TsgChart.BusinessLogic;
using CyveZo.Fuse.UI.CustomControls.TsgChart.Interfaces;

namespace CyveZo.Fuse.UI.CustomControls.TsgChart.Services
{
    /// <summary>
    /// One ear's TSG curve for the chart: the current program's TSG output curve (dB SPL), over the
    /// instrument program's Ratatosk output-curve property, followed as the program changes it and
    /// as the ear's current program changes.
    /// </summary>
    public class TsgChartSessionService : ITsgChartSessionService
    {
        private ISession _Session;
        private readonly EarSide _Ear;
        private CurrentProgramFeaturesService _FeaturesService;
        private RatatoskPropertyModeler _Model;
        private Program _Program;

        public TsgChartSessionService(ISession session, EarSide ear)
        {
            if (session == null)
            {
                throw new ArgumentNullException("session");
            }

            _Session = session;
            _Ear = ear;
            _FeaturesService = new CurrentProgramFeaturesService(session, ear, OnAllFeaturesChanged);
        }

        public event PropertyChangedEventHandler AllFeaturesChanged;

        public Action AllFeaturesChangedCallback { get; set; }

        /// <summary>
        /// The model of the current program's TSG curve; null when the ear has no program or its
        /// instrument program no TSG output curve.
        /// </summary>
        public RatatoskPropertyModeler GetTsgAudiogramModel()
        {
            ActiveProduct product = _Session == null ? null : _Session.GetActiveProduct(_Ear);
            Program program = product == null ? null : product.CurrentProgram;
            FrameWorkController.FrameWorkController controller = product == null ? null : product.FrameWorkController as FrameWorkController.FrameWorkController;
            IRatatoskProgram instrumentProgram = program == null || controller == null ? null : controller.GetProgramObject(_Ear, program.ProgramIndex);
            IRatatoskProperty outputCurve = instrumentProgram == null ? null : instrumentProgram.GetPropertyObject(FeatureIDs.TsgOutputCurve);
            if (outputCurve == null)
            {
                return null;
            }

            _Model = new RatatoskPropertyModeler(outputCurve);
            FollowProgram(program);
            return _Model;
        }

        private void FollowProgram(Program program)
        {
            if (_Program != null)
            {
                _Program.PropertyChanged -= Program_PropertyChanged;
            }

            _Program = program;
            if (_Program != null)
            {
                _Program.PropertyChanged += Program_PropertyChanged;
            }

            if (_Model != null)
            {
                _Model.SetSysCurve(_Program == null ? null : _Program.TsgOutPutCurveInDBSPL);
            }
        }

        private void Program_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TsgOutPutCurveInDBSPL" && _Model != null)
            {
                _Model.SetSysCurve(_Program.TsgOutPutCurveInDBSPL);
            }
        }

        private void OnAllFeaturesChanged()
        {
            ActiveProduct product = _Session == null ? null : _Session.GetActiveProduct(_Ear);
            FollowProgram(product == null ? null : product.CurrentProgram);

            if (AllFeaturesChanged != null)
            {
                AllFeaturesChanged(this, new PropertyChangedEventArgs("All"));
            }
            if (AllFeaturesChangedCallback != null)
            {
                AllFeaturesChangedCallback();
            }
        }

        public void Dispose()
        {
            FollowProgram(null);
            if (_FeaturesService != null)
            {
                _FeaturesService.Dispose();
                _FeaturesService = null;
            }
            _Model = null;
            _Session = null;
            AllFeaturesChanged = null;
            AllFeaturesChangedCallback = null;
        }
    }
}
