/*
 * Shows the Preset1Level melody feature as the header for program changes. Any enabled or value
 * change to Preset1Level is copied into Preset2Level to Preset4Level on the same side. A side
 * counts as able to change program only if it has a push button or is wireless. For a side that
 * cannot, this view model reports no features, refuses program-change feature models, and leaves
 * their names out of the name list.
 */
using System.Collections.Generic;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.UI.Support.Models;
using CyveZo.Fuse.DomainServices;

namespace CyveZo.Fuse.UI.CustomControls.BeepsVc.ViewModels
{
    public class ProgramChangeViewModel : BeepsBaseViewModel
    {
        public ProgramChangeViewModel(IServiceFactory factory, Dictionary<EarSide, IMelodyPlayingService> melodyServices)
                : base(factory, melodyServices)
        { }

        protected override CombinedModel MakeHeader(object parameter)
        {
            // The feature ID is passed as the parameter, so the base class builds the header from
            // that feature.
            return base.MakeHeader("MelodyPlayer.Preset1Level");
        }

        protected override void HandleFeatureEnabledChanged(FeatureModel model)
        {
            if (model == null)
                return;

            base.HandleFeatureEnabledChanged(model);
            // Preset spreading runs after the base handler, on enabled changes here and on value
            // changes below.
            AdjustPresets(model);
        }

        protected override void HandleFeatureValueChanged(FeatureModel model)
        {
            if (model == null)
                return;

            base.HandleFeatureValueChanged(model);
            AdjustPresets(model);
        }

        void AdjustPresets(FeatureModel model)
        {
            // Only a Preset1Level model holding an int is copied; for example, setting it to 5 on
            // the left ear writes 5 and its enabled flag into left presets 2, 3 and 4.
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
                // The type test keeps values of another type away from the feature service, and
                // the enabled flag is written before the value.
                if (model.Value is T)
                {
                    FeatureService.SetFeatureIsEnabled(featureId, model.Side, model.IsEnabled);
                    FeatureService.SetFeatureValue(featureId, model.Side, (T)model.Value);
                }
            }
        }

        public override void CopyToSide(EarSide side)
        {
            // Only the header is copied, because this view model sets no child.
            CopySingleCombinedFeature(Header, side);
        }

        protected override void IncreaseDecrease(int step, EarSide side)
        {
            if (Header != null)
            {
                var model = Header.GetFeatureOnSide(side);
                UpdateFeatureValue(step, model);
            }
        }

        /// <summary>
        /// A side that cannot change program reports no features at all, without asking the base
        /// class.
        /// </summary>
        protected override bool HasFeaturesOnSide(EarSide side)
        {
            bool hasFeatures = false;

            if (IsAbleToChangeProgram(side))
                hasFeatures = base.HasFeaturesOnSide(side);

            return hasFeatures;
        }

        bool IsAbleToChangeProgram(EarSide side)
        {
            bool isAbleToChangeProgram = false;
            var service = Factory.GetDeviceOptionsService();

            // Having either a push button or wireless on that side is enough.
            if (service.Exists(side, DeviceOptions.PushButton) || service.IsWireless(side))
            {
                isAbleToChangeProgram = true;
            }

            return isAbleToChangeProgram;
        }

        protected override FeatureModel GetFeatureModel(IEnumerable<FeatureModel> models, ObjectName featureName, MelodyUIPresenter melodyMode, EarSide side = EarSide.NO_EARS)
        {
            // The check applies only to a single left or right side, and only to program-change
            // features; all other cases fall through to the base lookup.
            if((side == EarSide.LEFT_EAR || side == EarSide.RIGHT_EAR)
                && IsProgramChangeFeature(featureName)
                && !IsAbleToChangeProgram(side))
            {
                return null;
            }

            return base.GetFeatureModel(models, featureName, melodyMode);
        }

        protected override void AddNames(List<ObjectName> feartureNames, IEnumerable<FeatureModel> models)
        {
            foreach (var model in models)
            {
                // A non-program-change model is always added. A program-change model is added only
                // when its side can change program, and each name is added once.
                if (model != null &&
                    (!IsProgramChangeFeature(model.Name) || IsAbleToChangeProgram(model.Side)))
                {
                    if (!feartureNames.Contains(model.Name))
                        feartureNames.Add(model.Name);
                }
            }
        }

        bool IsProgramChangeFeature(ObjectName featureName)
        {
            // A name matches if either its string ID equals ProgramChangeID or its string value
            // equals ProgramChange; a null name never matches.
            return featureName != null
                && (featureName.StringID == ProgramChangeID
                || featureName.StringValue == ProgramChange);
        }
    }
}
