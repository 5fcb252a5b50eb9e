/*
 * Builds a dB SPL audiogram whose y-axis runs from 0 dB at the bottom to 140 dB at the top.
 * ConvertCurve turns each SysCurve into a UICurve colored for the builder's ear. Bone conduction
 * curves are retyped to BoneConductionDB, and air conduction curves have the first feedback
 * calculation curve added.
 */
using System;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.CustomControls.Interfaces;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Fuse.UI.CustomControls.TsgChart.BusinessLogic
{
    public class DbSplAudiogramBuilder : AudiogramBuilder
    {
        #region "Constructors"

        /// <summary>
        /// Moves another builder's control to dB SPL: the constructor below re-initializes the
        /// copied control, but curves are not carried over.
        /// </summary>
        public DbSplAudiogramBuilder(AudiogramBuilder builder) : 
            this(builder.Ear, builder.Control, builder.StringService) { }

        public DbSplAudiogramBuilder(EarSide earSide, IAudiogramCtrl audiogramCtrl, IStringServiceManager manager) :
            base(earSide, audiogramCtrl, manager)
        {
            InitializeAudiogram();
        }

        #endregion

        #region "AudiogramBuilder Methods"

        protected override void InitializeAudiogram()
        {
            base.InitializeAudiogram();

            Control.YAxisUnitOfMeasureLabel = "dB SPL";
            Control.YAxis_Bottom_dB = INTENSITY_MIN;
            Control.YAxis_Top_dB =  INTENSITY_MAX;
        }

        /// <summary>
        /// All changes are made to the result of Clone, not to originalCurve. Curve types other
        /// than the two handled cases pass through as the clone with no change.
        /// </summary>
        protected override UICurve ConvertCurve(SysCurve originalCurve)
        {
            if (originalCurve == null)
            {
                throw new ArgumentNullException("Cannot convert null curve in DbSplAudiogram builder.");
            }

            var newCurve = originalCurve.Clone();
            switch (originalCurve.Type)
            {
                case CurveTypes.BoneConduction:
                    newCurve.Type = CurveTypes.BoneConductionDB;
                    break;

                case CurveTypes.AirConduction:
                    ConvertAirConduction(newCurve);
                    break;
            }

            return new UICurve(newCurve, Ear) { CurveStroke = GetCurveColor() };
        }

        /// <summary>
        /// The guard requires the type to still be AirConduction, so this must run before any
        /// retyping. Add uses the entry at FEEDBACK_CALC_INDEX, which is 0.
        /// </summary>
        private static void ConvertAirConduction(SysCurve airConductionCurve)
        {
            if (airConductionCurve == null || airConductionCurve.Type != CurveTypes.AirConduction)
            {
                throw new ArgumentException("Called ConvertAirConduction on non AirCondunctionCurve");
            }
            airConductionCurve.Add(DomainConstants.FeedbackCalculationCurve[FEEDBACK_CALC_INDEX]);
        }

        #endregion

        #region "Constants"

        private const int FEEDBACK_CALC_INDEX = 0;
        private const int INTENSITY_MAX = 140;
        private const int INTENSITY_MIN = 0;

        #endregion
    }
}
