/*
 * Three reset choices, numbered 0 to 2: none, zero or defaults.
 */
using System.Timers;

namespace CyveZo.Fuse.UI.FittingControls.ViewModels
{
	public enum ResetOptions
	{
		ResetToNone = 0,
		ResetToZero = 1,
		ResetToDefaults = 2
	}
}
