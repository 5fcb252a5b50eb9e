/*
 * Builds an HL audiogram whose y-axis has 120 dB at the bottom and -10 dB at the top, the reverse
 * orientation of the dB SPL builder. ConvertCurve leaves air conduction curves as cloned and
 * converts bone conduction curves. For those it subtracts the first feedback calculation curve,
 * calls Decrement with 12, raises values below -10 to -10, and only then retypes the curve to
 * BoneConductionDB.
 */
using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomControls.Interfaces;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.CustomControls.TsgChart.BusinessLogic
{
    public class HlAudiogramBuilder : AudiogramBuilder
    {
        #region "Constructors"

        /// <summary>
        /// Reuses another builder's ear, control and string service and re-initializes the control
        /// for HL; curves are not copied.
        /// </summary>
        public HlAudiogramBuilder(AudiogramBuilder builder) :
            this(builder.Ear, builder.Control, builder.StringService)
        { }

        public HlAudiogramBuilder(EarSide earSide, IAudiogramCtrl audiogramCtrl, IStringServiceManager manager) :
            base(earSide, audiogramCtrl, manager)
        {
            InitializeAudiogram();
        }

        #endregion

         #region "AudiogramBuilder Methods"

        protected override void InitializeAudiogram()
        {
            base.InitializeAudiogram();

            Control.YAxisUnitOfMeasureLabel = "dB";
            Control.YAxis_Bottom_dB = INTENSITY_MAX; 
            Control.YAxis_Top_dB = INTENSITY_MIN;
        }

        protected override UICurve ConvertCurve(SysCurve originalCurve)
        {
            if (originalCurve == null)
            {
                throw new ArgumentNullException("Cannot convert null curve in HlAudiogrmaBuilder");
            }

            var newCurve = originalCurve.Clone();
            switch (originalCurve.Type)
            {
                // ConvertTsg throws unless the type is still BoneConduction, so the retype to
                // BoneConductionDB must come after it.
                case CurveTypes.BoneConduction:
                    if (newCurve != null)
                    {
                        ConvertTsg(newCurve);
                        newCurve.Type = CurveTypes.BoneConductionDB;
                    }
                    break;

                case CurveTypes.AirConduction:
                    break;
            }

            return new UICurve(newCurve, Ear) { CurveStroke = GetCurveColor() };
        }

        #region "HL Conversion"

        /// <summary>
        /// The steps run in the order subtract, decrement, clamp. Clamping last means any point
        /// that ends below -10 after the decrement is raised to -10.
        /// </summary>
        private static void ConvertTsg(SysCurve tsgCurve)
        {
            if (tsgCurve == null || tsgCurve.Type != CurveTypes.BoneConduction)
            {
                throw new ArgumentException("Called ConvertTsg on non TSG Curve");
            }
            tsgCurve.Subtract(DomainConstants.FeedbackCalculationCurve[FEEDBACK_CALC_INDEX]);
            tsgCurve.Decrement(TSG_DECREMENT);
            ApplyMinimumBounds(tsgCurve);
        }

        /// <summary>
        /// Changes pair values in place and skips null entries. For example, a point at -15 becomes
        /// -10, while one at -7 is left unchanged.
        /// </summary>
        private static void ApplyMinimumBounds(SysCurve tsgCurve)
        {
            if (tsgCurve != null && tsgCurve.Pairs != null)
            {
                foreach (var intensity in tsgCurve.Pairs.Values)
                {
                    if (intensity != null && intensity.Intensity < INTENSITY_MIN)
                    {
                        intensity.Intensity = INTENSITY_MIN;
                    }
                }
            }
        }

        #endregion

        #endregion

        #region "Constants"

        private const int FEEDBACK_CALC_INDEX = 0;
        private const int TSG_DECREMENT = 12;
        private const int INTENSITY_MAX = 120;
        /// <summary>
        /// INTENSITY_MIN is both the top of the y-axis and the floor applied by ApplyMinimumBounds.
        /// </summary>
        private const int INTENSITY_MIN = -10;

        #endregion
    }
}
