/*
 * Sets up navigation from a caller-supplied observable collection of navigation items together
 * with the express fit context.
 */
using CyveZo.Fuse2.ExpressFit.ExpressFitStateMachine;
using CyveZo.Fuse2.Controls.Support;
using System.Collections.ObjectModel;

namespace CyveZo.Fuse2.ExpressFit.ViewModels.Interfaces
{
    public interface IExpressFitNavigationController
    {
        void InitializeNavigation(ObservableCollection<NavigationItem> navigationItems, IExpressFitContext context);
    }
}
