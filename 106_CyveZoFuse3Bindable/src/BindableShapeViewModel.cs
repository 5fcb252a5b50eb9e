/*
 * Shape view model with no members of its own beyond a protected internal constructor.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableShapeViewModel : BindableFrameworkElementViewModel, IBindableShapeViewModel
	{
		protected internal BindableShapeViewModel()
		{
		}
	}
}
