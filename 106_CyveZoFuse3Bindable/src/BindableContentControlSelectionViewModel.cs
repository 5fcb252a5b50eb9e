/*
 * Adds an IsSelected flag, false by default, to the generic content-control view model, which sits
 * alongside the non-generic selection class rather than deriving from it.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableContentControlSelectionViewModel<T> : BindableContentControlViewModel<T>, IBindableContentControlSelectionViewModel<T>
    {
        // Constructors //

        protected internal BindableContentControlSelectionViewModel() { }

        // End Constructors //



        // Public Properties //

        private bool _IsSelected = false;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set { SetProperty(ref _IsSelected, value); }
        }

        // End Public Properties //
    }
}
