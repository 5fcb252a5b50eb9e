using System.Windows;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Base of the wireless wizard's view model: a dependency object over
    /// its view (whose command bindings it adds), which its window loads (and loads again on refresh).
    /// </summary>
    public abstract class ViewModel : DependencyObject
    {
        protected ViewModel(FrameworkElement view)
        {
            View = view;
        }

        public FrameworkElement View { get; private set; }

        public abstract void Load();
    }
}
