/*
 * Shows wireless notification beeps: melody features in the "WirelessMelody" category are
 * presented as on/off, and one master model per side, keyed by the side's name, drives every
 * feature on that side. Masters are built lazily from the combined features. A master is enabled
 * when any child on its side is enabled, and its value comes from the first enabled child, or else
 * from the first combined feature. Listeners on each master push enabled state and value down to
 * the children, and a child being enabled flows back into its master. Masters are dropped when all
 * features go dirty, snapshotted as separately built sets, and copied between sides.
 */
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainFeatures;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.UI.Support.Models;
using CyveZo.Fuse.UI.Support.ViewModelSupport;
using CyveZo.Fuse3.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse.UI.CustomControls.BeepsVc.ViewModels
{
    public class WirelessBeepsViewModel : BeepsBaseViewModel
    {
        /// <summary>
        /// Built by BuildMasters, so the snapshot holds its own model objects rather than
        /// references to the live masters.
        /// </summary>
        private BindableHash<MelodyFeatureModel> _MastersSnapshot;
        private BindableHash<MelodyFeatureModel> _Masters;
        /// <summary>
        /// These match the keys CreateMaster uses, because both come from EarSide.ToString().
        /// </summary>
        private readonly string _LeftSide = EarSide.LEFT_EAR.ToString();
        private readonly string _RightSide = EarSide.RIGHT_EAR.ToString();

        public WirelessBeepsViewModel(IServiceFactory factory, Dictionary<EarSide, IMelodyPlayingService> melodyServices)
            : base(factory, melodyServices)
        {
            FeatureFilter = (f) => f.UICategory == "WirelessMelody" && f is MelodyFeature;
            MelodyMode = MelodyUIPresenter.BoolType;
            AddStrings(typeof(LocalStringIDs));
        }

        /// <summary>
        /// Built on first access, and built again after HandleAllDirty clears _Masters.
        /// </summary>
        public BindableHash<MelodyFeatureModel> Masters { get { return LazyLoadMasters(); } }

        protected override CombinedModel MakeHeader(object parameter)
        {
            return new CombinedModel(StringService.GetString(LocalStringIDs.WirelessNotification));
        }

        /// <summary>
        /// Holds one entry per combined feature, including null where a feature has no model on the
        /// side; callers filter out nulls.
        /// </summary>
        private List<FeatureModel> GetFeatureModelsOnSide(EarSide side)
        {
            var list = new List<FeatureModel>();
            foreach (var combined in CombinedFeatures)
            {
                list.Add(combined.GetFeatureOnSide(side));
            }
            return list;
        }

        private BindableHash<MelodyFeatureModel> LazyLoadMasters()
        {
            if (_Masters == null)
            {
                _Masters = BuildMasters();
            }

            return _Masters;
        }

        private BindableHash<MelodyFeatureModel> BuildMasters()
        {
            var result = new BindableHash<MelodyFeatureModel>();
            if (CombinedFeatures.Any())
            {
                CreateMaster(EarSide.LEFT_EAR, result);
                CreateMaster(EarSide.RIGHT_EAR, result);
            }

            return result;
        }

        private void CreateMaster(EarSide side, BindableHash<MelodyFeatureModel> masters)
        {
            // A side gets a master only when at least one combined feature has a model on it.
            if (CombinedFeatures.Any(f => f.GetFeatureOnSide(side) != null))
            {
                masters.Add(side.ToString(), new MelodyFeatureModel(new EmptyFeature() { Side = side }, null, null));
                SetMasterProperties(side, masters);
            }
        }

        private void SetMasterProperties(EarSide side, BindableHash<MelodyFeatureModel> masters)
        {
            FeatureModel defaultFeature = GetDefaultFeature(side);
            if (defaultFeature != null)
            {
                SetMasterOnSide(masters, defaultFeature);
            }
        }

        private FeatureModel GetDefaultFeature(EarSide side)
        {
            FeatureModel featureModel = null;
            // An enabled model is preferred. The fallback takes the first combined feature's model
            // on the side, which can be null; SetMasterProperties checks for that.
            var combined = CombinedFeatures.FirstOrDefault(f => f.GetFeatureOnSide(side) != null && f.GetFeatureOnSide(side).IsEnabled);
            if (combined != null)
            {
                featureModel = combined.GetFeatureOnSide(side);
            }
            else
            {
                featureModel = CombinedFeatures.FirstOrDefault().GetFeatureOnSide(side);
            }
            return featureModel;
        }

        private void SetMasterOnSide(BindableHash<MelodyFeatureModel> master, FeatureModel model)
        {
            EarSide side = model.Side;
            string secondaryKey = side.ToString();
            master[secondaryKey].Side = side;
            // Listeners are detached while the master is filled in, so these assignments do not
            // run the master handlers on the children. Reattaching afterwards also keeps a single
            // subscription.
            DetachListenersFromMaster(master[secondaryKey]);
            master[secondaryKey].IsEnabled = GetEnableStatus(side);
            // A value or last value that is not an int becomes 0 on the master.
            master[secondaryKey].Value = model.Value is int ? (int)model.Value : 0;
            master[secondaryKey].LastValue = model.LastValue is int ? (int)model.LastValue : 0;
            master[secondaryKey].MelodyMode = MelodyUIPresenter.PlayType;
            master[secondaryKey].IsUIEnabled = model.IsUIEnabled;
            AttachListenersToMaster(master[secondaryKey]);
        }

        private bool GetEnableStatus(EarSide side)
        {
            var enable = false;
            enable = CombinedFeatures.Any(f => f.GetFeatureOnSide(side) != null && f.GetFeatureOnSide(side).IsEnabled);
            return enable;
        }

        private void HandleMasterValueChanged(FeatureModel model)
        {
            // The master's value reaches only children that are enabled; disabled children keep
            // their own value.
            if (model != null)
            {
                ApplyToChildModels(m => { m.Value = model.Value; }, model.Side);
            }
        }

        private void HandleMasterIsEnabledChanged(FeatureModel model)
        {
            if (model != null)
            {
                EnableChildModels(model);
            }
        }

        /// <summary>
        /// Disabling the master disables every child on its side. Enabling it enables them all and
        /// copies the master's value into each.
        /// </summary>
        private void EnableChildModels(FeatureModel masterModel)
        {
            var models = GetFeatureModelsOnSide(masterModel.Side);
            var childModels = models;
            foreach (var model in (childModels ?? Enumerable.Empty<FeatureModel>()).Where(model => model != null))
            {
                model.IsEnabled = masterModel.IsEnabled;
                if (model.IsEnabled)
                {
                    model.Value = masterModel.Value;
                };
            }
        }

        private void ApplyToChildModels(Action<FeatureModel> modelAction, EarSide side)
        {
            // A null action is replaced by a no-op, so the loop runs safely but changes nothing.
            var action = modelAction ?? (m => { });

            var models = GetFeatureModelsOnSide(side);
            var childModels = models;
            foreach (var model in (childModels ?? Enumerable.Empty<FeatureModel>()).Where(model => model != null && model.IsEnabled))
            {
                action(model);
            }
        }

        private void AttachListenersToMaster(FeatureModel masterModel)
        {
            masterModel.EnabledChanged += HandleMasterIsEnabledChanged;
            masterModel.ValueChanged += HandleMasterValueChanged;
        }

        public void DetachListenersFromMaster(FeatureModel masterModel)
        {
            masterModel.EnabledChanged -= HandleMasterIsEnabledChanged;
            masterModel.ValueChanged -= HandleMasterValueChanged;
        }

        /// <summary>
        /// A child being enabled turns its side's master on through the OR, but a child being
        /// disabled never turns the master off. Listeners are off during the update so the master
        /// change does not cascade back to every child. A newly enabled child gets the master's
        /// value as its LastValue.
        /// </summary>
        protected override void HandleFeatureEnabledChanged(FeatureModel model)
        {
            if (model != null)
            {
                base.HandleFeatureEnabledChanged(model);
                string secondaryKey = model.Side.ToString();
                DetachListenersFromMaster(Masters[secondaryKey]);
                Masters[secondaryKey].IsEnabled |= model.IsEnabled;
                if (model.IsEnabled)
                {
                    model.LastValue = Masters[secondaryKey].Value;
                }
                AttachListenersToMaster(Masters[secondaryKey]);
            }
        }

        protected override void IncreaseDecrease(int step, EarSide side)
        {
            // The step goes to the master, whose value listener then passes the new value on to
            // the enabled children.
            FeatureModel model = Masters[side.ToString()];
            UpdateFeatureValue(step, model);
        }

        public override void CopyToSide(EarSide side)
        {
            base.CopyToSide(side);

            if (CombinedFeatures == null || Masters == null)
            {
                return;
            }

            // These placeholders are replaced for left and right; for any other side, the copy
            // runs between two empty models.
            var source = new FeatureModel(new EmptyFeature());
            var target = new FeatureModel(new EmptyFeature());

            if (side == EarSide.RIGHT_EAR)
            {
                source = Masters[_LeftSide];
                target = Masters[_RightSide];
            }
            else if (side == EarSide.LEFT_EAR)
            {
                source = Masters[_RightSide];
                target = Masters[_LeftSide];
            }

            CopySideToSide(source, target);
        }

        protected override void HandleAllDirty(EarSide side)
        {
            // Dropping the masters makes the next Masters access rebuild them from the refreshed
            // features.
            _Masters = null;
            base.HandleAllDirty(side);
        }

        public override void TakeSnapshot()
        {
            base.TakeSnapshot();
            _MastersSnapshot = BuildMasters();
        }

        public override void RevertToSnapshot()
        {
            base.RevertToSnapshot();
            // Each live master takes value and enabled state from the snapshot entry with the same
            // side key. Its listeners stay attached, so these assignments reach the children
            // through the master handlers when the model raises its events.
            foreach (MelodyFeatureModel melodyFeature in Masters.Values)
            {
                MelodyFeatureModel snapshotModel = _MastersSnapshot[melodyFeature.Side.ToString()];
                if (snapshotModel != null)
                {
                    melodyFeature.Value = snapshotModel.Value;
                    melodyFeature.IsEnabled = snapshotModel.IsEnabled;
                }
            }
        }

        public static class LocalStringIDs
        {
            public static readonly string WirelessNotification = "7534";
        }
    }
}
