using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support.Interfaces;
using CyveZo.Fuse.UI.Support.Models;
using CyveZo.Fuse.UI.Support.ViewModelSupport;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveZo.Fuse.UI.CustomControls.BeepsVc.ViewModels
{
    /// <summary>
    /// One ear's feature list (BeepsBuilder.BuildListViewModel): the factory's models of the side under
    /// the filter; a model's change is set on the feature service, as BeepsBaseViewModel does.
    /// </summary>
    public class FeaturesListViewModel : ViewModelBase, IFeaturesListViewModel
    {
        private readonly IFeatureModelFactory _FeatureFactory;
        private readonly IFeatureService _FeatureService;
        private Func<IFeature, bool> _FeaturesFilter;
        private List<FeatureModel> _Features = new List<FeatureModel>();
        private Dictionary<string, (bool IsEnabled, object Value)> _Snapshot;

        public FeaturesListViewModel(IFeatureModelFactory featureFactory, IFeatureService featureService, IStringServiceManager stringService, EarSide side) : base(stringService)
        {
            Validator.VerifyParamsNonNull(featureFactory, featureService);
            _FeatureFactory = featureFactory;
            _FeatureService = featureService;
            Side = side;
            Load();
        }

        public EarSide Side { get; }

        public IEnumerable<FeatureModel> Features => _Features;

        public bool HasFeatures => _Features.Count > 0;

        public Func<IFeature, bool> FeaturesFilter
        {
            get => _FeaturesFilter;
            set { _FeaturesFilter = value; Load(); }
        }

        private void Load()
        {
            foreach (var model in _Features)
            {
                model.EnabledChanged -= HandleEnabledChanged;
                model.ValueChanged -= HandleValueChanged;
            }
            _Features = (_FeatureFactory.GetModels(Side, _FeaturesFilter) ?? Enumerable.Empty<FeatureModel>()).ToList();
            foreach (var model in _Features)
            {
                model.EnabledChanged += HandleEnabledChanged;
                model.ValueChanged += HandleValueChanged;
            }
            RaisePropertyChanged(nameof(Features));
            RaisePropertyChanged(nameof(HasFeatures));
        }

        private void HandleEnabledChanged(FeatureModel model) => _FeatureService.SetFeatureIsEnabled(model.Id, model.Side, model.IsEnabled);

        private void HandleValueChanged(FeatureModel model) => _FeatureService.SetFeatureValue(model.Id, model.Side, model.Value);

        /// <summary>The other list's features by id: enabled state always, the value only when enabled.</summary>
        public void CopyFrom(IFeaturesListViewModel viewModelToCopy)
        {
            Validator.VerifyParamsNonNull(viewModelToCopy);
            foreach (var source in viewModelToCopy.Features)
            {
                var target = _Features.FirstOrDefault(f => f.Id == source.Id);
                if (target == null)
                {
                    continue;
                }
                target.IsEnabled = source.IsEnabled;
                if (source.IsEnabled)
                {
                    target.Value = source.Value;
                }
            }
        }

        public void TakeSnapshot() => _Snapshot = _Features.ToDictionary(f => f.Id, f => (f.IsEnabled, f.Value));

        public void RevertToSnapshot()
        {
            if (_Snapshot == null)
            {
                return;
            }
            foreach (var model in _Features)
            {
                if (_Snapshot.TryGetValue(model.Id, out var saved))
                {
                    model.IsEnabled = saved.IsEnabled;
                    model.Value = saved.Value;
                }
            }
        }
    }
}
