/*
 * Declares an empty view model for the summary page's main content; it passes null to the
 * BaseViewModel constructor and adds nothing else.
 */
using CyveZo.Fuse2.UICommon;

namespace CyveZo.Fuse2.Summary.ViewModels
{
    public class SummaryPageMainContentViewModel : BaseViewModel
    {
        public SummaryPageMainContentViewModel() : base(null)
        {
        }
    }
}
