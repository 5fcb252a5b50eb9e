/*
 * Declares the contract of an audiogram chart control, so callers can configure and drive it
 * without depending on how it is drawn. Most members are read-write appearance settings, such as
 * brushes, opacities, margins and label texts, along with Display switches that turn chart layers
 * on or off. The frequency and intensity bounds and the chart margin are read-only. Curves are
 * supplied through Add or SetCurves, either as SysCurve values paired with an EarSide or as
 * UICurve values, and are looked up or removed by a CurveTypes and InputLevels pair. A separate
 * editable input curve is changed point by point, and events report its changes and clicks on
 * familiar-sound images.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.CustomChartBase;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.CustomControls.Interfaces
{
    public interface IAudiogramCtrl
    {
        // ************** PROPERTIES ***************************************************

        Brush BananaFillColor { get; set; }
        double BananaOpacity { get; set; }
        Brush ChartBackground { get; set; }
        Brush ChartBorderColor { get; set; }
        double ChartBorderThickness { get; set; }
        GridLength ChartDownRowMargin { get; set; }
        GridLength ChartLeftColumnMargin { get; set; }
        Brush ChartLinesColor { get; set; }
        double ChartLinesThickness { get; set; }
        GridLength ChartRightColumnMargin { get; set; }
        GridLength ChartUpRowMargin { get; set; }
        double ColLabelWidth { get; set; }
        double ColTickWidth { get; set; }
        bool DisplayFamiliarSounds { get; set; }
        bool DisplayGridLines { get; set; }
        bool DisplayHighlightedFrequencies { get; set; }
        bool DisplayPhonemes { get; set; }
        bool DisplaySeverityOfLoss { get; set; }
        bool DisplaySeverityOfLossAsLine { get; set; }
        bool DisplaySpeechBanana { get; set; }
        bool DisplayUnitOfMeasureLabels { get; set; }
        bool DisplayXYAxisLabels { get; set; }
        bool DisplayXYAxisTicks { get; set; }
        IEnumerable<double> HighlightedFrequencies { get; set; }
        Int32 HighlightedFrequenciesDuration { get; set; }
        Brush HighlightedFrequenciesFill { get; set; }
        double HighlightedFrequenciesOpacity { get; set; }
        bool IsFamiliarSoundsEventsEnabled { get; set; }
        bool IsNordic { get; set; }
        /// <summary>
        /// These four bounds have only getters, so callers can read the chart's frequency and
        /// intensity range but cannot set it through this interface.
        /// </summary>
        Int32 MaxFrequency { get; }
        double MaxIntensity { get; }
        Int32 MinFrequency { get; }
        double MinIntensity { get; }
        /// <summary>
        /// This matches the signature of FrameworkElement.Name, so a WPF control implementing the
        /// interface can satisfy it with its inherited property.
        /// </summary>
        string Name { get; set; }
        double RowLabelHeight { get; set; }
        double RowTickHeight { get; set; }
        double SeverityMildOpacity { get; set; }
        Brush SeverityMildStroke { get; set; }
        string SeverityMildText { get; set; }
        double SeverityModerateOpacity { get; set; }
        Brush SeverityModerateStroke { get; set; }
        string SeverityModerateText { get; set; }
        double SeverityProfoundOpacity { get; set; }
        Brush SeverityProfoundStroke { get; set; }
        string SeverityProfoundText { get; set; }
        double SeveritySevereOpacity { get; set; }
        Brush SeveritySevereStroke { get; set; }
        string SeveritySevereText { get; set; }
        Brush SeverityTextStroke { get; set; }
        Brush TicksBackground { get; set; }
        Brush TicksForeground { get; set; }
        XAxisContentType XAxisContent { get; set; }
        List<Int32> XAxisDasheddB_SPLs { get; set; }
        List<Int32> XAxisDashedFrequencies { get; set; }
        List<Int32> XAxisdB_SPLs { get; set; }
        List<Int32> XAxisFrequencies { get; set; }
        string XAxisLabel { get; set; }
        XAxisDisplay XAxisLabelSide { get; set; }
        XAxisScaleType XAxisScale { get; set; }
        string XAxisUnitOfMeasureLabel { get; set; }
        Int32 YAxis_Bottom_dB { get; set; }
        Int32 YAxis_Top_dB { get; set; }
        string YAxisLabel { get; set; }
        YAxisDisplay YAxisLabelSide { get; set; }
        string YAxisUnitOfMeasureLabel { get; set; }

        /// <summary>
        /// The SysCurve overload needs an EarSide alongside the curve, while the UICurve overload
        /// takes the curve alone.
        /// </summary>
        void Add(SysCurve newCurve, EarSide side);
        void Add(UICurve newCurve);
        /// <summary>
        /// A point is added with its masked and no-response flags. RemoveFromInputCurve on the
        /// other hand takes only a frequency, so input points are removed by frequency alone.
        /// </summary>
        void AddToInputCurve(double frequency, double intensity, bool isMasked, bool noResponse);
        /// <summary>
        /// The type is nested in the concrete AudiogramCtrl class, so the interface cannot be
        /// compiled without that class.
        /// </summary>
        AudiogramCtrl.DisplayMode ChartDisplayMode { get; set; }
        Thickness ChartMargin { get; }
        void ClearCurves();
        ChartCanvasProperties ClosedFittingCanvasProperties { get; set; }
        PointCollection ClosedFittingRange { get; set; }
        double ClosedFittingRangeOpacity { get; set; }
        double dbSensistivityRange { get; set; }
        double DFSBaseDecrement { get; set; }
        double DFSBaseIncrement { get; set; }
        ChartCanvasProperties DFSCanvasProperties { get; set; }
        ChartCanvasProperties HearingAreaCanvasProperties { get; set; }
        double DFSOpacity { get; set; }
        bool DisplayBarChartCurvesBottomUp { get; set; }
        bool DisplayClosedFittingRange { get; set; }
        bool DisplayDFSCurve { get; set; }
        bool DisplayExclamationPoint { get; set; }
        bool DisplayMaxGain { get; set; }
        bool DisplayTsg { get; set; }
        bool DisplayOpenFittingRange { get; set; }
        void Draw();
        DrawingImage ExclamationPointImageColor { get; set; }
        DrawingImage ExclamationPointImageGrayscale { get; set; }
        string ExclamationPointToolTipText { get; set; }
        /// <summary>
        /// Raised when a familiar-sounds image is clicked. It sits alongside
        /// IsFamiliarSoundsEventsEnabled, which is declared as a separate switch.
        /// </summary>
        event EventHandler<FamiliarSoundEventArgs> FamiliarSoundsImageClick;
        UICurve GetInputModeCurve();
        /// <summary>
        /// Curves are retrieved by the same CurveTypes and InputLevels pair that Remove uses to
        /// drop them.
        /// </summary>
        UICurve GetUICurve(CurveTypes type, InputLevels level);
        bool HighlightedFrequenciesRefreshIsDisabled { get; set; }
        /// <summary>
        /// Unlike most members, this takes the target canvas and chart properties from the caller
        /// as arguments.
        /// </summary>
        void HighlightFrequencies(Canvas mainChartCanvas, ChartCtrlProperties props);
        /// <summary>
        /// Exposes the standard WPF generated initializer through the interface.
        /// </summary>
        void InitializeComponent();
        CurveTypes InputAudiogramCurveType { get; set; }
        EarSide InputAudiogramEarside { get; set; }
        /// <summary>
        /// Reports input-curve changes with PropertyChangedEventArgs instead of a curve-specific
        /// argument type.
        /// </summary>
        event EventHandler<System.ComponentModel.PropertyChangedEventArgs> InputCurveChanged;
        bool InputPointIsMasked { get; set; }
        bool InputPointIsNoResponse { get; set; }
        ChartCanvasProperties MaxGainCanvasProperties { get; set; }
        double MaxGainOpacity { get; set; }
        ChartCanvasProperties OpenFittingCanvasProperties { get; set; }
        PointCollection OpenFittingRange { get; set; }
        double OpenFittingRangeOpacity { get; set; }
        void Remove(CurveTypes type, InputLevels level);
        void RemoveFromInputCurve(double frequency);
        /// <summary>
        /// Has the same two forms as Add: a SysCurve sequence paired with one EarSide, or a UICurve
        /// sequence.
        /// </summary>
        void SetCurves(IEnumerable<SysCurve> newCurves, EarSide side);
        void SetCurves(IEnumerable<UICurve> newCurves);
        void SetInputCurveType(CurveTypes type);
        /// <summary>
        /// Separate switches for snapping frequency and intensity, so each axis can be snapped on
        /// its own.
        /// </summary>
        bool SnapFrequencyToGrid { get; set; }
        bool SnapIntensityToGrid { get; set; }
        Brush TargetScopeColor { get; set; }
        bool TargetScopeDisplayOn { get; set; }
        double TargetScopeThickness { get; set; }
        ChartCanvasProperties TsgCanvasProperties { get; set; }
        double TsgOpacity { get; set; }
    }
}
