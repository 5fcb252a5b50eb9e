using System.ComponentModel;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;

namespace CyveZo.Fuse.UI.FittingControls.ViewModels
{
    /// <summary>
    /// One ear's low-frequency bass boost (JALLERIX.LFBassboost) in the text-based wizard: the value
    /// its program's feature holds, told again whenever the feature changes.
    /// </summary>
    public class LowFrequencyBassBoostViewModel : BaseNotifyViewModel
    {
        private readonly IFeature _Feature;

        public LowFrequencyBassBoostViewModel(IFeature feature, IProgram program, ISession session, EarSide side)
        {
            _Feature = feature;
            Program = program;
            Side = side;
            if (_Feature != null)
            {
                _Feature.PropertyChanged += OnFeaturePropertyChanged;
            }
        }

        public EarSide Side { get; private set; }

        public IProgram Program { get; private set; }

        public object Value
        {
            get => _Feature?.Value;
            set
            {
                if (_Feature != null)
                {
                    _Feature.Value = value;
                }
            }
        }

        private void OnFeaturePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IFeature.Value))
            {
                RaisePropertyChanged(nameof(Value));
            }
        }

        protected override void ClearResourses()
        {
            base.ClearResourses();
            if (_Feature != null)
            {
                _Feature.PropertyChanged -= OnFeaturePropertyChanged;
            }
        }
    }
}
