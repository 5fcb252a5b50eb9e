using System.Windows;

namespace CyveZo.Fuse.UI.CustomControls
{
    /// <summary>
    /// Base of the wireless wizard's view model (no file held it; written from its one caller): a dependency object its
    /// window loads (and loads again on refresh).
    /// </summary>
    public abstract class ViewModel : DependencyObject
    {
        public abstract void Load();
    }
}
