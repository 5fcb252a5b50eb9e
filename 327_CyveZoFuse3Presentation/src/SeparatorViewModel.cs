/*
 * Separator view model that adds a nullable brush and starts it as transparent instead of null.
 */
using CyveZo.Fuse3.Bindable;
using CyveZo.Fuse3.Bindable.Interfaces;
using CyveZo.Fuse3.Presentation.Interfaces;

namespace CyveZo.Fuse3.Presentation
{
    public class SeparatorViewModel : BindableSeparatorViewModel, ISeparatorViewModel
    {
        private PresentationBrush? _Brush;
        public PresentationBrush? Brush
        {
            get => _Brush;
            set => SetProperty(ref _Brush, value);
        }

        protected internal SeparatorViewModel() 
        {
            // Assigned through the property setter, so the base SetProperty helper stores it.
            Brush = PresentationBrush.Transparent;
        }
    }
}
