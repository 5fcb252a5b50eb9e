using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.UI.Pediatrics.Views;
using CyveZo.Fuse.UI.TestDevice.Views;
using Cyvezo.Fuse.UI.Popups.Views;

namespace CyveZo.Talrelio
{
	/// <summary>
	/// The menu commands that open a window: preferences, pediatric preferences, the device test,
	/// auto relate, about and experience improvement.
	/// </summary>
	public partial class MenuCommands
	{
		partial void ShowPreferences()
		{
			new PreferencesWin(_Session(), _WinSession().FrameWorkControllerInstance, ConfigMan.Instance.StrServiceManager).ShowDialog();
		}

		partial void ShowPediatricPreferences()
		{
			new PediatricPreferencesDlg(_Session(), ConfigMan.Instance.StrServiceManager).ShowDialog();
		}

		partial void ShowTestDevice()
		{
			new TestDeviceDialog(_Session(), _WinSession().FrameWorkControllerInstance, ConfigMan.Instance.StrServiceManager, TestDeviceWindowState.TestModeConnected, new Size(0, 0), false).ShowDialog();
		}

		partial void ShowAutoRelate()
		{
			new PopupDialog(_Session(), _WinSession().FrameWorkControllerInstance, ConfigMan.Instance.StrServiceManager, PopupDialogs.AutoRelate).ShowDialog();
		}

		partial void ShowAboutTalrelio()
		{
			new AboutTalrelio().ShowDialog();
		}

		partial void ShowExperienceImprovement()
		{
			new ExperienceImprovementWindow().ShowDialog();
		}
	}
}
