using System.ComponentModel;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainFeature.Interfaces;

namespace CyveZo.Fuse.UI.FittingControls.ViewModels
{
    /// <summary>
    /// One ear's low-frequency bass boost (JALLERIX.LFBassboost) in the text-based wizard and on 001's
    /// advanced-features page (a basic feature view model there): the value
    /// its program's feature holds, told again whenever the feature changes.
    /// </summary>
    public class LowFrequencyBassBoostViewModel : BasicFeatureViewModel, INotifyPropertyChanged
    {
        private readonly IFeature _Feature;

        public event PropertyChangedEventHandler PropertyChanged;

        public LowFrequencyBassBoostViewModel(IFeature feature, IProgram program, ISession session, EarSide side)
        {
            _Feature = feature;
            Feature = feature;
            Program = program;
            Side = side;
            if (_Feature != null)
            {
                _Feature.PropertyChanged += OnFeaturePropertyChanged;
            }
        }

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
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            if (_Feature != null)
            {
                _Feature.PropertyChanged -= OnFeaturePropertyChanged;
            }
        }
    }
}
