/*
 * Fixes the combo box view model's type argument to a content-control view model of T and adds
 * nothing else; only subclasses or this assembly can construct it.
 */
namespace CyveZo.Fuse3.Bindable
{
    public class BindableSimpleComboBoxViewModel<T> :
        BindableComboBoxViewModel<Interfaces.IBindableContentControlViewModel<T>>,
        Interfaces.IBindableSimpleComboBoxViewModel<T>
    {
        #region Constructors

        protected internal BindableSimpleComboBoxViewModel()
        {
        }

        #endregion
    }
}
