/*
 * Adds an IsSelected flag, false by default, to the non-generic content-control view model. The
 * generic selection class does not derive from this one, so it declares the same flag separately.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableContentControlSelectionViewModel : BindableContentControlViewModel, IBindableContentControlSelectionViewModel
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
