/*
 * Chooses a focused and a monitor ear from speech-test scores or audiograms, and derives default
 * band-split level identifiers for each ear from low-frequency thresholds and the hearing aid form
 * factor. CalculateBandSplitAndFocusEar resets the focus to the right ear and then computes the
 * left ear before the right, for each side that has an active product. Each per-side run stores
 * its results in the public properties from a finally block, so missing inputs still overwrite
 * earlier values with the defaults. The GetBandSplitDefaultLevel overloads only read these stored
 * values back, and the focus is recomputed lazily when the monitor ear matches the focused ear or
 * is None.
 */
using CyveZo.XPlatform.Curves;
using CyveZo.XPlatform.Common;
using System;
using CyveZo.Fuse2.Domain.Interfaces;
using CyveZo.XPlatform.BleIdentifier;
using System.Collections.Generic;

using System.Linq;
using CyveZo.Fuse3.DomainSupport;






namespace CyveZo.Fuse2.Domain
{
    public class BassCalculator
    {
        #region Properties

        public EarSide FocusedEar { get; private set; }
        public EarSide MonitorEar { get; private set; }
        /// <summary>
        /// These six identifiers stay null until CalculateDefaultBandsplitOnFocus has run for their
        /// side.
        /// </summary>
        public string BandsplitDefaultLevelIdRight { get; private set; }
        public string BandsplitDefaultLevelIdLeft { get; private set; }
        public string BandsplitDefaultLevelIdRightNonBass { get; private set; }
        public string BandsplitDefaultLevelIdLeftNonBass { get; private set; }
        public string BandsplitDefaultLevelIdRightBass5 { get; private set; }
        public string BandsplitDefaultLevelIdLeftBass5 { get; private set; }
        readonly ISession _Session;
        readonly string BandsplitLevelMedium = "Medium";
        readonly string BandsplitLevelMild = "Mild";
        readonly string BandsplitLevelLow = "Low";
        readonly string BandsplitLevelHigh = "High";
        /// <summary>
        /// Directionality feature value ids for which GetBandSplitDefaultLevel(Program, bool)
        /// returns the Bass5 identifier instead of the plain bass one.
        /// </summary>
        readonly List<string> _CalculateByInputModeList = new List<string>() { "FocusEar5", "FocusEar5Mie", "MonitorEar5", "MonitorEar5Mie", "FocusEar6", "FocusEar6Mie", "MonitorEar6", "MonitorEar6Mie" };
        #endregion

        #region Constructor

        public BassCalculator(ISession session)
        {
            _Session = session;
            FocusedEar = EarSide.Right;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Monaural sessions keep the current focused and monitor ears unchanged.
        /// </summary>
        public void CalculateBassFromUI()
        {
            if (_Session.IsBinaural)
                CalculateFocusedEar();
        }

        public void CalculateBandSplitAndFocusEar()
        {
            FocusedEar = EarSide.Right;
            if (_Session.LeftActiveProduct != null)
                CalculateDefaultBandsplitOnFocus(EarSide.Left);
            if (_Session.RightActiveProduct != null)
                CalculateDefaultBandsplitOnFocus(EarSide.Right);

        }

        /// <summary>
        /// If the side contains both ears, the left check runs last and the left value wins; if it
        /// contains neither, "Low" is returned.
        /// </summary>
        public string GetBandSplitDefaultLevel(EarSide side)
        {
            string value = BandsplitLevelLow;

            if (side.ContainsSide(EarSide.Right))
                value = BandsplitDefaultLevelIdRight;
            if (side.ContainsSide(EarSide.Left))
                value = BandsplitDefaultLevelIdLeft;

            return value;
        }

        /// <summary>
        /// An empty string means no program; a program whose side is neither Left nor Right also
        /// returns empty, unless the Bass5 branch applies, which then picks the right-side value.
        /// </summary>
        public string GetBandSplitDefaultLevel(Program program, bool isBassValueId)
        {
            string value = string.Empty;
            if (program == null)
            {
                return value;
            }
            // Example: a left program whose Directionality value is "FocusEar5", with
            // isBassValueId true, returns BandsplitDefaultLevelIdLeftBass5.
            if (isBassValueId && UseInputMode(program))
                value = program.Side == EarSide.Left ? BandsplitDefaultLevelIdLeftBass5 : BandsplitDefaultLevelIdRightBass5;
            else if (program.Side == EarSide.Left)
                value = isBassValueId ? BandsplitDefaultLevelIdLeft : BandsplitDefaultLevelIdLeftNonBass;
            else if (program.Side == EarSide.Right)
                value = isBassValueId ? BandsplitDefaultLevelIdRight : BandsplitDefaultLevelIdRightNonBass;

            return value;
        }

        #endregion

        #region Private Methods
        private bool UseInputMode(Program program)
        {
            Feature inputModeFeature = program?.Features?.FirstOrDefault(f => f.FeatureID == "Directionality");
            FeatureValue inputMode = inputModeFeature?.FeatureValue as FeatureValue;

            // A missing feature or value gives a null id, which the list does not contain, so the
            // result is false.
            return _CalculateByInputModeList.Contains(inputMode?.FeatureValueId);
        }



        private double CalculateFocusValueFromAudiogram(EarSide side)
        {
            if (_Session.Audiograms[side] != null)
            {
                AudiogramCurve airConduction = _Session.Audiograms[side].AirConduction as AudiogramCurve;
                // Weights for the 250, 500, 1000, 2000 and 4000 Hz thresholds, in that order.
                double[] audiogramCalcValues = { 0.18, 0.50, 0.75, 1.07, 0.83 };

                // The weighted sum of all five terms is divided by 5. Example:
                // 40 dB at every frequency gives (7.2 + 20 + 30 + 42.8 + 33.2) / 5 = 26.64.
                double result = (audiogramCalcValues[0] * airConduction[250] + audiogramCalcValues[1] * airConduction[500] + audiogramCalcValues[2] * airConduction[1000] +
                                audiogramCalcValues[3] * airConduction[2000] + audiogramCalcValues[4] * airConduction[4000]) / 5;
                return result;
            }
            // A missing audiogram scores 0, which tilts the audiogram comparison in
            // CalculateFocusedEar.
            return 0;
        }

        /// <summary>
        /// Signal-to-noise scores take precedence, then word recognition scores, then weighted
        /// audiogram values.
        /// </summary>
        void CalculateFocusedEar()
        {
            if (_Session.Patient == null)
                return;

            // double.CompareTo treats NaN as equal to NaN, so these checks exclude NaN scores;
            // zero signal-to-noise scores are excluded too.
            if (_Session.Patient.SNRLeft.CompareTo(double.NaN) != 0 && _Session.Patient.SNRRight.CompareTo(double.NaN) != 0 && _Session.Patient.SNRLeft != 0 && _Session.Patient.SNRRight != 0)
            {
                // Example: left 2 and right 6 give -4, so the left ear is focused; a difference
                // above -3 keeps the right ear.
                FocusedEar = (_Session.Patient.SNRLeft - _Session.Patient.SNRRight) <= -3 ? EarSide.Left : EarSide.Right;
            }
            else if (_Session.Patient.WRNLeft.CompareTo(double.NaN) != 0 && _Session.Patient.WRNRight.CompareTo(double.NaN) != 0)
            {
                // Every pair of word recognition scores reaches one of the three branches below,
                // so FocusedEar is always set here.
                double lowLimit = 12, highLimit = 88, difference = _Session.Patient.WRNLeft - _Session.Patient.WRNRight;

                // Both scores lie strictly between 12 and 88. Example: left 80 and right 50 differ
                // by 30, which is more than 28, so the left ear is focused.
                if (lowLimit < _Session.Patient.WRNLeft && _Session.Patient.WRNLeft < highLimit && lowLimit < _Session.Patient.WRNRight && _Session.Patient.WRNRight < highLimit)
                {
                    FocusedEar = difference > 28 ? EarSide.Left : EarSide.Right;
                }
                else if (_Session.Patient.WRNLeft <= lowLimit || _Session.Patient.WRNRight <= lowLimit)
                {
                    // The threshold is the smaller score. Example: left 40 and right 10 give a
                    // difference of 30, which is more than 10, so the left ear is focused. A pair
                    // with one score at or below 12 and the other at or above 88 is handled here.
                    FocusedEar = difference > Math.Min(_Session.Patient.WRNRight, _Session.Patient.WRNLeft) ? EarSide.Left : EarSide.Right;
                }
                else if (_Session.Patient.WRNLeft >= highLimit || _Session.Patient.WRNRight >= highLimit)
                {
                    // The threshold is 100 minus the larger score. Example: left 95 and right 70
                    // give 25, which is more than 5, so the left ear is focused.
                    FocusedEar = difference > 100 - Math.Max(_Session.Patient.WRNRight, _Session.Patient.WRNLeft) ? EarSide.Left : EarSide.Right;
                }
            }
            else
            {
                double focusLeft = CalculateFocusValueFromAudiogram(EarSide.Left);
                double focusRight = CalculateFocusValueFromAudiogram(EarSide.Right);

                // The left ear is focused only when its weighted value is at least 10 below the
                // right ear's value.
                FocusedEar = (focusLeft - focusRight) <= -10 ? EarSide.Left : EarSide.Right;
            }

            // The monitor ear is always the ear opposite the focused one.
            MonitorEar = FocusedEar == EarSide.Right ? EarSide.Left : EarSide.Right;
        }

        private void CalculateDefaultBandsplitOnFocus(EarSide side)
        {
            if (side == EarSide.Both || side == EarSide.None)
                return;

            // These defaults are what the finally block stores when an early return skips the
            // calculation.
            string bandsplitDefaultValueId = BandsplitLevelMild;
            string bandsplitValueId = BandsplitLevelLow;
            string bandsplitValueIdNonBass = BandsplitLevelLow;
            EarSide otherSide = side == EarSide.Right ? EarSide.Left : EarSide.Right;
            // A product that is not an ActiveProduct becomes null and triggers the early return
            // below.
            ActiveProduct product = _Session.GetActiveProduct(side) as ActiveProduct;
            Audiogram focusedEar = _Session.Audiograms.ContainsKey(side) ? _Session.Audiograms[side] : null;
            Audiogram monitorEar = _Session.Audiograms.ContainsKey(otherSide) ? _Session.Audiograms[otherSide] : null;
            double averageLevelForFocusedEar = 0;
            double averageLevelForFocusedEar1 = 0;

            try
            {
                // A return here still runs the finally block, which writes Low, Low and Mild for
                // this side.
                if (product == null || focusedEar == null)
                    return;
                else if (_Session.IsBinaural && monitorEar == null)
                    return;

                // Devices without dual microphones always get Low, and the finally block also sets
                // Bass5 to Mild.
                if (!product.ProductStore.IsDualMicroPhoneDevices)
                {
                    if (side == EarSide.Left)
                    {
                        BandsplitDefaultLevelIdLeft = bandsplitValueId;
                        BandsplitDefaultLevelIdLeftNonBass = bandsplitValueIdNonBass;
                    }
                    if (side == EarSide.Right)
                    {
                        BandsplitDefaultLevelIdRight = bandsplitValueId;
                        BandsplitDefaultLevelIdRightNonBass = bandsplitValueIdNonBass;
                    }
                    return;
                }

                // The focus is recomputed lazily; in a monaural session this can still run,
                // because the check does not test IsBinaural.
                if ((MonitorEar == FocusedEar) || (MonitorEar == EarSide.None))
                    this.CalculateFocusedEar();

                // Mean of the 250 and 500 Hz thresholds for this ear, used for the bass level.
                averageLevelForFocusedEar = (focusedEar.AirConduction[250] + focusedEar.AirConduction[500]) / 2;
                // The same mean, kept unaveraged with the other ear, used for the non-bass level.
                averageLevelForFocusedEar1 = (focusedEar.AirConduction[250] + focusedEar.AirConduction[500]) / 2;

                if (_Session.IsBinaural)
                {
                    // Example: this ear at 50 and the other ear at 30 average to 40, so the bass
                    // level uses index 0, while the non-bass level at 50 uses index 2.
                    averageLevelForFocusedEar += (monitorEar.AirConduction[250] + monitorEar.AirConduction[500]) / 2;
                    averageLevelForFocusedEar /= 2;
                }
                string[] level = new string[3];
                // The Bass5 levels do not depend on the form factor.
                string[] levelBass5 = new string[] { BandsplitLevelMild, BandsplitLevelMedium, BandsplitLevelHigh };
                FormFactor type = product.ProductStore.AidType;
                switch (type)
                {
                    case FormFactor.InTheEar:
                        level[0] = BandsplitLevelLow;
                        level[1] = BandsplitLevelMedium;
                        level[2] = BandsplitLevelHigh;
                        break;
                    case FormFactor.BehindTheEar:
                    case FormFactor.RITC:
                    case FormFactor.InTheCanal:
                    case FormFactor.CompletelyInTheCanal:
                    case FormFactor.RecieverInTheEar:
                        level[0] = BandsplitLevelLow;
                        level[1] = BandsplitLevelMild;
                        level[2] = BandsplitLevelMedium;
                        break;
                    // Unlisted form factors get Low at every index.
                    default:
                        level[0] = BandsplitLevelLow;
                        level[1] = BandsplitLevelLow;
                        level[2] = BandsplitLevelLow;
                        break;
                }

                // At or below 40 selects index 0, strictly between 40 and 50 selects index 1, and
                // otherwise index 2; a NaN average fails both tests and lands on index 2.
                if (averageLevelForFocusedEar <= 40)
                {
                    bandsplitValueId = level[0];
                    bandsplitDefaultValueId = levelBass5[0];
                }
                else if (averageLevelForFocusedEar > 40 && averageLevelForFocusedEar < 50)
                {
                    bandsplitValueId = level[1];
                    bandsplitDefaultValueId = levelBass5[1];
                }
                else
                {
                    bandsplitValueId = level[2];
                    bandsplitDefaultValueId = levelBass5[2];
                }
                if (averageLevelForFocusedEar1 <= 40)
                {
                    bandsplitValueIdNonBass = level[0];
                }
                else if (averageLevelForFocusedEar1 > 40 && averageLevelForFocusedEar1 < 50)
                {
                    bandsplitValueIdNonBass = level[1];
                }
                else
                {
                    bandsplitValueIdNonBass = level[2];
                }
            }

            finally
            {
                // This block runs on every path, including the early returns, so both stored
                // values for this side always reflect the latest call.
                if (side == EarSide.Left)
                {
                    BandsplitDefaultLevelIdLeft = bandsplitValueId;
                    BandsplitDefaultLevelIdLeftNonBass = bandsplitValueIdNonBass;
                    BandsplitDefaultLevelIdLeftBass5 = bandsplitDefaultValueId;
                }
                if (side == EarSide.Right)
                {
                    BandsplitDefaultLevelIdRight = bandsplitValueId;
                    BandsplitDefaultLevelIdRightNonBass = bandsplitValueIdNonBass;
                    BandsplitDefaultLevelIdRightBass5 = bandsplitDefaultValueId;
                }
            }
        }
        #endregion
    }
}
