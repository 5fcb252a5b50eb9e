using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Data;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Talrelio
{
	/// <summary>
	/// The main page's menu: File, Edit, View, Instrument, Fitting and Help, each entry the menu
	/// view model's entry of that key (MenuKeys), in that order; an entry the view model did not
	/// build is left out. A gesture shows as the entry's gesture text, which MainPage matches.
	/// </summary>
	public partial class TalrelioMenu : UserControl
	{
		private static readonly string[][] Layout =
		{
			new[] { MenuStrings.File, MenuKeys.FileSaveFitting, MenuKeys.FilePrint, MenuKeys.FileExit },
			new[] { MenuStrings.Edit, MenuKeys.EditUndo, MenuKeys.EditRedo, MenuKeys.EditCut, MenuKeys.EditCopy, MenuKeys.EditPaste, MenuKeys.EditPreferences, MenuKeys.EditPediatricPreferences },
			new[] { MenuStrings.View, MenuKeys.ViewLanguage, MenuKeys.ViewCoupler, MenuKeys.ViewStimulus, MenuKeys.ViewAudCounceling, MenuKeys.ViewHLSim, MenuKeys.ViewInsitu },
			new[] { MenuStrings.Instrument, MenuKeys.InstrumentConnect, MenuKeys.InstrumentRead, MenuKeys.InstrumentReconfigure, MenuKeys.InstrumentCalibrateDFS, MenuKeys.InstrumentTestDevice, MenuKeys.InstrumentResetToFactory, MenuKeys.InstrumentUpdateFirmware, MenuKeys.InstrumentE2EMasterControl, MenuKeys.InstrumentAccessories, MenuKeys.InstrumentBluetoothDevice, MenuKeys.InstrumentMuteRight, MenuKeys.InstrumentMuteLeft },
			new[] { MenuStrings.Fitting, MenuKeys.FittingTargetRulesHeader, MenuKeys.FittingBinauralCorrection, MenuKeys.FittingAutoRelate, MenuKeys.FittingReadFromHost, MenuKeys.FittingAutoREMWizard, MenuKeys.ResetToInitialFit, MenuKeys.ResetAutoRem, MenuKeys.FittingUseBC, MenuKeys.FittingUseUCL, MenuKeys.FittingUseGainClamping, MenuKeys.ToolsMenu },
			new[] { MenuStrings.Help, MenuKeys.HelpUserGuide, MenuKeys.HelpCableGuide, MenuKeys.HelpFeatureDemos, MenuKeys.AboutCyvezo, MenuKeys.HelpECademy, MenuKeys.HelpECommerce, MenuKeys.HelpAboutDSL, MenuKeys.HelpAboutTalrelio, MenuKeys.HelpExperienceImprovement },
		};

		private static readonly string[] ToolKeys = { MenuKeys.ToolsGainAdjustment, MenuKeys.ToolsAdvancedFeatures, MenuKeys.ToolsSatisfy, MenuKeys.ToolsPhysicalProperties, MenuKeys.ToolsTalrelioGuide, MenuKeys.ToolsDataLogging, MenuKeys.ToolsEvft2, MenuKeys.ToolsBeepVC, MenuKeys.ToolsTsg };

		public TalrelioMenu()
		{
			InitializeComponent();
			if (App.MenuViewModel != null)
			{
				Build(App.MenuViewModel.ViewModels);
			}
		}

		private void Build(Dictionary<string, object> viewModels)
		{
			foreach (string[] menu in Layout)
			{
				MenuItem top = new MenuItem { Header = ConfigMan.Instance.StrServiceManager.GetString(menu[0]) };
				for (int i = 1; i < menu.Length; i++)
				{
					object viewModel;
					if (viewModels.TryGetValue(menu[i], out viewModel))
					{
						MenuItem item = CreateItem(viewModel);
						if (menu[i] == MenuKeys.ToolsMenu)
						{
							AddItems(item, viewModels, ToolKeys);
						}
						else if (menu[i] == MenuKeys.FittingTargetRulesHeader && viewModels.ContainsKey(MenuKeys.FittingTargetRules))
						{
							TargetRulesViewModel rules = (TargetRulesViewModel)viewModels[MenuKeys.FittingTargetRules];
							AddItems(item, rules.TargetRules);
							AddItems(item, rules.LowerMenu);
						}
						top.Items.Add(item);
					}
				}
				TheMenu.Items.Add(top);
			}
		}

		private void AddItems(MenuItem parent, Dictionary<string, object> viewModels, string[] keys)
		{
			foreach (string key in keys)
			{
				object viewModel;
				if (viewModels.TryGetValue(key, out viewModel))
				{
					parent.Items.Add(CreateItem(viewModel));
				}
			}
		}

		private void AddItems(MenuItem parent, ObservableCollection<CommandViewModel> viewModels)
		{
			foreach (CommandViewModel viewModel in viewModels)
			{
				parent.Items.Add(CreateItem(viewModel));
			}
		}

		/// <summary>
		/// A command entry, or the sub-menu of a language, coupler or stimulus menu.
		/// </summary>
		private MenuItem CreateItem(object viewModel)
		{
			CommandViewModel command = viewModel as CommandViewModel;
			if (command == null)
			{
				LanguageMenuViewlModel languages = viewModel as LanguageMenuViewlModel;
				CouplerMenuViewlModel couplers = viewModel as CouplerMenuViewlModel;
				StimulusMenuViewlModel stimuli = viewModel as StimulusMenuViewlModel;
				MenuItem sub = new MenuItem { Header = ConfigMan.Instance.StrServiceManager.GetString(languages != null ? MenuStrings.Language : couplers != null ? MenuStrings.Couplers : MenuStrings.StimulusType) };
				AddItems(sub, languages != null ? languages.Languages : couplers != null ? couplers.Couplers : stimuli.Stimuli);
				return sub;
			}
			MenuItem item = new MenuItem { Header = command.Name, Command = command.Command, CommandParameter = command.CommandParameter, DataContext = command, IsCheckable = command.IsCheckable };
			item.SetBinding(MenuItem.IsCheckedProperty, new Binding("IsSelected") { Mode = BindingMode.OneWay });
			DelegateCommandBase delegateCommand = command.Command as DelegateCommandBase;
			if (delegateCommand != null && delegateCommand.KeyGesture != null)
			{
				item.InputGestureText = delegateCommand.KeyGesture.GetDisplayStringForCulture(System.Globalization.CultureInfo.InvariantCulture);
			}
			return item;
		}
	}
}
