/*
 * Adds a bindable Padding to the framework-element view model, with a way to re-announce Padding
 * after its thickness object is changed in place.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableControlViewModel : BindableFrameworkElementViewModel, IBindableControlViewModel
    {
        #region Fields

        private IBindableThickness _Padding;

        #endregion

        #region Properties

        public IBindableThickness Padding
        {
            get { return _Padding; }
            set { SetProperty(ref _Padding, value); }
        }

        #endregion

        #region Constructors

        protected internal BindableControlViewModel() { }

        #endregion

        #region Public Methods

        /// <summary>
        /// Call this after editing the existing IBindableThickness instance. No assignment happens
        /// in that case, so the setter never runs, and this raises the notification for Padding by
        /// name.
        /// </summary>
        public void UpdatePadding()
        {
            RaisePropertyChanged(nameof(Padding));
        }

        #endregion

    }
}
