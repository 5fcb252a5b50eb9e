/*
 * Typed content-presenter view model whose Content setter also decides IsVisible, the same way the
 * typed content control does.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableContentPresenterViewModel<T> : BindableContentPresenterViewModel, IBindableContentPresenterViewModel<T>
    {
        // Constructors //

        protected internal BindableContentPresenterViewModel() { }

        // End Constructors //



        // Public Properties //

        private T _Content;
        public T Content
        {
            get { return _Content; }
            set
            {
                SetProperty(ref _Content, value);

                // A string shows only if it contains a character other than whitespace, and any
                // other value shows when it is non-null. For example, null or "  " hides the
                // presenter and "x" shows it.
                IsVisible = value is string ? !string.IsNullOrWhiteSpace(value?.ToString()) : value != null;
            }
        }

        // End Public Properties //
    }
}
