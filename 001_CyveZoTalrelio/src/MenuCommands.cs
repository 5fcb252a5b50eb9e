using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Library.UndoRedo;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Talrelio
{
	/// <summary>
	/// The commands of Talrelio's menus (TalrelioMenuViewModel's entries) and their shortcuts. A
	/// preference entry passes its CommandViewModel as the parameter: the command sets the
	/// session's value from it and calls the entry back. The commands that open a window or
	/// start a flow do so in MenuCommands.Dialogs.cs.
	/// </summary>
	public partial class MenuCommands
	{
		private readonly Func<ISession> _Session;
		private readonly Func<WinSession> _WinSession;

		public MenuCommands()
			: this(() => Session.Instance, () => WinSession.Instance)
		{
		}

		private MenuCommands(Func<ISession> session, Func<WinSession> winSession)
		{
			_Session = session;
			_WinSession = winSession;

			File_SaveFitting = new DelegateCommand(() => _WinSession().Save(), HasActiveProducts, new KeyGesture(Key.S, ModifierKeys.Control));
			File_Print = new DelegateCommand(() => Print(), HasActiveProducts, new KeyGesture(Key.P, ModifierKeys.Control));
			File_Exit = new DelegateCommand(() => Application.Current.MainWindow.Close());
			EditUndo = new DelegateCommand(() => UndoRedo.UndoChange(), () => UndoRedo.Instance.CanUndo, new KeyGesture(Key.Z, ModifierKeys.Control));
			EditRedo = new DelegateCommand(() => UndoRedo.RedoChange(), () => UndoRedo.Instance.CanRedo, new KeyGesture(Key.Y, ModifierKeys.Control));
			EditPreferences = new DelegateCommand(() => ShowPreferences());
			EditPediatricPreferences = new DelegateCommand(() => ShowPediatricPreferences(), () => _Session().IsPediatricFittingModeEnabled);

			View_SetLanguage = new DelegateCommand<CommandViewModel>(vm => SetPreference(vm, () => _Session().Language = vm.PreferenceValue.ID), IsPreferenceEntry);
			View_SetCoupler = new DelegateCommand<CommandViewModel>(vm => SetPreference(vm, () => _Session().CouplerType = vm.PreferenceValue), IsPreferenceEntry);
			View_SetStimulus = new DelegateCommand<CommandViewModel>(vm => SetPreference(vm, () => _Session().StimulusType = (StimulusTypes)Enum.Parse(typeof(StimulusTypes), vm.PreferenceValue.ID)), IsPreferenceEntry);
			Navigate = new DelegateCommand<object>(id => _WinSession().Navigate((NavigationIDs)id), CanNavigate);

			Instrument_Connect = new DelegateCommand(() => _WinSession().Connect(), () => _Session().CanConnect);
			Instrument_Read = new DelegateCommand(() => _WinSession().ReadHI(), () => CanRead(_Session()));
			Instrument_Reconfigure = new DelegateCommand(() => _WinSession().Reconfigure(), HasConnectedProducts);
			Instrument_Feedback_Calibrate = new DelegateCommand(() => Calibrate(), HasConnectedProducts);
			Instrument_TestDevice = new DelegateCommand(() => ShowTestDevice(), HasConnectedProducts);
			Instrument_ResetFactory = new DelegateCommand(() => ShowResetInstrument(), HasConnectedProducts);
			Instrument_UpdateInstrument = new DelegateCommand(() => ShowUpdateInstrument(), HasConnectedProducts);
			Instrument_E2EMasterControl = new DelegateCommand(() => ShowE2EMasterControl(), () => CanUseE2E(_Session()));
			Instrument_MuteLeft = new DelegateCommand<object>(vm => ToggleMute(EarSide.LEFT_EAR), vm => CanMute(_Session(), EarSide.LEFT_EAR));
			Instrument_MuteRight = new DelegateCommand<object>(vm => ToggleMute(EarSide.RIGHT_EAR), vm => CanMute(_Session(), EarSide.RIGHT_EAR));
			Instrument_UniteAccessories = new DelegateCommand<object>(id => _WinSession().Navigate((NavigationIDs)id), CanNavigate);
			Instrument_BluetoothDevices = new DelegateCommand<object>(id => _WinSession().Navigate((NavigationIDs)id), CanNavigate);

			Fitting_HeaderItem = new DelegateCommand(() => { });
			Fitting_SetTargetRule = new DelegateCommand<CommandViewModel>(vm => SetPreference(vm, () => _Session().TargetRule = (RulePreferenceValue)vm.PreferenceValue), vm => vm != null && vm.PreferenceValue is RulePreferenceValue);
			Fitting_CustomTargetRule = new DelegateCommand<CommandViewModel>(vm => { ShowCustomTargetRules(); vm?.CommandCallback?.Invoke(); });
			Fitting_ShowTargetRuleParams = new DelegateCommand(() => ShowTargetRuleParams(), HasActiveProducts);
			Fitting_BinauralCorrection = new DelegateCommand(() => ShowBinauralCorrection(), () => _Session().IsBinaural && _Session().FittingRuleManager.CanApplyBinauralCorrection(_Session().TargetRule));
			Fitting_ReadFromHost = new DelegateCommand(() => _WinSession().LoadFromHost(false), () => _Session().CanLoadFromHost());
			Fitting_AutoRelate = new DelegateCommand(() => ShowAutoRelate(), HasConnectedProducts);
			Fitting_AutoREM_Wizard = new DelegateCommand(() => ShowAutoRemWizard(), HasConnectedProducts);
			Fitting_AutoRemReset = new DelegateCommand(() => ShowAutoRemReset(), HasActiveProducts);
			Fitting_ResetToInitialFit = new DelegateCommand(() => _WinSession().PerformInitialFit(EarSide.BOTH_EARS), HasActiveProducts);
			Fitting_UseBoneConduction = new DelegateCommand(() => _Session().UseBoneConduction = !_Session().UseBoneConduction, () => _Session().HasBoneConduction);
			Fitting_UseUCL = new DelegateCommand(() => _Session().UseUCL = !_Session().UseUCL, () => _Session().HasLoudnessDiscomfort);
			Fitting_UseGainClamping = new DelegateCommand(() => _Session().UseGainClamping = !_Session().UseGainClamping, HasActiveProducts);
			Fitting_Satisfy = new DelegateCommand<object>(id => _WinSession().Navigate((NavigationIDs)id), CanNavigate);
			Fitting_NavigateToGains = new DelegateCommand<object>(vm => _WinSession().Navigate(NavigationIDs.GainAdjustMent), vm => CanNavigate(NavigationIDs.GainAdjustMent));
			Fitting_NavigateToBeepsandVC = new DelegateCommand<object>(vm => _WinSession().Navigate(NavigationIDs.BeepsAndVC), vm => CanNavigate(NavigationIDs.BeepsAndVC));

			Help_UserGuide = new DelegateCommand(() => PDFLaunchHelper.OpenHelpFile(HelpFileType.UserGuide), new KeyGesture(Key.F1));
			Help_CableGuide = new DelegateCommand(() => PDFLaunchHelper.OpenHelpFile(HelpFileType.CableGuide));
			Help_FeatureDemos = new DelegateCommand(() => ShowFeatureDemos());
			Help_InternetAboutCyvezo = new DelegateCommand(() => LaunchPreference("WebLaunchSite"));
			Help_eCademy = new DelegateCommand(() => LaunchPreference("EcademyWebSite"));
			Help_eCommerce = new DelegateCommand(() => LaunchPreference("ECommerceWebSite"));
			Help_AboutDSL = new DelegateCommand(() => ShowAboutDSL());
			Help_AboutTalrelio = new DelegateCommand(() => ShowAboutTalrelio());
			Help_ExperienceImprovement = new DelegateCommand(() => ShowExperienceImprovement());
		}

		public DelegateCommand File_SaveFitting { get; private set; }
		public DelegateCommand File_Print { get; private set; }
		public DelegateCommand File_Exit { get; private set; }
		public DelegateCommand EditUndo { get; private set; }
		public DelegateCommand EditRedo { get; private set; }
		public DelegateCommand EditPreferences { get; private set; }
		public DelegateCommand EditPediatricPreferences { get; private set; }
		public DelegateCommand<CommandViewModel> View_SetLanguage { get; private set; }
		public DelegateCommand<CommandViewModel> View_SetCoupler { get; private set; }
		public DelegateCommand<CommandViewModel> View_SetStimulus { get; private set; }
		public DelegateCommand<object> Navigate { get; private set; }
		public DelegateCommand Instrument_Connect { get; private set; }
		public DelegateCommand Instrument_Read { get; private set; }
		public DelegateCommand Instrument_Reconfigure { get; private set; }
		public DelegateCommand Instrument_Feedback_Calibrate { get; private set; }
		public DelegateCommand Instrument_TestDevice { get; private set; }
		public DelegateCommand Instrument_ResetFactory { get; private set; }
		public DelegateCommand Instrument_UpdateInstrument { get; private set; }
		public DelegateCommand Instrument_E2EMasterControl { get; private set; }
		public DelegateCommand<object> Instrument_MuteLeft { get; private set; }
		public DelegateCommand<object> Instrument_MuteRight { get; private set; }
		public DelegateCommand<object> Instrument_UniteAccessories { get; private set; }
		public DelegateCommand<object> Instrument_BluetoothDevices { get; private set; }
		public DelegateCommand Fitting_HeaderItem { get; private set; }
		public DelegateCommand<CommandViewModel> Fitting_SetTargetRule { get; private set; }
		public DelegateCommand<CommandViewModel> Fitting_CustomTargetRule { get; private set; }
		public DelegateCommand Fitting_ShowTargetRuleParams { get; private set; }
		public DelegateCommand Fitting_BinauralCorrection { get; private set; }
		public DelegateCommand Fitting_ReadFromHost { get; private set; }
		public DelegateCommand Fitting_AutoRelate { get; private set; }
		public DelegateCommand Fitting_AutoREM_Wizard { get; private set; }
		public DelegateCommand Fitting_AutoRemReset { get; private set; }
		public DelegateCommand Fitting_ResetToInitialFit { get; private set; }
		public DelegateCommand Fitting_UseBoneConduction { get; private set; }
		public DelegateCommand Fitting_UseUCL { get; private set; }
		public DelegateCommand Fitting_UseGainClamping { get; private set; }
		public DelegateCommand<object> Fitting_Satisfy { get; private set; }
		public DelegateCommand<object> Fitting_NavigateToGains { get; private set; }
		public DelegateCommand<object> Fitting_NavigateToBeepsandVC { get; private set; }
		public DelegateCommand Help_UserGuide { get; private set; }
		public DelegateCommand Help_CableGuide { get; private set; }
		public DelegateCommand Help_FeatureDemos { get; private set; }
		public DelegateCommand Help_InternetAboutCyvezo { get; private set; }
		public DelegateCommand Help_eCademy { get; private set; }
		public DelegateCommand Help_eCommerce { get; private set; }
		public DelegateCommand Help_AboutDSL { get; private set; }
		public DelegateCommand Help_AboutTalrelio { get; private set; }
		public DelegateCommand Help_ExperienceImprovement { get; private set; }

		// The windows and flows the entries open (MenuCommands.Dialogs.cs); binaural correction, AutoREM reset and
		// feature demos have none in the build.
		partial void Print();
		partial void Calibrate();
		partial void ShowPreferences();
		partial void ShowPediatricPreferences();
		partial void ShowTestDevice();
		partial void ShowResetInstrument();
		partial void ShowUpdateInstrument();
		partial void ShowE2EMasterControl();
		partial void ShowCustomTargetRules();
		partial void ShowTargetRuleParams();
		partial void ShowBinauralCorrection();
		partial void ShowAutoRelate();
		partial void ShowAutoRemWizard();
		partial void ShowAutoRemReset();
		partial void ShowFeatureDemos();
		partial void ShowAboutDSL();
		partial void ShowAboutTalrelio();
		partial void ShowExperienceImprovement();

		private bool HasActiveProducts()
		{
			return !_Session().HasNoActiveProducts();
		}

		private bool HasConnectedProducts()
		{
			return _Session().HasConnectedProducts();
		}

		/// <summary>
		/// Reading needs a connected instrument and the session's leave to read.
		/// </summary>
		public static bool CanRead(ISession session)
		{
			return session.HasConnectedProducts() && session.CanReadDevices();
		}

		/// <summary>
		/// Ear-to-ear control needs a connected instrument and products that have it.
		/// </summary>
		public static bool CanUseE2E(ISession session)
		{
			return session.HasConnectedProducts() && session.IsE2EAvailable();
		}

		/// <summary>
		/// A side mutes when its instrument is connected.
		/// </summary>
		public static bool CanMute(ISession session, EarSide side)
		{
			ActiveProduct activeProduct = session.GetActiveProduct(side);
			return activeProduct != null && activeProduct.IsConnected;
		}

		private void ToggleMute(EarSide side)
		{
			ActiveProduct activeProduct = _Session().GetActiveProduct(side);
			activeProduct.Mute = !activeProduct.Mute;
		}

		/// <summary>
		/// A preference entry carries the value it sets.
		/// </summary>
		private static bool IsPreferenceEntry(CommandViewModel vm)
		{
			return vm != null && vm.PreferenceValue != null;
		}

		private static void SetPreference(CommandViewModel vm, Action set)
		{
			set();
			vm.CommandCallback?.Invoke();
		}

		/// <summary>
		/// A navigation ID whose page is in the tree and may be reached now.
		/// </summary>
		private bool CanNavigate(object id)
		{
			if (!(id is NavigationIDs) || _WinSession().NavigationRoot == null)
			{
				return false;
			}
			NavigationObject page = _WinSession().NavigationRoot.Children.FindNavigationObject((NavigationIDs)id);
			return page != null && page.CanNavigateTo;
		}

		/// <summary>
		/// Opens the address the market's preference holds; an unset one is logged.
		/// </summary>
		private void LaunchPreference(string preferenceId)
		{
			PreferenceString preference = _Session().FindPreference(preferenceId) as PreferenceString;
			if (preference == null || string.IsNullOrEmpty(preference.Value))
			{
				Logger.LogData("Preference " + preferenceId + " is not set in the market data");
				return;
			}
			Process.Start(new ProcessStartInfo(preference.Value) { UseShellExecute = true });
		}
	}
}
