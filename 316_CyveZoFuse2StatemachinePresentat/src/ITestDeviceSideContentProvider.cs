/*
 * Declares per-ear test-device panels: a provider exposes a right and a left side view model, each
 * holding telecoil, program, simulation and status state.
 */
using CyveZo.Fuse3.Controls.Extended.Interfaces;
using CyveZo.Fuse3.Material;
using CyveZo.Fuse3.Theme;
using CyveZo.XPlatform.Common;

namespace CyveZo.Fuse2.StatemachinePresentation.ViewModels
{
	public interface ITestDeviceSideContentProvider : ISideContentProvider
	{
		ITestDeviceSideViewModel RightTestDeviceSideViewModel { get; }
		ITestDeviceSideViewModel LefTestDeviceSideViewModel { get; }
	}

	public interface ITestDeviceSideViewModel : ISideViewModel
	{
		/// <summary>
		/// Side is settable, so the interface does not tie its value to whether the instance is
		/// reached through the right or the left property.
		/// </summary>
		EarSide Side { get; set; }
		
		IObjectToggleSwitchViewModel TelecoilToggle { get; set; }
		bool IsProgramsEnabled { get; set; }
		bool IsSimulated { get; set; }
		bool IsStatusVisible { get; set; }
		MaterialSnackbarItem SnackbarItem { get; set; }
		ObjectName StatusMessage { get; set; }
		ProgressStates Status { get; set; }

		void AddPrograms(object content );
	}
}
