/*
 * Base class for builders that set up an audiogram control for one ear and fill it with a TSG
 * curve and an HL curve. The constructor validates and stores the ear, control and string service.
 * The derived builders then call InitializeAudiogram from their own constructors, which sets the
 * shared x-axis and TSG canvas styling before they add their y-axis settings. Callers assign
 * TsgCurve and HlCurve, then BuildAudiogram clears the control and adds each non-null curve after
 * passing it through the subclass's ConvertCurve.
 */
using System;
using System.Windows.Media;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomControls.Interfaces;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.CustomControls.TsgChart.BusinessLogic
{
    public abstract class AudiogramBuilder : IDisposable
    {
        #region "Fields"

        private IStringServiceManager _StringService;

        #endregion

        #region "Constructors"

        /// <summary>
        /// Copies the ear, control and string service from another builder but not its TsgCurve or
        /// HlCurve, so those must be set again before BuildAudiogram.
        /// </summary>
        protected AudiogramBuilder(AudiogramBuilder target) :
            this(target.Ear, target.Control, target._StringService)
        { }

        protected AudiogramBuilder(EarSide earSide, IAudiogramCtrl audiogramCtrl, IStringServiceManager manager)
        {
            if (audiogramCtrl == null || manager == null)
            {
                throw new ArgumentNullException("Constructor arguments to AudiogramBuilder classes cannot be null.");
            }

            // Only the left or right ear is accepted, so GetCurveColor has a color for any ear set
            // here.
            if (earSide != EarSide.RIGHT_EAR && earSide != EarSide.LEFT_EAR)
            {
                throw new ArgumentException("Ear side argument to audiogram builder must be left or right.");
            }

            _StringService = manager;
            Control = audiogramCtrl;
            Ear = earSide;
        }

        #endregion

        #region "Properties"

        public IStringServiceManager StringService { get { return _StringService; } }
        public IAudiogramCtrl Control { get; protected set; }
        public SysCurve TsgCurve { get; set; }
        public SysCurve HlCurve { get; set; }
        public EarSide Ear { get; protected set; }

        #endregion

        #region "Public Methods"
        /// <summary>
        /// Returns null and does nothing after Dispose. Otherwise existing curves are cleared first
        /// so repeated builds do not stack curves, and the TSG curve is added before the HL curve.
        /// </summary>
        public IAudiogramCtrl BuildAudiogram()
        {
            if (Control != null)
            {
                Control.ClearCurves();

                if (TsgCurve != null)
                {
                    Control.Add(ConvertCurve(TsgCurve));
                }
                if (HlCurve != null)
                {
                    Control.Add(ConvertCurve(HlCurve));
                }
            }
            return Control;
        }
        #endregion

        #region "Protected Methods"

        /// <summary>
        /// Subclass overrides call this first and then set the y-axis. The TSG canvas stroke uses
        /// the ear color from GetCurveColor, and its tooltip text is looked up through the string
        /// service with LocalStringIDs.ToolTip.
        /// </summary>
        protected virtual void InitializeAudiogram()
        {
            if (Control == null || _StringService == null)
            {
                throw new InvalidOperationException("Cannot initialize audiogram with null curve or null string service.");
            }

            Control.XAxisUnitOfMeasureLabel = "Hz";
            Control.XAxisLabelSide = CustomChartBase.XAxisDisplay.Bottom;
            Control.XAxisContent = CustomChartBase.XAxisContentType.Frequencies;

            Control.ChartBorderColor = Brushes.Transparent;
            Control.ChartLinesThickness = 0.7;
            
            Control.DisplayTsg = true;
            Control.TsgCanvasProperties = new CustomChartBase.ChartCanvasProperties()
                                              {
                                                  Fill = Brushes.Gray, 
                                                  Stroke = GetCurveColor(), 
                                                  ToolTipText = _StringService.GetString(LocalStringIDs.ToolTip).StringValue
                                              };
        }

        protected abstract UICurve ConvertCurve(SysCurve originalCurve);

        /// <summary>
        /// The left ear is drawn blue and the right ear red; any other ear value throws.
        /// </summary>
        protected Brush GetCurveColor()
        {
            switch (Ear)
            {
                case EarSide.LEFT_EAR:
                    return Brushes.Blue;

                case EarSide.RIGHT_EAR:
                    return Brushes.Red;
            }

            throw new InvalidOperationException("Ear side must always be left or right in AudiogramBuilders.");
        }

        #endregion

        #region "IDisposable"
        /// <summary>
        /// Only drops references and disposes nothing. Afterwards BuildAudiogram returns null and
        /// InitializeAudiogram throws.
        /// </summary>
        public void Dispose()
        {
            _StringService = null;
            Control = null;
            TsgCurve = null;
            HlCurve = null;
        }

        #endregion

        #region "Local String IDs"
        /// <summary>
        /// Keys passed to the string service; the text they map to comes from there.
        /// </summary>
        public static class LocalStringIDs
        {
            public const string ToolTip = "5842";
        }
        #endregion
    }
}
