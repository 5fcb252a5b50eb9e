/*
 * Base model holding the ear side shared by categories, problems and solutions.
 */
using CyveZo.Fuse.Common; 
using CyveZo.Fuse.TextBaseWizard;

namespace CyveZo.Fuse.UI.FittingControls.TBW.Models
{
	public class TBWBase
   {
      public EarSide Side { get; set; }    
   }
}
