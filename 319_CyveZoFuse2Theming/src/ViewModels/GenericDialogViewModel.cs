using Prism.Mvvm;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.Theming.ViewModels
{
    /// <summary>
    /// A dialog the theming tool shows (ShowGenericDialogViewEvent): its title and content.
    /// </summary>
    public class GenericDialogViewModel : BindableBase
    {
        public ObjectName Title { get; set; }

        public object Content { get; set; }
    }

    /// <summary>
    /// A message in a theming dialog: its title, state and button title.
    /// </summary>
    public class MessageViewModel : BindableBase
    {
        public ObjectName Title { get; set; }

        public ObjectName ButtonTitle { get; set; }

        public CyveZo.Fuse3.Theme.ProgressStates ProgressState { get; set; }
    }
}
