using System.Collections.Generic;
using System.Linq;
using CyveZo.Fuse.Common;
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
            return IsTsgProduct() && HasDeviceOption(DeviceOptions.SupportsTSG);
        }

        /// <summary>
        /// Fits each active program afresh.
        /// </summary>
        private void InitialFit()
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
    }
}
