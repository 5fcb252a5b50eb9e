/*
 * Keeps one SideTsgModel's TSG settings consistent with each other and with related hearing
 * features. Initialize applies the modulation, steering and steering-option rules once and then
 * works out the profile. After that, the owner passes value changes to OnFeatureValueChanged and
 * option changes to OnFeatureValueOptionsChanged, and each feature id is routed to one handler.
 * Every handler reads and writes only through the shared _Model. CoerceValue clamps the two
 * max-volume limits against the noise level when asked, and OnNoiseLevelChanged applies the same
 * bounds to values already stored.
 */
using System;
using System.Linq;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.Tsg.Models;

namespace CyveZo.Fuse.UI.Tsg.BusinessLogic
{
    public class CorrelationLogic
    {
        /// <summary>
        /// The side model every rule reads from and writes to; it is assigned once, in the
        /// constructor.
        /// </summary>
        private SideTsgModel _Model;
        private readonly ArgumentValidator _Validator = new ArgumentValidator();

        public CorrelationLogic(SideTsgModel model)
        {
            // Rejects a null model up front, because every method below dereferences _Model
            // without checking.
            _Validator.VerifyNonNull(model);
            _Model = model;
        }

        /// <summary>
        /// Applies the rules that do not depend on a change, using a null program index. The order
        /// matters: the steering rules run before the option rules, and the profile is derived
        /// last.
        /// </summary>
        public void Initialize()
        {
            OnModulationAmplitudeChanged();
            OnVolumeControlChanged();
            OnVolumeControlOptionsChanged();
            // Custom is hidden from the profile choices, but OnProfileGroupChanged can still
            // select it when the current values match no preset.
            if (_Model.HasProfile)
            {
                var custom = _Model.GetFeatureValues<IFeatureValue>("TSG.Profile")
                                         .FirstOrDefault(v => v.FeatureValueId == TsgProfileId.Custom);
                if (custom != null)
                {
                    //NOTE: Immediate Correlation will be executed in either way, regardless it is hidden or not.
                    //because "Custom" is available value from the beginning and never created during session.
                    custom.IsVisible = false;
                }
                OnProfileGroupChanged();
            }
        }

        /// <summary>
        /// Forces EVFT.Mode to "Volume" in two cases: when TSG is on, or when the microphone is off
        /// for that program. In every other case the mode is left as it is.
        /// </summary>
        private void SetNoiseTrackerOff(int programIndex)
        {
            if (_Model.GetFeatureValue<bool>("TSG.Enabled", programIndex) || !_Model.GetFeatureValue<bool>("TSG.MicEnabled", programIndex))
            {
                _Model.SelectFeatureValue("EVFT.Mode", "Volume", programIndex);
            }

        }
        /// <summary>
        /// Clamps only the two max-volume features. Any other id gets back the value it passed in.
        /// Example: noise level 30, TSG.MaxVolIncrease 80 gives 70.
        /// </summary>
        public T CoerceValue<T>(string featureId, T value, int? programIndex = null)
        {
            var newValue = value;
            switch (featureId)
            {
                case "TSG.MaxVolDecrease":
                    newValue = CoerceMaxVolumeDecrease(value, programIndex);
                    break;
                case "TSG.MaxVolIncrease":
                    newValue = CoerceMaxVolumeIncrease(value, programIndex);
                    break;
            }
            return newValue;
        }

        /// <summary>
        /// Sets the lower bound at minus the noise level. With noise level 30, a request of -50
        /// becomes -30, while -10 passes through unchanged. The value goes through int, so T must
        /// be convertible to and from int.
        /// </summary>
        private T CoerceMaxVolumeDecrease<T>(T value, int? programIndex=null)
        {
            var newValue = (int)Convert.ChangeType(value, typeof(int));
            var noiseLevel = _Model.GetFeatureValue<int>("TSG.NoiseLevel", programIndex);

            if (newValue < 0 - noiseLevel)
            {
                newValue = 0 - noiseLevel;
            }
            return (T)Convert.ChangeType(newValue, typeof(T));
        }
        /// <summary>
        /// Sets the upper bound at 100 minus the noise level. With noise level 30, 80 becomes 70
        /// and 60 is kept. The upper bound shrinks as the noise level rises.
        /// </summary>
        private T CoerceMaxVolumeIncrease<T>(T value, int? programIndex=null)
        {
            var newValue = (int)Convert.ChangeType(value, typeof(int));
            var noiseLevel = _Model.GetFeatureValue<int>("TSG.NoiseLevel", programIndex);


            if (newValue > 100 - noiseLevel)
            {
                newValue = 100 - noiseLevel;
            }
            return (T)Convert.ChangeType(newValue, typeof(T));
        }
        public void OnFeatureValueChanged(IFeature feature)
        {
            // Does nothing while the model has its change events switched off, so changes made in
            // bulk do not set off correlation.
            if (!_Model.IsPropertyChangedEventEnabled)
            {
                return;
            }

            switch (feature.ID)
            {
                case "TSG.Enabled":
                    OnTsgEnabledChanged(feature.ProgramIndex);
                    break;
                case "TSG.MicEnabled":
                    OnMicEnabledChanged(feature.ProgramIndex);
                    break;
                // A new profile pushes its preset values into the filters and noise level. A
                // filter or noise change instead recomputes which profile matches.
                case "TSG.Profile":
                    OnProfileChanged(feature.ProgramIndex);
                    break;
                case "TSG.HighPassFilterFreq":
                    OnHighCutChanged(feature.ProgramIndex);
                    break;
                case "TSG.LowPassFilterFreq":
                    OnLowCutChanged(feature.ProgramIndex);
                    break;
                case "TSG.NoiseLevel":
                    OnNoiseLevelChanged(feature.ProgramIndex);
                    break;
                case "TSG.ModulationLevel":
                    OnModulationAmplitudeChanged(feature.ProgramIndex);
                    break;
                case "TSG.Steering":
                    OnVolumeControlChanged(feature.ProgramIndex);
                    break;
            }
        }

        /// <summary>
        /// Only the option set of TSG.Steering has a dependent rule: the visibility of the
        /// max-volume limits.
        /// </summary>
        public void OnFeatureValueOptionsChanged(string featureId)
        {
            if (featureId == "TSG.Steering")
            {
                OnVolumeControlOptionsChanged();
            }
        }

        private void OnTsgEnabledChanged(int programIndex)
        {
            if (_Model.GetFeatureValue<bool>("TSG.Enabled", programIndex))
            {
                OnTsgEnabled(programIndex);
            }
            else
            {
                OnTsgDisabled(programIndex);
            }
        }

        /// <summary>
        /// When TSG is enabled, 
        /// set TSG.MicEnabled off, disable T-Coil Noise Reduction and set EVFT/ VolumeControl and SwitchOff volume on/off.
        /// </summary>
        /// <param name="programIndex"></param>
        private void OnTsgEnabled(int programIndex)
        {
            // With streamer input, turning TSG on also switches the microphone path off.
            if (_Model.IsInputModeStreamer)
            {
                _Model.SetFeatureValue("TSG.MicEnabled", false, programIndex);
            }

            //As a TSG engine requirement we disable the Telecoil Noise Reduction feature (if it's enabled).
            _Model.SetFeatureEnabled("TeleCoilNoiseReduction", false, programIndex);
            SetNoiseTrackerOff(programIndex);
            // Reapplies the steering rules with a null program index, not the index of the program
            // that changed.
            OnVolumeControlChanged(null);
        }

        /// <summary>
        /// When TSG is disabled, set TSG.MicEnabled on.
        /// </summary>
        /// <param name="programIndex"></param>
        private void OnTsgDisabled(int programIndex)
        {
            // Sets the microphone back on and calls HandleMicEnabledChanged directly.
            // OnMicEnabledChanged would skip the work here, because TSG.Enabled is already false.
            if (!_Model.GetFeatureValue<bool>("TSG.MicEnabled", programIndex))
            {
                _Model.SetFeatureValue("TSG.MicEnabled", true, programIndex);
                HandleMicEnabledChanged(programIndex);
            }

            _Model.SetVolumSyncOnProgramToGlobal();
        }

        /// <summary>
        /// Ignores microphone changes while TSG is off, so the dependent features are only managed
        /// when TSG is on.
        /// </summary>
        internal void OnMicEnabledChanged(int programIndex)
        {
            if (_Model.GetFeatureValue<bool>("TSG.Enabled", programIndex))//only do something when TSG is enabled
            {
                HandleMicEnabledChanged(programIndex);
            }
        }

        /// <summary>
        /// Enables or disables five microphone-dependent features to match TSG.MicEnabled for the
        /// given program.
        /// </summary>
        private void HandleMicEnabledChanged(int programIndex)
        {
            _Model.SetFeatureEnabled("EVFT.Volume.GainDepths", _Model.GetFeatureValue<bool>("TSG.MicEnabled", programIndex), programIndex);
            _Model.SetFeatureEnabled("BeamWidthLevel", _Model.GetFeatureValue<bool>("TSG.MicEnabled", programIndex), programIndex);
            _Model.SetFeatureEnabled("NoiseTracker", _Model.GetFeatureValue<bool>("TSG.MicEnabled", programIndex), programIndex);
            _Model.SetFeatureEnabled("WindNoiseReduction.Mode", _Model.GetFeatureValue<bool>("TSG.MicEnabled", programIndex), programIndex);
            _Model.SetFeatureEnabled("Expansion", _Model.GetFeatureValue<bool>("TSG.MicEnabled", programIndex), programIndex);
        }

        /// <summary>
        /// A profile id with no entry in TsgProfile.Definitions, and a null selection, both leave
        /// the filters and the noise level untouched. The profile's LowCut goes to the high-pass
        /// filter and its HighCut to the low-pass filter.
        /// </summary>
        private void OnProfileChanged(int programIndex)
        {
            var profileName = _Model.GetFeatureValue<IFeatureValue>("TSG.Profile", programIndex);
            if (profileName != null)
            {
                var profile = TsgProfile.Definitions.FirstOrDefault(p => p.Id == profileName.FeatureValueId);
                if (profile != null)
                {
                    _Model.SelectFeatureValue("TSG.HighPassFilterFreq", profile.LowCut, programIndex);
                    _Model.SelectFeatureValue("TSG.LowPassFilterFreq", profile.HighCut, programIndex);
                    _Model.SetFeatureValue("TSG.NoiseLevel", profile.NoiseLevel, programIndex);
                }   
            }
        }
         
        private void OnHighCutChanged(int programIndex)
        {
            OnProfileGroupChanged(programIndex);
        }

        private void OnLowCutChanged(int programIndex)
        {
            OnProfileGroupChanged(programIndex);
        }

        /// <summary>
        /// Re-clamps the stored limits when the noise level changes. Example: noise 40 with
        /// MaxVolIncrease 70 stores 60, and MaxVolDecrease -50 stores -40. The profile is then
        /// recomputed, because the noise level is one of its three keys.
        /// </summary>
        private void OnNoiseLevelChanged(int programIndex)
        {
            var minDecrease =_Model.GetFeatureValue<int>("TSG.MaxVolDecrease", programIndex);
            var maxIncrease = _Model.GetFeatureValue<int>("TSG.MaxVolIncrease", programIndex);
            var noiseLevel = _Model.GetFeatureValue<int>("TSG.NoiseLevel", programIndex);

            if (minDecrease < 0 - noiseLevel)
            {
                _Model.SetFeatureValue("TSG.MaxVolDecrease", 0 - noiseLevel, programIndex);
            }
            if (maxIncrease > 100 - noiseLevel)
            {
                _Model.SetFeatureValue("TSG.MaxVolIncrease", 100 - noiseLevel, programIndex);
            }
            OnProfileGroupChanged(programIndex);
        }

        /// <summary>
        /// preset of high cut, low cut and noise level
        /// </summary>
        /// <param name="programIndex"></param>
        private void OnProfileGroupChanged(int? programIndex = null)
        {
            // Custom is the fallback. It is kept when either filter value is null or when no
            // definition matches all three of high cut, low cut and noise level.
            var correspondingProfile = TsgProfileId.Custom;
            var highCut = _Model.GetFeatureValue<IFeatureValue>("TSG.LowPassFilterFreq", programIndex);
            var lowCut = _Model.GetFeatureValue<IFeatureValue>("TSG.HighPassFilterFreq", programIndex);
            var noiseLevel = _Model.GetFeatureValue<int>("TSG.NoiseLevel", programIndex);

            if (highCut != null && lowCut != null)
            {
                var profile = TsgProfile.Definitions.FirstOrDefault(p =>
                    p.HighCut == highCut.FeatureValueId &&
                    p.LowCut == lowCut.FeatureValueId &&
                    p.NoiseLevel == noiseLevel);
                if (profile != null)
                {
                    correspondingProfile = profile.Id;
                }
            }
            _Model.SelectFeatureValue("TSG.Profile", correspondingProfile, programIndex);
        }

        /// <summary>
        /// Enable ModulationSpeed if ModulationLevel is not Off  
        /// </summary>
        /// <param name="programIndex"></param>
        private void OnModulationAmplitudeChanged(int? programIndex = null)
        {
            // A null level leaves ModulationSpeed's enabled state as it was.
            var level = _Model.GetFeatureValue<IFeatureValue>("TSG.ModulationLevel", programIndex);
            if (level != null)
            {
                _Model.SetFeatureEnabled("TSG.ModulationSpeed", level.FeatureValueId != "Off", programIndex);
            }
        }

        private void OnVolumeControlChanged(int? programIndex = null)
        {
            var volumeControl = _Model.GetFeatureValue<IFeatureValue>("TSG.Steering", programIndex);
            if (volumeControl != null)
            {
                switch (volumeControl.FeatureValueId)
                {
                    // The two environmental steering modes force EVFT.Mode to "Volume", switch the
                    // microphone on and lock it, so it cannot be turned off while they are
                    // selected.
                    case "Environmental":
                    case "VolumeControlEnv":
                        _Model.SelectFeatureValue("EVFT.Mode", "Volume", programIndex);
                        _Model.SetVolumSyncOnProgramToGlobal();
                        _Model.SetFeatureValue("TSG.MicEnabled", true, programIndex);
                        _Model.SetFeatureEnabled("TSG.MicEnabled", false, programIndex);
                        break;
                    default:
                        // Every other mode unlocks the microphone setting unless the input is a
                        // streamer. Unlike the branch above, it passes no program index.
                        _Model.SetVolumSyncOnProgramToGlobal();
                        _Model.SetFeatureEnabled("TSG.MicEnabled", !_Model.IsInputModeStreamer);
                        break;
                }
 
                // The max-volume limits can be edited only for VolumeControl and VolumeControlEnv.
                // This rule controls whether they are enabled, while OnVolumeControlOptionsChanged
                // controls whether they are visible.
                if (volumeControl.FeatureValueId == "VolumeControl" || volumeControl.FeatureValueId == "VolumeControlEnv")
                {
                    _Model.SetFeatureEnabled("TSG.MaxVolIncrease", true);
                    _Model.SetFeatureEnabled("TSG.MaxVolDecrease", true);
                }
                else
                {
                    _Model.SetFeatureEnabled("TSG.MaxVolIncrease", false);
                    _Model.SetFeatureEnabled("TSG.MaxVolDecrease", false);
                }
            }
        }

        private void OnVolumeControlOptionsChanged()
        {
            // A null option list counts as having no VolumeControl, so both limits are hidden.
            // VolumeControlEnv on its own does not make them visible.
            var volumeControlOptions = _Model.GetFeatureValues<IFeatureValue>("TSG.Steering");
            //MaxIncrease and MaxDecrease are dependant on VolumeControl
            var hasVolumeControlFeatureValue =
                volumeControlOptions != null &&
                volumeControlOptions.Any(o => o.FeatureValueId == "VolumeControl");

            if (hasVolumeControlFeatureValue)
            {
                _Model.SetFeatureIsVisible("TSG.MaxVolDecrease", true);
                _Model.SetFeatureIsVisible("TSG.MaxVolIncrease", true);
            }
            else
            {
                _Model.SetFeatureIsVisible("TSG.MaxVolDecrease", false);
                _Model.SetFeatureIsVisible("TSG.MaxVolIncrease", false);
            }
        }
    }
}
