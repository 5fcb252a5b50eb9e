/*
 * Adapts a feature for display: valid whenever one is set, visible only when it is set and reports
 * itself visible.
 */
using CyveZo.Fuse.DomainFeature.Interfaces;

namespace CyveZo.Fuse.UI.FittingControls.ViewModels
{
    public class BasicFeatureViewModel : AbsractFeatureViewModel
    {
        public IFeature Feature { get; set; }

        public override bool IsValid()
        {
            return Feature != null;
        }

        public override bool IsVisible
        {
            get { return Feature != null && Feature.IsVisible; }
        }
    }
}
