/*
 * Wraps an audiogram as a combo box entry with separate display text; both properties raise change
 * notifications through Prism's SetProperty.
 */
using Prism.Mvvm;
using CyveZo.XPlatform.Curves;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
    public class AudiogramsComboBoxItemViewModel : BindableBase
    {
        private string _Content;
        private IAudiogram _Audiogram;

        public string Content
        {
            get => _Content;
            set => SetProperty(ref _Content, value);
        }

        public IAudiogram Audiogram
        {
            get => _Audiogram;
            set => SetProperty(ref _Audiogram, value);
        }

        public AudiogramsComboBoxItemViewModel(IAudiogram audiogram)
        {
            // The field is written directly, so no change notification fires here, and Content
            // stays null until it is set.
            _Audiogram = audiogram;
        }
    }
}
