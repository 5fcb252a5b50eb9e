using CyveZo.Fuse.DomainFeature.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support.ViewModelSupport;
using CyveZo.Fuse.UI.Tsg.Common;
using CyveZo.Fuse.UI.Tsg.Models;

namespace CyveZo.Fuse.UI.Tsg.ViewModels
{
    /// <summary>
    /// One ear's TSG panel over its side model: the generator on or off, its profile and noise level
    /// within the tool's limits, and the link between the ears. The TSG features are noises
    /// only (the profiles), with no natural sound, so a side is always a standard TSG.
    /// </summary>
    public class SideTsgViewModel : ViewModelBase
    {
        private static class FeatureIds
        {
            public const string Enabled = "TSG.Enabled";
            public const string Profile = "TSG.Profile";
            public const string NoiseLevel = "TSG.NoiseLevel";
            public const string Synchronized = "E2E.TSG.EnvironmentalSynchronized";
        }

        private readonly SideTsgModel _Model;
        private bool _IsStereoEnabled;
        private double _Minimum = DefaultValue.MinNoiseLevel;
        private double _Maximum = DefaultValue.MaxNoiseLevel;
        private int _UpperCap = DefaultValue.NoiseLevelUpperCap;

        /// <summary>
        /// The side's "don't show again" answer, shared by both ears until the tool is reset.
        /// </summary>
        public static bool DontShowAgain { get; set; }

        public SideTsgViewModel(IStringServiceManager stringService, SideTsgModel model)
            : base(stringService)
        {
            _Model = model;
            _Model.FeaturePropertyChanged += OnFeaturePropertyChanged;
            _Model.StateChanged += OnStateChanged;
        }

        public bool IsInitializing { get; private set; }

        /// <summary>
        /// Reads the side's features again (the tool calls it when they all change).
        /// </summary>
        public void Initialize()
        {
            IsInitializing = true;
            try
            {
                _Model.Initialize();
                RaiseAllPropertiesChanged();
            }
            finally
            {
                IsInitializing = false;
            }
        }

        public bool IsVisible => _Model.IsVisible;

        public bool IsEnabled => _Model.IsEnabled;

        public bool? TsgEnabled
        {
            get => _Model.IsVisible && _Model.GetFeatureValue<bool>(FeatureIds.Enabled);
            set
            {
                if (value.HasValue && _Model.IsVisible)
                {
                    _Model.SetFeatureValue(FeatureIds.Enabled, value.Value);
                }
            }
        }

        public object Profile => _Model.HasProfile ? _Model.GetFeatureValue<object>(FeatureIds.Profile) : null;

        /// <summary>
        /// The noise level, kept within the minimum and the lower of the maximum and the upper cap.
        /// </summary>
        public double NoiseLevel
        {
            get => _Model.IsVisible ? _Model.GetFeatureValue<int>(FeatureIds.NoiseLevel) : Minimum;
            set
            {
                double top = System.Math.Min(Maximum, UpperCap);
                double level = value < Minimum ? Minimum : value > top ? top : value;
                _Model.SetFeatureValue(FeatureIds.NoiseLevel, (int)System.Math.Round(level));
            }
        }

        public double Minimum
        {
            get => _Minimum;
            set { _Minimum = value; RaisePropertyChanged(nameof(Minimum)); }
        }

        public double Maximum
        {
            get => _Maximum;
            set { _Maximum = value; RaisePropertyChanged(nameof(Maximum)); }
        }

        public int UpperCap
        {
            get => _UpperCap;
            set { _UpperCap = value; RaisePropertyChanged(nameof(UpperCap)); }
        }

        public bool IsTsgLinked
        {
            get => _Model.IsLinked;
            set { _Model.IsLinked = value; RaisePropertyChanged(nameof(IsTsgLinked)); }
        }

        public bool IsTsgLinkEnabled => _Model.IsLinkable;

        /// <summary>
        /// No natural sound is among the TSG features.
        /// </summary>
        public bool IsNaturalSounds => false;

        public bool IsStandardTSG => !IsNaturalSounds;

        public IFeature SelectedNatSound => null;

        public bool IsStereoEnabled
        {
            get => _IsStereoEnabled;
            set { _IsStereoEnabled = value; RaisePropertyChanged(nameof(IsStereoEnabled)); }
        }

        /// <summary>
        /// Takes the other ear's sound: its profile and noise level.
        /// </summary>
        public void CopyFrom(SideTsgViewModel source)
        {
            if (source == null || !_Model.IsVisible || !source._Model.IsVisible)
            {
                return;
            }
            if (_Model.HasProfile && source._Model.HasProfile)
            {
                _Model.SetFeatureValue(FeatureIds.Profile, source._Model.GetFeatureValue<object>(FeatureIds.Profile));
            }
            NoiseLevel = source.NoiseLevel;
        }

        /// <summary>
        /// The other ear's generator was switched on or off: read this ear's again.
        /// </summary>
        public void OnTsgEnabled(string propertyName, bool isInitializing)
        {
            if (propertyName == "Value" && !isInitializing)
            {
                RaisePropertyChanged(nameof(TsgEnabled));
                RaisePropertyChanged(PropertyNames.CheckStereoEnabled);
            }
        }

        private void OnFeaturePropertyChanged(string featureId, string propertyName)
        {
            switch (featureId)
            {
                case FeatureIds.Enabled:
                    RaisePropertyChanged(nameof(TsgEnabled));
                    RaisePropertyChanged(PropertyNames.IsTsgLinkEnabled);
                    break;
                case FeatureIds.Profile:
                    RaisePropertyChanged(nameof(Profile));
                    RaisePropertyChanged(PropertyNames.CheckStereoEnabled);
                    break;
                case FeatureIds.NoiseLevel:
                    RaisePropertyChanged(nameof(NoiseLevel));
                    break;
                case FeatureIds.Synchronized:
                    RaisePropertyChanged(nameof(IsTsgLinked));
                    break;
            }
        }

        private void OnStateChanged()
        {
            RaisePropertyChanged(nameof(IsEnabled));
        }

        protected override void ReleaseManagedResources()
        {
            _Model.FeaturePropertyChanged -= OnFeaturePropertyChanged;
            _Model.StateChanged -= OnStateChanged;
        }
    }
}
