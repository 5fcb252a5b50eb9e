/*
 * A view model with no members, built without a string service.
 */
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.AccessoryPairing.ViewModels
{
    public class SearchViewModel : BaseViewModel
    {
        public SearchViewModel() : base(null, null)
        {
        }
    }
}
