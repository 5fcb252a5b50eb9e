using System;
using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.DomainSupport;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.DomainFeatures;

namespace CyveZo.Fuse.Domain
{
    /// <summary>
    /// The product's device options and the features that come and go with them.
    /// </summary>
    public partial class ActiveProduct
    {
        /// <summary>
        /// Whether the product's options (filtered by what it offers) hold every bit of option.
        /// </summary>
        public bool HasDeviceOption(DeviceOptions option)
        {
            return _Options.HasValue && ((DeviceOptions)_Options.Value & option) == option;
        }

        /// <summary>
        /// Whether the program in that slot is a telecoil program (its environment has the
        /// telecoil feature).
        /// </summary>
        public bool IsTelcoilActive(int slotIndex)
        {
            return AvailablePrograms != null && slotIndex >= 0 && slotIndex < AvailablePrograms.Count &&
                   AvailablePrograms[slotIndex].CurrentEnvironment != null &&
                   AvailablePrograms[slotIndex].CurrentEnvironment.ContainsFeatureWithId("Tel");
        }

        public SysCurve GetMsgCurve()
        {
            return CurrentProgram != null ? CurrentProgram.MSGCurve : null;
        }

        /// <summary>
        /// Which Satisfy curves the screens show (the backing field is the product's own).
        /// </summary>
        public SatisfySelectedDisplayCurves SelectedSatisfyCurves
        {
            get { return _SelectedSatisfyCurves; }
            set
            {
                _SelectedSatisfyCurves = value;
                NotifyChange("SelectedSatisfyCurves");
            }
        }

        /// <summary>
        /// Buttons with their own volume and program events (the volume-down events with either the
        /// push button's or the volume-up events), as the controller tests the instrument.
        /// </summary>
        public bool HasMultiButtonSupport()
        {
            return HasHIFeatures("Os.VolumeDownLongEvent", "Os.VolumeDownShortEvent", "Os.ButtonLongEvent", "Os.ButtonShortEvent") ||
                   HasHIFeatures("Os.VolumeDownLongEvent", "Os.VolumeDownShortEvent", "Os.VolumeUpShortEvent", "Os.VolumeUpLongEvent");
        }

        /// <summary>
        /// One push button with short- and long-press events, and no volume buttons.
        /// </summary>
        public bool HasSinglePushButtonWithMultiButtonSupport()
        {
            return !HasMultiButtonSupport() && HasHIFeatures("Os.ButtonShortEvent", "Os.ButtonLongEvent");
        }

        /// <summary>
        /// The instrument's push button has neither its short nor its long press set to act.
        /// </summary>
        private bool HasMultiButtonControlDisabledPushButton()
        {
            return "None".Equals(_FrameWorkController.GetInstrumentFeature(EarSide, "Os.ButtonShortEvent")) &&
                   (!_FrameWorkController.HasFeatureOnInstrument(EarSide, "Os.ButtonLongEvent") ||
                    "None".Equals(_FrameWorkController.GetInstrumentFeature(EarSide, "Os.ButtonLongEvent")));
        }

        /// <summary>
        /// A product with TSG features and the TSG option.
        /// </summary>
        private bool CanEnableTsgOnProgramOnInitialFit()
        {
            return IsTsgProduct() && HasDeviceOption(DeviceOptions.TSG);
        }

        /// <summary>
        /// Fits each active program afresh.
        /// </summary>
        public void InitialFit()
        {
            foreach (ProgramSlot slot in AvailablePrograms.Where(s => s != null && s.IsActive).ToList())
            {
                slot.InitialFit();
            }
        }

        /// <summary>
        /// The current program's environment is all-around soft switching.
        /// </summary>
        public bool IsSoftSwitchingActive()
        {
            return CurrentProgram != null && CurrentProgram.Environment != null && CurrentProgram.Environment.IsAllAroundSoftSwithching();
        }

        /// <summary>
        /// The push button's short press acts (its default) or does nothing (None), as
        /// IsPushButtonEnabled reads it.
        /// </summary>
        private void EnableDisablePushButton(bool enable)
        {
            if (HIFeatures == null || !HIFeatures.ContainsKey("Os.ButtonShortEvent"))
            {
                return;
            }
            Feature button = HIFeatures["Os.ButtonShortEvent"];
            object value = enable ? button.DefaultFeatureValue : button.GetFeatureValueBasedOnID("None");
            if (value != null)
            {
                button.Value = value;
            }
        }

        private bool HasHIFeatures(params string[] featureIds)
        {
            return HIFeatures != null && featureIds.All(HIFeatures.ContainsKey);
        }

        /// <summary>
        /// The TSG features (UI category TSG) leave the instrument features, kept aside to come
        /// back when the option does.
        /// </summary>
        private void RemoveTsgFeature()
        {
            if (HIFeatures == null)
            {
                return;
            }
            foreach (Feature feature in HIFeatures.Values.Where(f => f.UICategory == "TSG").ToList())
            {
                _tsgFeaturesToRemove.Add(feature);
                HIFeatures.Remove(feature.ID);
            }
        }

        private void AddFeatures(IEnumerable<Feature> features)
        {
            if (HIFeatures == null)
            {
                return;
            }
            foreach (Feature feature in features.Where(f => !HIFeatures.ContainsKey(f.ID)))
            {
                HIFeatures.Add(feature.ID, feature);
            }
        }
            private static readonly string[] _VolumeButtonEvents = { "Os.VolumeUpShortEvent", "Os.VolumeDownShortEvent" };

        /// <summary>
        /// The volume control is on where the instrument's volume buttons act (a short press not
        /// set to None); on an instrument without them, where the programs' VolumeControl is on
        /// in most programs.
        /// </summary>
        public bool IsVolumeControlEnabled()
        {
            if (_FrameWorkController != null && _VolumeButtonEvents.Any(e => _FrameWorkController.HasFeatureOnInstrument(EarSide, e)))
            {
                return _VolumeButtonEvents.Any(e => _FrameWorkController.HasFeatureOnInstrument(EarSide, e) &&
                                                    !"None".Equals(_FrameWorkController.GetInstrumentFeature(EarSide, e)));
            }
            return GetVCState() == VCState.Blended;
        }

        /// <summary>
        /// The volume buttons' short presses act (their defaults) or do nothing (None); unless
        /// the volume-control features are being removed, the programs' VolumeControl follows.
        /// </summary>
        private void EnableDisableVolumeControl(bool enable, bool removeFeatures = false)
        {
            foreach (string featureId in _VolumeButtonEvents.Where(e => HIFeatures != null && HIFeatures.ContainsKey(e)))
            {
                Feature button = HIFeatures[featureId];
                object value = enable ? button.DefaultFeatureValue : button.GetFeatureValueBasedOnID("None");
                if (value != null)
                {
                    button.Value = value;
                }
            }
            if (!removeFeatures && HasFeature("VolumeControl"))
            {
                UpdateAllFeatureValues("VolumeControl", enable);
            }
        }

        /// <summary>
        /// Switches the instrument control the feature names: the volume control (with its
        /// programs' VC state where bSoundLevel asks) or the push button; the other pediatric
        /// options have no control on the instrument.
        /// </summary>
        public void EnableOrDisableHearingInstrumentControls(PediatricHIFeatures hiFeatureType, bool enableOrDisable, bool bSoundLevel = true)
        {
            switch (hiFeatureType)
            {
                case PediatricHIFeatures.VolumeControl:
                    EnableDisableVolumeControl(enableOrDisable, removeFeatures: !bSoundLevel);
                    break;
                case PediatricHIFeatures.ManualProgramSwitch:
                    EnableDisablePushButton(enableOrDisable);
                    break;
            }
        }

        /// <summary>
        /// The hearing-instrument options of the client's age group (pediatric preferences) are
        /// applied to the instrument's controls.
        /// </summary>
        public void ProcessHearingInstrumentOptionsForPediatrics()
        {
            PediatricsPreferences preferences = Session.Instance.PediatricsPreferences;
            AgeGroupDefaults ageGroup = preferences != null ? preferences.GetAgeGroupDefaults(Session.Instance.ClientFittingMode) : null;
            if (ageGroup == null || ageGroup.HearingInstrumentOptions == null)
            {
                return;
            }
            foreach (PreferenceBool option in ageGroup.HearingInstrumentOptions)
            {
                PediatricHIFeatures feature;
                if (PediatricPreferencesConstants.HearingInstrumentNameStringIDs.TryGetValue(option.ID, out feature))
                {
                    EnableOrDisableHearingInstrumentControls(feature, option.Value, true);
                }
            }
        }

        /// <summary>
        /// After the client fitting mode (the client's age group) changes: the age group's
        /// instrument options apply and the active programs are fitted afresh.
        /// </summary>
        public void AdjustProgramsForClientFittingModeChanges()
        {
            ProcessHearingInstrumentOptionsForPediatrics();
            InitialFit();
        }

        /// <summary>
        /// One pass over the frequent environments' default names from startFromIndex back to
        /// slot 1: a non-DAI environment moves in front of a DAI one just before it.
        /// </summary>
        private void AdjustSlotsForDAI(int startFromIndex)
        {
            for (int i = Math.Min(startFromIndex, AvailablePrograms.Count - 1); i > 0; i--)
            {
                ProgramSlot slot = AvailablePrograms[i];
                ProgramSlot previous = AvailablePrograms[i - 1];
                if (slot != null && previous != null && slot.IsAvailable && previous.IsAvailable &&
                    !string.IsNullOrEmpty(slot.DefaultEnvironmentName) && !IsDAIName(slot.DefaultEnvironmentName) &&
                    IsDAIName(previous.DefaultEnvironmentName))
                {
                    string name = previous.DefaultEnvironmentName;
                    previous.DefaultEnvironmentName = slot.DefaultEnvironmentName;
                    slot.DefaultEnvironmentName = name;
                }
            }
        }

        /// <summary>
        /// After a read of the logged data, the programs' views learn of the new ADL on the main
        /// thread.
        /// </summary>
        private void SyncADLProgramsOnMain()
        {
            if (ThreadManager.MainThread != null && !ThreadManager.MainThread.CheckAccess())
            {
                ThreadManager.MainThread.Invoke(new System.Action(() => NotifyChange("ADL")));
            }
            else
            {
                NotifyChange("ADL");
            }
        }
            /// <summary>
        /// The product has a volume control or the volume beeps (the melodies of a volume change
        /// or limit).
        /// </summary>
        public bool HasVCOrBeepFeatures()
        {
            return HasFeature("VolumeControl") || HasFeature("MelodyPlayer.VolumeChangeLevel") || HasFeature("MelodyPlayer.VolumeLimitLevel");
        }
    }
}
