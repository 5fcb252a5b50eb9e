/*
 * A wizard category that wraps a TextWizardCategory and holds its problems keyed by long. The
 * constructor starts with an empty dictionary.
 */
using CyveZo.Fuse.Common; 
using CyveZo.Fuse.TextBaseWizard;

namespace CyveZo.Fuse.UI.FittingControls.TBW.Models
{
	public class TBWCategory : TBWBase
   {
      /// <summary>
      /// Not null after construction unless a caller assigns null.
      /// </summary>
      public ObservableDictionary<long, TBWProblem> Problems { get; set; }
      public TextWizardCategory FuseCategory { get; set; }

      public TBWCategory ()
      {
         Problems = new ObservableDictionary<long, TBWProblem> ();
      }
   }
}
