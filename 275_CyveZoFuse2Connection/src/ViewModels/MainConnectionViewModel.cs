/*
 * Declares an empty connection view model that passes null for both base constructor arguments and
 * adds no members.
 */
using CyveZo.Fuse2.Connection.ViewModels.Interfaces;
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Connection.ViewModels
{
    public class MainConnectionViewModel : BaseViewModel, IMainConnectionViewModel
    {
        public MainConnectionViewModel() : base(null, null)
        {

        }
    }
}
