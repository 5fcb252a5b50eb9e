using System;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.DomainFeature.Interfaces;

namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// Encapsulate the logic to change the Compression Mode type.
    /// This is necessary to allow multiple changes at the same time
    /// </summary>
    public class CompressionModeManager
    {
        #region private fields

        private ISession _Session;
        private Program _Program;
        private const string PEAK_CLIPPING_PRODUCT_DATA_ERROR = "Product data is incorrect. Data indicates that the device supports linear compression mode yet does not support soft peak clipping or hard peak clipping.";

        #endregion

        #region public methods

        #region ctor

        /// <summary>
        /// Create a Comp Mode Manager for a program, in a session
        /// </summary>
        /// <param name="program">Program to set the Comp Type value</param>
        /// <param name="session">Session on which the Comp ype is being set</param>
        public CompressionModeManager(Program program, ISession session)
        {
            ValidateAndAssignParameters(program, session);
        }
        #endregion

        /// <summary>
        /// Returns the compression mode of a program
        /// </summary>
        /// <param name="program">Program to get the compression Mode from</param>
        /// <returns>The value of the compression mode</returns>
        public static CurveCompressionMode GetCompressionMode(Program program)
        {
            if (program == null)
            {
                throw new ArgumentNullException("Program");
            }

            CurveCompressionMode retVal = default(CurveCompressionMode);
            if (program.Environment != null)
            {
                if ((program.Environment.Features.Any(f => f.Key == "JALLERIX.CompressionMode")))
                {
                    Enum.TryParse((program.Environment.Features["JALLERIX.CompressionMode"].Value as IFeatureValue).FeatureValueId, out retVal);
                }
            }
            return retVal;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Set the Comp mode for the current program, updating the gains accordingly.
        /// Also updates the Peak Clipping and the entryTime features for the current program
        /// </summary>
        /// <param name="compMode">Compression mode to set</param>
        public void SetCompressionMode(CurveCompressionMode compMode, bool bChanged = false)
        { 
            bool isChanged = false;
            // Changing the feature first lets the re-read below confirm the device accepted the
            // mode; if the mode has no matching feature value, the read still differs and the
            // program is left untouched.
            if (compMode != GetCompressionMode(_Program))
            {
                isChanged = true;
                SetCompressionFeature(compMode);
            }
            // Re-read rather than trusting the set, because SetCompressionFeature silently does
            // nothing when the environment, feature or value is absent.
            if (GetCompressionMode(_Program) == compMode)
            {
                // A caller can force the related-feature update with bChanged even when the mode
                // was already set, such as when switching programs.
                isChanged = isChanged || bChanged;
                UpdateProgram(isChanged);
            }
        }

        /// <summary>
        /// Deal with the following situations:
        /// 1) If changing programs, don't call UpdateRelatedFeatures
        /// 2) If the curves have changed, then change the peak clipping mode
        ///    and then allow Gain Manager to update the time constants.
        /// </summary>
        /// <param name="isChanged"></param>
        private void UpdateProgram(bool isChanged)
        {
            // Both collections are cloned because GetOffsets rewrites the gain curves in place and
            // SetupInitialGain replaces the program's initial gains.
            CurveCollection offset = Utils.Clone(_Program.InitialGains) as CurveCollection;
            if (offset == null)
            {
                throw new NullReferenceException("Program's Initial Gains shall not be null!");
            }

            CurveCollection gain = Utils.Clone(_Program.Gains) as CurveCollection;
            if (gain == null)
            {
                throw new NullReferenceException("Program's Gain shall not be null!");
            }
            // Offsets must be taken before SetupInitialGain; afterwards the old starting curves
            // are gone. With a 20 dB gain over a 15 dB start, the offset is 5 dB, which is
            // re-added to the new start.
            GetOffsets(gain, offset);
            // applies the curves;
            _Program.SetupInitialGain();
            // Moved up because of Peak Clipping Mode
            ApplyOffset(gain);
    
            // Display targets are rebuilt only after the new gains are in place so they reflect
            // the adjusted curves.
            _Program.InitializeDisplayTargets();

            // While loading from the host or reading from the device the stored peak-clipping and
            // time-constant values are kept as they are.
            if (!_Session.IsLoadingFromHost && !_Session.IsReadingFromDevice)
            {
                UpdateRelatedFeatures(isChanged);
            }
        }

        /// <summary>
        /// Determine if program was set to LIN compression mode by the appliance.
        /// This is true if the curves are already linearized. 
        /// </summary>
        /// <param name="initialGains">The gain collection before they have been adjusted</param>
        /// <returns>True if the initial gains are linearized, false if they are not</returns>
        private bool WasInLinear(CurveCollection initialGains) 
        {
            bool isLinear = false;

            // Without a fitting rule the curves are never compared and the program is treated as
            // not linear.
            if (_Program.FittingRule != null) 
            {
                bool mid = false;
                // Compares each curve with the next one; with fewer than two curves the loop never
                // runs and the result is false.
                for (int i = 0; i < initialGains.Count - 1; i++)
                {
                    mid = initialGains[i].GetIntensities().SequenceEqual(initialGains[i + 1].GetIntensities());
                    if (!mid)
                    {
                        break;
                    }
                }

                // Only when every neighbouring pair matches does mid stay true, meaning all curves
                // share the same intensities.
                if (mid) 
                {
                    isLinear = true;
                }
            }

            return isLinear;
        }

        /// <summary>
        /// Update any features that are related to Compression Mode
        /// </summary>
        /// <param name="isChanged">True if the setting of the Compression Mode changed the program 
        /// Gains, false if the curves are unchanged</param>
        private void UpdateRelatedFeatures(bool isChanged)
        {
            CurveCompressionMode ccm = GetCompressionMode(_Program);
            // Peak clipping is updated even when the curves did not change, so it always matches
            // the current mode.
            SetPeakClippingFeature(ccm);

            // Indicates that the transfer is in progress, so don't update entry time
            // to Fast since it has been set already
            if (_Program.FrameWorkController != null && _Program.FrameWorkController.IsTransferInProgress)
            {
                return;
            }

            // The entry time is only reset when the gains changed, so a user's own time-constant
            // choice survives a no-op mode set.
            if (isChanged)
            {
                SetTimeConstantFeature(ccm);
            }
        }

        /// <summary>
        /// Calculates the offset between the initial gains and the gains for each 
        /// input valued sound
        /// </summary>
        private void GetOffsets(CurveCollection offset, CurveCollection initialGain)
        {
            // Calculate off sets to be used in the next step
            foreach (SysCurve curve in offset)
            {
                SysCurve curveInitial = initialGain.GetCurveByInputLevel(curve.SoundInputLevel);
                // Only set gains if they exist.  We do not want to force a f80 by adding
                // new curves.  A f80 program in linear means that there are no corresponding 
                // initial gains 
                if (curveInitial != null)
                {
                    curve.Subtract(curveInitial);
                }
            }

            // In linear mode only the mid curve is meaningful, so its offset is copied to the low
            // and high curves.
            if (_Program.CurrentCompressionMode == CurveCompressionMode.Linear)
            {
                offset.CopyCurvesFromMidToLowAndHigh(); //CurveExtension
            } 

            // Runs after the linear copy, so when the starting curves were already flat the low
            // curve's offset wins for all levels.
            if (WasInLinear(initialGain))
            {
                offset.CopyCurvesFromLowToMidAndHigh(); //CurveExtension
            }
        }

        /// <summary>
        /// Applies the offset to the initial gain curve
        /// </summary>
        private void ApplyOffset(CurveCollection offset)
        {
            CurveCollection resultCurve = Utils.Clone(_Program.InitialGains) as CurveCollection;
            if (resultCurve == null)
            {
                throw new NullReferenceException("Program's Gain shall not be null!");
            }
 
            // Offsets are keyed by sound input level, so curves are paired by level, not by
            // position in the collection.
            foreach (SysCurve curve in resultCurve)
            {
                // Get the curve based on the sound input level
                SysCurve offCurve = offset.GetCurveByInputLevel(curve.SoundInputLevel);
                // if not null, add it to result curve
                if ( offCurve != null)
                {
                    curve.Add(offCurve);
                }
            }

            // Keeps the three curves identical in linear mode after the offsets have been added.
            if (_Program.CurrentCompressionMode == CurveCompressionMode.Linear)
            {
                resultCurve.CopyCurvesFromMidToLowAndHigh(); //CurveExtension
            }

            _Program.Gains = resultCurve;
        }

        /// <summary>
        /// Set the Peak Clipping feature according to the mode passed in
        /// </summary>
        /// <param name="compMode">Mode with which to change the Peak  Clipping Feature</param>
        private void SetPeakClippingFeature(CurveCompressionMode compMode)
        {
            string featureId = "CompressionLimitMode";
            if (_Program.Environment != null && _Program.Environment.ContainsFeatureWithId(featureId))
            {
                Feature feature = _Program.Environment.Features[featureId];
                IFeatureValue featureValue = feature.Value as IFeatureValue;
                IFeatureValue defaultValue = feature.DefaultFeatureValue as IFeatureValue;

                if (featureValue == null || defaultValue == null)
                {
                    throw new NullReferenceException(String.Format("Error: {0} exists but does not have FeatureValue or DefaultFeature value!", feature.ID));
                }

                // Linear mode prefers soft peak clipping; a semi-hard value alone is accepted, and
                // having neither is reported as bad product data without throwing.
                if (compMode == CurveCompressionMode.Linear)
                {
                    IFeatureValue softPC = feature.Values.Where(v => v.Value.FeatureValueId == "SoftPeakClipping").FirstOrDefault().Value;
                    if (softPC == null)
                    {
                        if (feature.Values.Where(v => v.Value.FeatureValueId == "SemiHardClipping").FirstOrDefault().Value == null)
                        {
                            ExceptionHandler.HandleException(new NullReferenceException(PEAK_CLIPPING_PRODUCT_DATA_ERROR));
                        }
                    }
                    else
                    {
                        // A current soft or semi-hard choice is kept; anything else is replaced
                        // with soft peak clipping.
                        if (!(featureValue.FeatureValueId == "SoftPeakClipping" || featureValue.FeatureValueId == "SemiHardClipping"))
                        {
                            featureValue = softPC;
                        }
                        // The default is moved to soft peak clipping only when it differs, to
                        // avoid a needless change.
                        if (defaultValue.FeatureValueId != softPC.FeatureValueId)
                        {
                            feature.DefaultFeatureValue = softPC;
                        }
                    }
                }
                else
                {
                    // Every non-linear mode uses compression limiting as both current value and
                    // default.
                    featureValue = feature.Values.Where(v => v.Value.FeatureValueId == "CompressionLimiting").FirstOrDefault().Value;
                    if (defaultValue.FeatureValueId != featureValue.FeatureValueId)
                    {
                        feature.DefaultFeatureValue = featureValue;
                    }
                }
                // A null value here means the product data lacks the needed peak-clipping values.
                if (featureValue == null)
                {
                    throw new NullReferenceException("Error: Compression Limiting Mode feature does not have valid values!");
                }
                _Program.Environment.SetFeatureValue(featureId, featureValue);
            }
        }

        /// <summary>
        /// Set the Time Constant feature according to the mode passed in
        /// </summary>
        /// <param name="value">Mode with which to set the Time Constant feature</param>
        private void SetTimeConstantFeature(CurveCompressionMode value)
        {
            string featureId = "AGCI";
            if (_Program.Environment != null && _Program.Environment.ContainsFeatureWithId(featureId))
            {
                Feature feature = _Program.Environment.Features[featureId];
                //for Clipping, we don't want "Fast" value for AGCI (Entry Time)
                if (value != CurveCompressionMode.Linear)
                {
                    _Program.Environment.SetFeatureValue(featureId, feature.DefaultFeatureValue);
                }
                else
                {
                    var featureValue = feature.Values.Where(v => v.Value.FeatureValueId == "Fast").FirstOrDefault();
                    _Program.Environment.SetFeatureValue(featureId, featureValue.Value);
                }
            }
        }

        /// <summary>
        /// Validate the parameters that are passed to the constructor and assign
        /// the fields accordingly
        /// </summary>
        private void ValidateAndAssignParameters(Program program, ISession session)
        {
            if (session == null)
            {
                throw new Exception("Session cannot be null");
            }

            if (program == null)
            {
                throw new Exception("Program cannot be null");
            }

            _Session = session;
            _Program = program;
        }

        /// <summary>
        /// Changes the compression feature in order to allow the UI to reflect
        /// those changes at the correct time
        /// </summary>
        /// <param name="value"></param>
        private void SetCompressionFeature(CurveCompressionMode value)
        {
            string featureId = "JALLERIX.CompressionMode";
            if (_Program.Environment != null && _Program.Environment.ContainsFeatureWithId(featureId))
            {
                // The value ID is the enum name, so product data must name its values exactly as
                // the CurveCompressionMode members.
                String featureValueId = value.ToString();
                // Lookup is by the feature's ID rather than its key, unlike the
                // ContainsFeatureWithId check above.
                var feature = _Program.Environment.Features.Where(f => f.Value.ID == featureId).FirstOrDefault();
                if (feature.Value != null && feature.Value.Values != null)
                {
                    var newVal = feature.Value.Values.Where(v => v.Value.FeatureValueId == featureValueId).FirstOrDefault();
                    // An unknown mode leaves the feature unchanged, which SetCompressionMode then
                    // treats as not applied.
                    if (newVal.Value != null)
                    {
                        _Program.Environment.SetFeatureValue(featureId, newVal.Value);
                    }
                }
            }
        }
        
        #endregion
    }
}
