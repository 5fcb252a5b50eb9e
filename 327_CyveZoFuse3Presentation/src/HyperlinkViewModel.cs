/*
 * Hyperlink view model that adds optional font size, foreground brush and background brush to the
 * bindable hyperlink base. Each property is nullable and starts as null, and every setter stores
 * its value through the base SetProperty helper.
 */
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse3.Presentation
{
    public class HyperlinkViewModel : BindableHyperlinkViewModel, IHyperlinkViewModel
    {
        private FontSize? _FontSize;
        public FontSize? FontSize
        {
            get => _FontSize;
            set => SetProperty(ref _FontSize, value);
        }

        private PresentationBrush? _FontForeground;
        public PresentationBrush? FontForeground
        {
            get => _FontForeground;
            set => SetProperty(ref _FontForeground, value);
        }

        private PresentationBrush? _FontBackground;
        public PresentationBrush? FontBackground
        {
            get => _FontBackground;
            set => SetProperty(ref _FontBackground, value);
        }

        /// <summary>
        /// Code outside this assembly that is not a subclass obtains instances from
        /// PresentationFactory.CreateHyperlinkViewModel.
        /// </summary>
        protected internal HyperlinkViewModel() { }
    }
}
