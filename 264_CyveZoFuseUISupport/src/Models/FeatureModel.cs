using System;
using System.Collections.Generic;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DomainFeature.Interfaces;

namespace CyveZo.Fuse.UI.Support.Models
{
    /// <summary>
    /// The state of one feature on one side as the views show it. A change made through Value or
    /// IsEnabled is told to ValueChanged or EnabledChanged (whose handlers write it to the feature);
    /// seeding from the feature is not.
    /// </summary>
    public class FeatureModel : PresentationBase
    {
        private object _Value;
        private bool _IsEnabled;
        private bool _IsUIEnabled;

        public event Action<FeatureModel> ValueChanged;

        public event Action<FeatureModel> EnabledChanged;

        public string Id { get; set; }

        public ObjectName Name { get; set; }

        public EarSide Side { get; set; }

        public Dictionary<string, IFeatureValue> Values { get; set; }

        public MelodyUIPresenter MelodyMode { get; set; }

        /// <summary>
        /// The value before the feature was last disabled, restored when it is enabled again.
        /// </summary>
        public object LastValue { get; set; }

        public virtual object Value
        {
            get { return _Value; }
            set
            {
                if (Equals(_Value, value))
                {
                    return;
                }

                _Value = value;
                RaisePropertyChanged(nameof(Value));
                ValueChanged?.Invoke(this);
            }
        }

        public virtual bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                if (_IsEnabled == value)
                {
                    return;
                }

                _IsEnabled = value;
                RaisePropertyChanged(nameof(IsEnabled));
                EnabledChanged?.Invoke(this);
            }
        }

        public bool IsUIEnabled
        {
            get { return _IsUIEnabled; }
            set
            {
                _IsUIEnabled = value;
                RaisePropertyChanged(nameof(IsUIEnabled));
            }
        }

        public FeatureModel(IFeature feature)
        {
            Seed(feature);
        }

        /// <summary>
        /// Takes the feature's id, name, side, values, value and enabled states.
        /// </summary>
        public virtual void SeedFromFeature(IFeature feature)
        {
            Seed(feature);
            RaiseAllPropertiesChanged();
        }

        private void Seed(IFeature feature)
        {
            if (feature == null)
            {
                return;
            }

            Id = feature.ID;
            Name = feature.Name;
            Side = feature.Side;
            Values = feature.Values;
            _Value = feature.Value;
            _IsEnabled = feature.Enabled;
            _IsUIEnabled = feature.UIEnabled;
        }
    }
}
