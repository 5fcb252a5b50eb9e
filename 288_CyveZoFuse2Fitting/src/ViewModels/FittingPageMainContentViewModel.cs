/*
 * Declares a view model with no members of its own, built by passing two nulls to its base
 * constructor.
 */
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Fitting.ViewModels
{
    public class FittingPageMainContentViewModel : BaseViewModel
    {
        public FittingPageMainContentViewModel() : base(null, null)
        {
        }
    }
}
