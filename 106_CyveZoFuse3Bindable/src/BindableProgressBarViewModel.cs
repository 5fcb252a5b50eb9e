/*
 * Extends the range base with an IsIndeterminate flag that starts false; the Minimum, Maximum and
 * Value rules come from that base.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableProgressBarViewModel : BindableRangeBaseViewModel, IBindableProgressBarViewModel
    {
        private bool _IsIndeterminate;
        
        public bool IsIndeterminate
        {
            get { return _IsIndeterminate; }
            set { SetProperty(ref _IsIndeterminate, value); }
        }

        protected internal BindableProgressBarViewModel() { }
    }
}
