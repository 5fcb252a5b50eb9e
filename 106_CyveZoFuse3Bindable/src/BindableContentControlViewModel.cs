/*
 * Typed content-control view model whose Content setter also drives IsVisible, plus a stored flag
 * for binding the content to a tooltip.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableContentControlViewModel<T> : BindableContentControlViewModel, IBindableContentControlViewModel<T>
    {
        // Constructors //

        protected internal BindableContentControlViewModel() { }

        // End Constructors //



        // Public Properties //

        private T _Content;
        public T Content
        {
            get { return _Content; }
            set 
            { 
                SetProperty(ref _Content, value);

                // Runs after SetProperty on every assignment, even when the value is unchanged. A
                // string shows only if it contains a character other than whitespace, so "" and "
                // " hide the control and "a" shows it. Any other type shows when it is non-null;
                // for a value type such as int this is always true, so 0 still shows.
                IsVisible = value is string ? !string.IsNullOrWhiteSpace(value?.ToString()) : value != null;
            }
        }

        private bool _IsContentBoundToToolTip;
        public bool IsContentBoundToToolTip
        {
            get { return _IsContentBoundToToolTip; }
            set { SetProperty(ref _IsContentBoundToToolTip, value); }
        }

        // End Public Properties //
    }
}
