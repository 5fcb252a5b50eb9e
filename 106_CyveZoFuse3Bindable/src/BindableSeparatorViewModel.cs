/*
 * Separator control view model that adds no state and starts with IsEnabled false.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
	public class BindableSeparatorViewModel : BindableControlViewModel, IBindableSeparatorViewModel
	{
		protected internal BindableSeparatorViewModel()
		{
			IsEnabled = false;
		}
	}
}
