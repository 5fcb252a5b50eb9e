using System.Windows.Input;
using CyveZo.Fuse2.Theming.Common;
using CyveZo.Fuse2.Theming.ViewModels.Support;
using CyveZo.Fuse2.UICommon;
using NavigationBaseViewModel = CyveZo.Fuse2.Theming.ViewModels.Support.NavigationBaseViewModel;

namespace CyveZo.Fuse2.Theming.ViewModels
{
    /// <summary>
    /// The theming tool: its pages (the "Theming" navigation items) and its save and load, which
    /// its view sets and which run the pages' own through the shared context.
    /// </summary>
    public class ThemingToolViewModel : NavigationBaseViewModel
    {
        public ThemingToolViewModel(ISyneNia syneNia)
            : base(syneNia, ThemingNavigationNames.THEMING)
        {
        }

        public ICommand SaveCommand { get; set; }

        public ICommand LoadCommand { get; set; }

        /// <summary>
        /// Loads the theme in the folder into every page.
        /// </summary>
        public new void Load(string path)
        {
            RegionContext?.ExecuteLoadRegisteredCommands(path);
        }
    }
}
