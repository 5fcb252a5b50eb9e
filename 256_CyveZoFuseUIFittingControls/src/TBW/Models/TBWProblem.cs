/*
 * A wizard problem that wraps a TextWizardProblem and holds its solutions keyed by long. The
 * constructor starts with an empty dictionary.
 */
using CyveZo.Fuse.Common; 
using CyveZo.Fuse.TextBaseWizard;

namespace CyveZo.Fuse.UI.FittingControls.TBW.Models
{
	public class TBWProblem : TBWBase
   {
      /// <summary>
      /// Not null after construction unless a caller assigns null.
      /// </summary>
      public ObservableDictionary<long, TBWSolution> Solutions { get; set; }      
      public TextWizardProblem FuseProblem { get; set; }

      public TBWProblem ()
      {
         Solutions = new ObservableDictionary<long, TBWSolution>();
      }
   }
}
