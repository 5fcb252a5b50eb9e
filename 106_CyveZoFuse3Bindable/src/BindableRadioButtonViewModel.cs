/*
 * Adds a group name to the toggle button base. The constructor sets it to an empty string, so it
 * is not null unless a caller assigns null.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableRadioButtonViewModel<T> : BindableToggleButtonViewModel<T>, IBindableRadioButtonViewModel<T>
    {
        private string _GroupName;

        public string GroupName
        {
            get { return _GroupName; }
            set { SetProperty(ref _GroupName, value); }
        }

        protected internal BindableRadioButtonViewModel()
        {
            GroupName = string.Empty;
        }
    }
}
