using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
	/// <summary>
	/// Base view model for text content elements; the font settings are nullable so that null can
	/// stand for not set on this element.
	/// </summary>
	public class BindableTextElementViewModel : BindableFrameworkContentElementViewModel
												, IBindableTextElementViewModel
    {
		private FontWeight? _FontWeight;
		private FontStyle? _FontStyle;

		public FontWeight? FontWeight
		{
			get { return _FontWeight; }
			set { SetProperty(ref _FontWeight, value); }
		}

		public FontStyle? FontStyle
		{
			get { return _FontStyle; }
			set { SetProperty(ref _FontStyle, value); }
		}

        // We need to use this when we use the control in XAML directly, for example <BindableViewModels.BindableTextBlockViewModel>
        public BindableTextElementViewModel() : base() { }
    }
}
