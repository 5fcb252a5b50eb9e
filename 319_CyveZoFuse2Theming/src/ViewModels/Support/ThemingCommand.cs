using Prism.Commands;

namespace CyveZo.Fuse2.Theming.ViewModels.Support
{
    /// <summary>
    /// The theming context's save, load and user-mode commands: each runs the commands the pages
    /// registered with it.
    /// </summary>
    public class ThemingCommand : CompositeCommand
    {
    }
}
