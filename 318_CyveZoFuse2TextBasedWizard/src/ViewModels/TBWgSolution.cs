/*
 * Leaf node wrapping one domain TBWSolution plus the inherited ear side.
 */
using CyveZo.Fuse3.DomainSupport;

namespace CyveZo.Fuse2.TextBasedWizard.ViewModels
{
    public class TBWgSolution : TBWgBase
    {
        public TBWgSolution() : base()
        { }

        public TBWSolution FuseSolution { get; set; }
    }
}
