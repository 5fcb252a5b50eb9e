/*
 * Shows the low-battery warning level as a header, with the low-battery steering flag as its
 * child. Each side's warning and steering models keep each other's enabled state in line through
 * the enabled-change handlers. A change to the Preset1Level value is copied, with its enabled
 * flag, into Preset2Level to Preset4Level on the same side. These handlers work on the Header
 * built by MakeHeader, so it has to exist before they can do anything.
 */
using System.Collections.Generic;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.UI.Support.Models;

namespace CyveZo.Fuse.UI.CustomControls.BeepsVc.ViewModels
{
    public class BatteryWarningViewMode : BeepsBaseViewModel
    {
        public BatteryWarningViewMode(IServiceFactory factory, Dictionary<EarSide, IMelodyPlayingService> melodyServices) : base(factory, melodyServices)
        { }

        protected override CombinedModel MakeHeader(object parameter = null)
        {
            // The warning level uses play mode and the steering flag uses the bool presenter, so
            // the child is shown as a toggle under the header.
            CombinedModel header = GetCombinedFeatureFromService("MelodyPlayer.LowBatWarningLevel", MelodyUIPresenter.PlayType);
            CombinedModel child = GetCombinedFeatureFromService("MelodyPlayer.LowBatterySteeringEnabled", MelodyUIPresenter.BoolType);
            header.Child = child;

            if (child != null)
            {
                // The child takes the header's overall enabled state. Each side's steering toggle
                // is enabled only when its stored bool is true; for example, a right value of
                // false disables the right toggle.
                child.IsEnabled = header.IsEnabled;
                if (child.RightFeature != null && child.RightFeature.Value is bool)
                    child.RightFeature.IsEnabled = (bool)child.RightFeature.Value;
                if (child.LeftFeature != null && child.LeftFeature.Value is bool)
                    child.LeftFeature.IsEnabled = (bool)child.LeftFeature.Value;
            }

            return header;
        }

        protected override void HandleFeatureEnabledChanged(FeatureModel model)
        {
            if (model == null)
                return;

            base.HandleFeatureEnabledChanged(model);

            // Turning the warning level on or off on one side drives the steering toggle on that
            // same side.
            if (model.Id == "MelodyPlayer.LowBatWarningLevel")
                AdjustLowBatterySteering(model);

            // A change to the steering toggle flows the other way and can re-enable the warning
            // level.
            if (model.Id == "MelodyPlayer.LowBatterySteeringEnabled")
                AdjustLowBatteryWarning(model);
        }

        protected override void HandleFeatureValueChanged(FeatureModel model)
        {
            if (model == null)
                return;

            base.HandleFeatureValueChanged(model);
            // The base handler runs first, and then any Preset1Level change is spread to the other
            // presets.
            AdjustPresetLevels(model);
        }

        void AdjustPresetLevels(FeatureModel model)
        {
            // Only a Preset1Level model that holds an int qualifies, so edits to any other feature
            // never touch presets 2 to 4.
            if (IsValidPreset1Model(model))
            {
                UpdateDomainFeatureBasedOnModel<int>("MelodyPlayer.Preset2Level", model);
                UpdateDomainFeatureBasedOnModel<int>("MelodyPlayer.Preset3Level", model);
                UpdateDomainFeatureBasedOnModel<int>("MelodyPlayer.Preset4Level", model);
            }
        }

        static bool IsValidPreset1Model(FeatureModel model)
        {
            return model != null
                && model.Id == "MelodyPlayer.Preset1Level"
                && model.Value != null
                && model.Value is int;
        }

        void UpdateDomainFeatureBasedOnModel<T>(string featureId, FeatureModel model)
        {
            if (featureId != null && model != null)
            {
                // The type test skips both writes when the value is not a T, so a value of the
                // wrong type never reaches the feature service.
                if (model.Value is T)
                {
                    // The enabled flag is written before the value, on the same side as the source
                    // model.
                    FeatureService.SetFeatureIsEnabled(featureId, model.Side, model.IsEnabled);
                    FeatureService.SetFeatureValue(featureId, model.Side, (T)model.Value);
                }
            }
        }

        void AdjustLowBatterySteering(FeatureModel model)
        {
            CombinedModel header = Header;

            if (header != null)
            {
                FeatureModel childModel = GetSideChildModel(model, header);

                if (childModel != null)
                {
                    // The warning level's enabled flag is copied into both the enabled state and
                    // the bool value of that side's steering child, so disabling the warning also
                    // switches steering off.
                    childModel.IsEnabled = model.IsEnabled;
                    childModel.Value = model.IsEnabled;
                }
            }
        }

        void AdjustLowBatteryWarning(FeatureModel model)
        {
            CombinedModel header = Header;
            if (header != null && model != null)
            {
                // The steering value follows its own enabled flag. Enabling steering turns the
                // same side's warning level back on if it was off, but disabling steering leaves
                // the warning as it is.
                model.Value = model.IsEnabled;
                FeatureModel sideModel = GetSideModel(model, header);
                if (sideModel != null && !sideModel.IsEnabled && model.IsEnabled)
                    sideModel.IsEnabled = model.IsEnabled;
            }
        }

        FeatureModel GetSideModel(FeatureModel model, CombinedModel header)
        {
            FeatureModel sideModel = null;
            // Any side other than right or left, such as NO_EARS, gives null, and callers then do
            // nothing.
            if (model.Side == EarSide.RIGHT_EAR)
                sideModel = header.RightFeature;
            else if (model.Side == EarSide.LEFT_EAR)
                sideModel = header.LeftFeature;

            return sideModel;
        }

        /// <summary>
        /// Returns null when header.Child is null; MakeHeader sets it from the steering feature.
        /// </summary>
        FeatureModel GetSideChildModel(FeatureModel model, CombinedModel header)
        {
            FeatureModel sideModel = null;
            if (header.Child == null)
                return sideModel;
            if (model.Side == EarSide.RIGHT_EAR)
                sideModel = header.Child.RightFeature;
            else if (model.Side == EarSide.LEFT_EAR)
                sideModel = header.Child.LeftFeature;

            return sideModel;
        }

        public override void CopyToSide(EarSide side)
        {
            // The header and its steering child are copied separately so that both reach the
            // target side.
            CopySingleCombinedFeature(Header, side);
            CopySingleCombinedFeature(Header.Child, side);
        }

        /// <summary>
        /// Only the header's feature on the given side is stepped; the steering child is left
        /// unchanged.
        /// </summary>
        protected override void IncreaseDecrease(int step, EarSide side)
        {
            if(Header != null)
            {
                var model = Header.GetFeatureOnSide(side);
                UpdateFeatureValue(step, model);
            }
        }
    }
}
