/*
 * A wizard solution model that wraps a TextWizardSolution.
 */
using CyveZo.Fuse.TextBaseWizard;

namespace CyveZo.Fuse.UI.FittingControls.TBW.Models
{
	public class TBWSolution : TBWBase
   {
      public TextWizardSolution FuseSolution { get; set; }
   }
}
