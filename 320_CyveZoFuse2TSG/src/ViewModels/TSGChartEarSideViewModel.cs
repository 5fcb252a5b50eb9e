/*
 * Builds the chart curves for one ear: the current program's TSG output curve plus the patient's
 * air-conduction audiogram, in dB SPL or dB HL. InitializeCurves reads the program and decides
 * whether the side has a device. It picks the SPL and HL output curves, adjusting them when
 * extended bandwidth is defeatured, and then DisplayCurves fills TSGCurves according to IsDbSPL.
 * EarSide must be set before Initialize, because every handler lookup is keyed on it. Changing
 * IsDbSPL redraws from the stored curves without reading the program again.
 */
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.Fuse2.FittingFrameWorkAPI.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.Fuse2.UICommon;
using CyveZo.Fuse3.Dialogs.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Shared.Common;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Curves;
using CyveZo.Fuse3.DomainSupport;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace CyveZo.Fuse2.TSG.ViewModels
{
    public class TSGChartEarSideViewModel : BaseViewModel
    {
        #region String Constants

        /// <summary>
        /// Registered with AddStrings in the constructor so that GetString can resolve these IDs.
        /// </summary>
        internal static class RunTimeStringIDs
        {
            public const string FrequencyTitle = "2836";
            public const string DbText = "3801";
            public const string DbSplText = "3802";
            public const string NoData = "3385";
        }
        #endregion
        #region Data Members

        private readonly IFittingAPIProgramsHandler _ProgramsHandler;
        private readonly IFittingAPISessionPropertiesHandler _SessionHandler;
        private readonly IFittingAPIFeaturesHandler _FittingApiFeaturesHandler;
        private readonly IFittingAPICrosBiCrosHandler _CrosBiCrosHandler;
        private DomainCurve _DbCurveSPL;
        private DomainCurve _DbCurveHL;
        /// <summary>
        /// Intensities forced onto the highest assigned frequency of a defeatured SPL or HL curve,
        /// respectively.
        /// </summary>
        private readonly double _SPLIntensity = -5;
        private readonly double _HLIntensity = -10;
        private ObservableCollection<ICurve> _TSGCurves;
        private bool _IsDbSPL = true;
        private bool _IsNaturalSoundsOff = true;
        private IAudiogramCurve _PatientAudiogram;
        /// <summary>
        /// Working copy that the chart shows. It is refilled from PatientAudiogram on each display
        /// and converted in SPL mode.
        /// </summary>
        private IAudiogramCurve _Audiogram;

        #endregion

        #region Properties

        public EarSide EarSide { get; set; }
        
        /// <summary>
        /// Axis label is DbSplText when IsDbSPL is true, otherwise DbText. The IsDbSPL setter
        /// raises its change.
        /// </summary>
        public string DecibleTitle => GetString(IsDbSPL ? RunTimeStringIDs.DbSplText : RunTimeStringIDs.DbText).StringValue;


        public bool IsDbSPL
        {
            get { return _IsDbSPL; }
            set
            {
                // Every assignment redraws the chart, even when the value is unchanged.
                SetProperty(ref _IsDbSPL, value);
                RaisePropertyChanged(nameof(DecibleTitle));
                DisplayCurves();
            }
        }

        public bool IsNaturalSoundsOff
        {
            get { return _IsNaturalSoundsOff; }
            set
            {
                SetProperty(ref _IsNaturalSoundsOff, value); 
            }
        }
        

        public ObservableCollection<ICurve> TSGCurves
        {
            get
            {
                _TSGCurves ??= new ObservableCollection<ICurve>();
                return _TSGCurves;
            }
        }

        /// <summary>
        /// Picks the right or left session audiogram by EarSide and keeps the first non-null
        /// air-conduction curve for the life of this instance. A null result is looked up again on
        /// the next read.
        /// </summary>
        private IAudiogramCurve PatientAudiogram
        {
            get
            {
                var earAudio = EarSide == EarSide.Right ? _SessionHandler.RightAudiogram : _SessionHandler.LeftAudiogram;
                return _PatientAudiogram ??= earAudio?.AirConduction;
            }
        }

        private IAudiogramCurve Audiogram => _Audiogram ??= new AudiogramCurve(AudiogramCurveType.AirConduction);

        private bool _IsDeviceAvailable;
        public bool IsDeviceAvailable 
        {
            get { return _IsDeviceAvailable; } 
            set { SetProperty(ref _IsDeviceAvailable, value); }
        }

        #endregion

        #region Constructor

        public TSGChartEarSideViewModel(IFittingAPIProgramsHandler ifapHandler, 
            IFittingAPISessionPropertiesHandler sessionHandler, 
            IFittingAPIFeaturesHandler fittingApiFeaturesHandler, 
            IStringServiceManager stringService,
            IFittingAPICrosBiCrosHandler crosBiCrosHandler) : base(stringService)
        {
            _ProgramsHandler = ifapHandler;
            _SessionHandler = sessionHandler;
            _FittingApiFeaturesHandler = fittingApiFeaturesHandler;
            _CrosBiCrosHandler = crosBiCrosHandler;
            AddStrings(typeof(RunTimeStringIDs));
        }

        #endregion

        #region Methods

        #region Overridden Methods

        public override void Initialize()
        {
            base.Initialize();
            InitializeCurves();
        }

        #endregion

        /// <summary>
        /// Runs on Initialize and when TSGChartViewModel sees the program, TSG output or fitting
        /// type change. If there is no current program, or the fitting type restricts this side,
        /// IsDeviceAvailable becomes false and the chart is emptied.
        /// </summary>
        public void InitializeCurves()
        {
            var program = CurrentProgram();
            if (program == null)
            {
                ClearCurves();
            }

            IsDeviceAvailable = program != null && !_SessionHandler.IsSideRestrictedByFittingType(EarSide);

            if (!IsDeviceAvailable)
            {
                ClearCurves();
                return;
            }
            var isTSGAndBandWidthDefeatured = IsTsgOnAndBandwidthDefeatured();

            // Both curves are taken now, so switching units later needs no new program read. A
            // defeatured curve is the object returned by the program property, modified in place.
            _DbCurveSPL = isTSGAndBandWidthDefeatured ? GetDefeaturedCurve(program?.TsgOutPutCurveInDBSPL, true) :  program?.TsgOutPutCurveInDBSPL;
            _DbCurveHL = isTSGAndBandWidthDefeatured ? GetDefeaturedCurve(program?.TsgOutputCurveInHL, false) : program?.TsgOutputCurveInHL;
            
            DisplayCurves();
        }

        private bool IsCrosFittingTxSide()
        {
            return _SessionHandler.FittingType == FittingTypes.CROS &&
                               _CrosBiCrosHandler.TxSide == EarSide;
        }

        /// <summary>
        /// Sets Intensity on every point at the highest assigned frequency, then calls Prepare and
        /// returns the same object. For example, if the top frequency is 8000, points at 8000 get
        /// -5 on an SPL curve or -10 on an HL curve. Returns null when points or assigned
        /// frequencies are missing.
        /// </summary>
        private DomainCurve GetDefeaturedCurve(DomainCurve defeaturedCurve, bool isSPLCurve)
        {
            if (defeaturedCurve?.CurvePoints == null || defeaturedCurve?.AssignedFrequencies == null)
            {
                return null;
            }

            var highestFreq = defeaturedCurve.AssignedFrequencies.Max();
            var defeaturedIntensity = isSPLCurve ? _SPLIntensity : _HLIntensity;

            foreach (var c in defeaturedCurve.CurvePoints)
            {
                if (c.Frequency == highestFreq)
                {
                    c.Intensity = defeaturedIntensity;
                }
            }
            defeaturedCurve.Prepare();
            return defeaturedCurve;
        }

        /// <summary>
        /// True only when TSG is enabled and this side's active product reports extended bandwidth
        /// as defeatured. A missing product or store counts as not defeatured.
        /// </summary>
        private bool IsTsgOnAndBandwidthDefeatured()
        {
            var activeProduct = EarSide == EarSide.Right ? _SessionHandler.RightActiveProduct : _SessionHandler.LeftActiveProduct;

            return IsTSGEnabled() && (activeProduct?.ProductStore?.IsExtendedBandwidthDefeatured ?? false);
        }

        /// <summary>
        /// Empties the shown collection and the working audiogram's points. The cached patient
        /// audiogram is kept.
        /// </summary>
        public void ClearCurves()
        {
            TSGCurves?.Clear();
            Audiogram?.CurvePoints?.Clear();
        }

        private IUIProgram CurrentProgram()
        {
            return _ProgramsHandler.GetCurrentUIProgram(EarSide);
        }

        /// <summary>
        /// Reads the per-program TSG.Enabled feature for this side. No program, no features handler
        /// or a null value all give false, and IsDeviceAvailable is updated as a side effect.
        /// </summary>
        private bool IsTSGEnabled()
        {
            var program = CurrentProgram();
            IsDeviceAvailable = program != null;
            return IsDeviceAvailable && (bool)(_FittingApiFeaturesHandler?.GetProgramFeatureValue(EarSide, program.ProgramIndex, "TSG.Enabled") ?? false);
        }

        /// <summary>
        /// Always starts from an empty chart. A side without a device, or the CROS transmitter
        /// side, stays empty.
        /// </summary>
        private void DisplayCurves()
        {
            ClearCurves();
            if (!IsDeviceAvailable || IsCrosFittingTxSide()) return;

            Audiogram.CopyValues(PatientAudiogram);
            var tsgEnabled= IsTSGEnabled();
            // In SPL mode the SPL output curve is paired with the audiogram converted point by
            // point from dB HL to dB SPL. In HL mode the HL curve is paired with the audiogram
            // unchanged. The output curve is added only when TSG is enabled.
            if (IsDbSPL)
            {
                if (tsgEnabled)
                {
                    TSGCurves.Add(_DbCurveSPL);
                }
                //modify the audiogram curve intensity as far as dB SPL
                Audiogram.CurvePoints.ToList().ForEach(p =>
                {
                    p.Intensity = Audiogram2SplConvertor.DbHL2DbSPL(p.Frequency, p.Intensity, true);
                });
            }
            else
            {
                if (tsgEnabled)
                {
                    TSGCurves.Add(_DbCurveHL);
                }
            }
            
            // The audiogram is added in both modes, always after any output curve.
            TSGCurves.Add(Audiogram);
        }

        #endregion
    }
}
