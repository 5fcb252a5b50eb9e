using System.Windows;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DeviceManager.UI.Views;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.UI.CustomControls.EarToEar;
using CyveZo.Fuse.UI.FittingControls.Views;
using CyveZo.Fuse.UI.Pediatrics.Views;
using CyveZo.Fuse.UI.TestDevice.Views;
using Cyvezo.Fuse.UI.Popups.Views;

namespace CyveZo.Talrelio
{
	/// <summary>
	/// The menu commands that open a window or start a flow: print, calibration, preferences, pediatric preferences,
	/// the device test, reset, update, ear-to-ear control, the target rule windows, auto relate, AutoREM, about and experience
	/// improvement.
	/// </summary>
	public partial class MenuCommands
	{
		partial void Print()
		{
			SummaryPage.PrintPreview(ConfigMan.Instance.StrServiceManager);
		}

		partial void Calibrate()
		{
			_WinSession().PerformCalibration();
		}

		partial void ShowResetInstrument()
		{
			new ResetInstrumentDialog(_Session(), ConfigMan.Instance.StrServiceManager, _WinSession().FrameWorkControllerInstance, EarSide.BOTH_EARS, ConnectionWindowState.FactoryReset).ShowDialog();
		}

		partial void ShowUpdateInstrument()
		{
			new ResetInstrumentDialog(_Session(), ConfigMan.Instance.StrServiceManager, _WinSession().FrameWorkControllerInstance, EarSide.NO_EARS, ConnectionWindowState.FirmwareReset).ShowDialog();
		}

		partial void ShowE2EMasterControl()
		{
			new E2EMasterControlWin(_Session(), ConfigMan.Instance.StrServiceManager).ShowDialog();
		}

		partial void ShowCustomTargetRules()
		{
			new CustomRuleWin(_Session(), ConfigMan.Instance.StrServiceManager).ShowDialog();
		}

		partial void ShowTargetRuleParams()
		{
			new FittingParametersWin(_Session(), ConfigMan.Instance.StrServiceManager, ParameterSource.Session, _Session().TargetRule.Type).ShowDialog();
		}

		partial void ShowAutoRemWizard()
		{
			_WinSession().ExecuteFittingAutoRemWizard();
		}

		partial void ShowAboutDSL()
		{
			new AboutDSLWin(ConfigMan.Instance.StrServiceManager).ShowDialog();
		}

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
