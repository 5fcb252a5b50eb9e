/*
 * Carries the yes-or-no answer from a recalculation confirmation dialog back to its caller.
 */
namespace CyveZo.Fuse2.Patient.Models
{
	public class ConfirmRecalculateDialogContext
	{
		public bool ShouldRecalculate { get; set; }
	}
}
