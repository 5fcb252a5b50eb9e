/*
 * Makes a menu the main menu by default; a caller can set IsMainMenu to false after construction
 * for a menu that is not.
 */
using CyveZo.Fuse3.Bindable.Interfaces;

namespace CyveZo.Fuse3.Bindable
{
    public class BindableMenuViewModel<T> : BindableMenuBaseViewModel<T>, IBindableMenuViewModel<T>
    {
        private bool _IsMainMenu;

        public bool IsMainMenu
        {
            get { return _IsMainMenu; }
            set { SetProperty(ref _IsMainMenu, value); }
        }

        protected internal BindableMenuViewModel()
        {
            IsMainMenu = true;
        }
    }
}
