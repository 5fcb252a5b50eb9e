/*
 * Hosts the main WPF window of the fitting application and decides whether it shows a standalone
 * container page or the main fitting page. The constructor wires window events and queues
 * Initialize on the main-thread dispatcher, which loads configuration, product data and the
 * navigation tree and creates the control panel window. When the window has loaded, it registers
 * named Win32 messages and queues HandleWinLoaded, which binds shortcut keys, reads ';'-separated
 * command-line tokens and calls SetWindowMode. In non-standalone mode LoadNoahData starts a host
 * load, and a successful load runs InitAfterHostLoad to pick the start screen. Closing goes
 * through CancelClose and, for the main page in standalone mode, resets the session and returns to
 * the container page instead of exiting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Runtime;
using System.Windows.Threading;
using System.Threading;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Media.Imaging;
using System.Windows.Media.TextFormatting;
using System.Xml.Serialization;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.DataServiceSupport;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.ADLDataManager;
using CyveZo.Fuse.DeviceManager.UI;
using CyveZo.Fuse.DeviceManager;
using CyveZo.Fuse.InSitu;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.Library.UndoRedo;
using CyveZo.Fuse.MultiMediaSounds;
using CyveZo.Fuse.Support;
using CyveZo.Fuse.UI.CounselingAudiogram;
using CyveZo.Fuse.UI.Support;
using CyveZo.Fuse.UI.CustomControls;
using CyveZo.Fuse.UI.CustomViews.DomainViewer;
using CyveZo.Fuse.UI.CustomWindows.DomainBase;
using CyveZo.Fuse.UI.ControlPanel;
using CyveZo.Fuse.UI.ControlPanel.Event_Args;
using CyveZo.Fuse.UI.ExpressFit;
using CyveZo.Fuse.UI.FittingControls;
using CyveZo.Fuse.UI.Popups;
using CyveZo.Fuse.UI.Satisfy;
using CyveZo.Fuse.UI.TSG;

namespace CyveZo.Talrelio
{
    public partial class TalrelioWin : System.Windows.Window, INotifyPropertyChanged
	{
		private static class Constants
		{
			public const string DirtyExitHeader = "3023";

			public const string DirtyExitMessage = "3022";
		}

		/// <summary>
		/// Created in Initialize. It builds and clears the navigation tree and supplies MainPage
		/// and CustomTitle to SetWindowMode, so SetWindowMode depends on Initialize having already
		/// run.
		/// </summary>
		private TalrelioDataLoader _DataLoader;

		private IStringServiceManager _StringServiceManager;

		/// <summary>
		/// Created once in Initialize and then only shown or hidden, by the "ControlPanel" command
		/// and by its own close request, so the same instance is reused for the life of the window.
		/// </summary>
		private ControlPanelWindow _ControlPanelWindow;

		private const string CONTROL_PANEL_PATH = "TestPanel.xml";

		private System.Windows.GridLength _InitialWidth = new System.Windows.GridLength(0.0);

		private const int WM_CLOSE = 16;

		/// <summary>
		/// 0xFFFF is the Win32 broadcast handle, so PostMessage with it posts to every top-level
		/// window.
		/// </summary>
		private IntPtr HWND_BROADCAST = new IntPtr(65535);

		/// <summary>
		/// Zero until TalrelioWin_Loaded registers the message. L_RETURN is then copied into
		/// WinSession.SmartFitReturnMessage.
		/// </summary>
		private uint L_EXIT_DECLINED;

		private uint L_RETURN;

		/// <summary>
		/// RegisterWindowMessage returns the same ID for the same string in every process, which
		/// lets cooperating processes recognise these messages.
		/// </summary>
		private const string LEGACY_RETURN = "LEGACY_RETURN";

		private const string LEGACY_EXIT_DECLINED = "LEGACY_EXIT_DECLINED";

		public const string LEGACY_MODAL_SHOWN = "LEGACY_MODAL_SHOWN";

		public const string LEGACY_MODAL_CLOSED = "LEGACY_MODAL_CLOSED";

		public const string LEGACY_SAVE_PERFORMED = "LEGACY_SAVE_PERFORMED";

		private const int SAVE_PERFORMED = 28;

		private const int NO_SAVE_PERFORMED = 29;

		/// <summary>
		/// Filled by SetSmartLauncherSelectedIDs only when the catalog knows the ID. Read by
		/// IsSmartLauncherTransfer and HandleSmartFitArgs, and cleared to empty at the end of
		/// HandleSmartFitArgs.
		/// </summary>
		private string _SimulatedLeftProductID;

		private string _SimulatedRightProductID;

		/// <summary>
		/// Set when either simulated ID was accepted. It is cleared when HandleSmartFitArgs takes
		/// the simulate path, so that path runs at most once per set of IDs.
		/// </summary>
		private bool _CheckIDsFromSmartLauncher;

		/// <summary>
		/// Set in HandleWinLoaded and cleared by InitAfterHostLoad after the first host load, so
		/// IsSmartLauncherTransfer can only report a transfer on that first load.
		/// </summary>
		private bool _FirstSmartLauncherLoadFromHost;

        /// <summary>
        /// Created on the first switch to standalone mode and reused by later switches.
        /// </summary>
        private SAContainerPage _SAContainerPage;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Handlers are attached before InitializeComponent. Initialize is queued at Background
        /// priority, so the constructor returns before the slow loading starts.
        /// </summary>
        public TalrelioWin()
		{
			Closing += new System.ComponentModel.CancelEventHandler(TalrelioWin_Closing);
			base.Loaded += new RoutedEventHandler(TalrelioWin_Loaded);
            base.Activated += new System.EventHandler(TalrelioWin_Activated);
			base.PreviewKeyDown += new System.Windows.Input.KeyEventHandler(TalrelioWin_PreviewKeyDown);
			InitializeComponent();
			ThreadManager.MainThread.BeginInvoke(DispatcherPriority.Background, (Action)Initialize);
		}

		private void Initialize()
		{
			try
			{
				// The string service must be set first, because the language preference further
				// down is applied to it.
				_StringServiceManager = ConfigMan.Instance.StrServiceManager;
				ProductCatalog.Instance.LoadMarketProductData();
				// The wait cursor covers only data-loader creation and the first tree build, and
				// is restored when the using block disposes it.
				using (new OverrideCursor(System.Windows.Input.Cursors.Wait))
				{
					_DataLoader = new TalrelioDataLoader(Session.Instance, ConfigMan.Instance);
					_DataLoader.BuildNavigationTree();
				}
				_ControlPanelWindow = new ControlPanelWindow("TestPanel.xml");
				_ControlPanelWindow.ProgramSelected += OnControlPanelProgramSelected;
				_ControlPanelWindow.WindowCloseRequested += OnControlPanelWindowCloseRequested;
				// Every exception from here on goes to the outer catch, which passes it to
				// ExceptionHandler and skips the remaining steps.
				AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
				Title = Application.Current.Properties["MainWindowTitle"].ToString();
				// The icon has its own try, so a bad image path or file does not stop preference
				// loading.
				try
				{
					string appPreference = ConfigMan.Instance.GetAppPreference("ImagePath");
					if (!string.IsNullOrEmpty(appPreference))
					{
						string path = System.IO.Path.Combine(appPreference, "Talrelio.ico");
						if (File.Exists(path))
						{
							Uri uri = new Uri(path);
							Icon = BitmapFrame.Create(uri);
						}
					}
				}
				catch (Exception ex)
				{
					ExceptionHandler.HandleException(ex);
				}
				Logger.LogData("Loading Preferences");
				PreferenceEnum obj = Session.Instance.FindPreference("Language") as PreferenceEnum;
				// The language is changed only when the preference, its value and the value's ID
				// all exist; otherwise the service keeps its current language.
				if (obj != null && obj.Value != null && obj.Value.ID != null)
				{
					_StringServiceManager.Language = obj.Value.ID.ToString();
				}
				Session.Instance.InitializeInitFreePreference();
				// This only logs whether a "CommDevices" preference with a default value exists;
				// it changes no state.
				if (Session.Instance != null && Session.Instance.Preferences != null && Session.Instance.Preferences.Exists((Preference p) => p.ID == "CommDevices") && Session.Instance.Preferences.Find((Preference p) => p.ID == "CommDevices").DefaultValue != null)
				{
					Logger.LogData($"Communication Device = {Session.Instance.Preferences.Find((Preference p) => p.ID == "CommDevices").DefaultValue}");
				}
				else
				{
					Logger.LogData("Comm Device Preference Not Found");
				}
			}
			catch (Exception ex2)
			{
				ExceptionHandler.HandleException(ex2);
			}
		}

		/// <summary>
		/// Both modes finish by applying the data loader's custom title, if it has one.
		/// </summary>
		public void SetWindowMode(LaunchMethodEnum launchStyle)
        {
			// Preferences are reloaded when empty, as after ResetJALLERIX resets the session.
			if (Session.Instance.Preferences == null || !Session.Instance.Preferences.Any())
			{
				ConfigMan.Instance.LoadPreferenceData();
			}
			// Standalone mode shows the reused container page. Any other launch method rebuilds
			// the fitting session and starts a host load.
			if (launchStyle == LaunchMethodEnum.Standalone)
			{
				if (_SAContainerPage == null)
				{
					_SAContainerPage = new SAContainerPage();
				}

				MainContent.Content = this._SAContainerPage;
				this._SAContainerPage.InitializePage(false);
				// Removing the handler before adding it keeps exactly one subscription, however
				// often SetWindowMode is called.
				this._SAContainerPage.LaunchJALLERIX -= this.saContainerPage_SALaunchJALLERIX;
				this._SAContainerPage.LaunchJALLERIX += this.saContainerPage_SALaunchJALLERIX;
			}
			else
			{
				// The navigation tree is rebuilt because ResetJALLERIX clears it when the main
				// page closes back to standalone mode.
				WinSession.Instance.SignalFittingSoftwareStarting();
				InSituManager.Reset();
				TsgTool.Reset();
				_DataLoader.BuildNavigationTree();
				_DataLoader.MainPage.DataContext = WinSession.Instance.NavigationRoot;
				MainContent.Content = _DataLoader.MainPage;
				App.MainPage = _DataLoader.MainPage;
				// Gives every level of the tree a selection before the host load, which may later
				// change the selection.
				SelectFirstChild(WinSession.Instance.NavigationRoot);
				LoadNoahData();
			}
			if (!string.IsNullOrEmpty(_DataLoader.CustomTitle))
			{
				Title = _DataLoader.CustomTitle;
			}
		}

		/// <summary>
		/// Clears the host-dirty flag, then starts a host load. The express-fit flag is true only
		/// when a command-line argument containing "products" (in any case) exists and its
		/// IsExpressFit token parses as true; with no such argument, LoadFromHost(false) is called.
		/// </summary>
		private void LoadNoahData()
		{
			Session.Instance.IsHostDirty = false;
			bool isExpressFit = false;
			// Removing the handler before adding it prevents a duplicate subscription when this
			// runs again after a return to standalone mode.
			WinSession.Instance.LoadFromHostCompleted -= OnWinSession_LoadFromHost;
			WinSession.Instance.LoadFromHostCompleted += OnWinSession_LoadFromHost;
			string text = System.Environment.GetCommandLineArgs().FirstOrDefault((string x) => x.ToLower().Contains("products"));
			string[] array = ((!string.IsNullOrEmpty(text)) ? text.Split(';') : null);
			if (array != null)
			{
				bool.TryParse(array.FirstOrDefault((string x) => x.Contains("IsExpressFit")).GetValue(), out var result);
				isExpressFit = result;
			}
			WinSession.Instance.LoadFromHost(text != null && isExpressFit);
		}

		/// <summary>
		/// Walks down the tree. At each level it keeps an existing selection or picks child 0, then
		/// recurses into that selection. For example, a root with children A and B and no selection
		/// gets A selected, then A's first child, and so on until a node has no children.
		/// </summary>
		private void SelectFirstChild(NavigationObject nav)
		{
			try
			{
				if (nav != null)
				{
					if (nav.SelectedChild == null && nav.Children.Count > 0)
					{
						nav.SelectedChild = nav.Children[0];
					}
					SelectFirstChild(nav.SelectedChild);
				}
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(new DFuseException("Error select navigation object child", ExceptionSeverity.Intermediate, 0, ex));
			}
		}

		/// <summary>
		/// Returns true to keep the window open. A lost host or a fitting that is not dirty gives
		/// false. A dirty fitting shows the exit dialog and stays open unless the user chooses
		/// CloseFittingSoftware.
		/// </summary>
		private bool CancelClose()
		{
			bool result = false;
			if (WinSession.Instance.HostLost)
			{
				result = false;
			}
			else if (WinSession.Instance.IsDirty)
			{
				result = WinSession.Instance.ShowConnectionDialog(ConnectionWindowState.ExitFittingSoftware).ConnectionWindowResult != ConnectionWindowResults.CloseFittingSoftware;
			}
			return result;
		}

		/// <summary>
		/// The closing flag is set and the tree is cleared on the old session before both
		/// singletons are reset.
		/// </summary>
		private void ResetJALLERIX()
		{
			try
			{
				Session.Instance.IsJALLERIXClosing = true;
				_DataLoader.ClearNavigationTree();
				Session.Reset();
				WinSession.Reset();
			}
			catch (Exception ex)
			{
				ExceptionHandler.HandleException(ex);
			}
		}

        /// <summary>
        /// The handler unsubscribes itself, so it runs once per LoadNoahData. Only a successful
        /// load continues to InitAfterHostLoad; other results leave the selection made by
        /// SelectFirstChild.
        /// </summary>
        private void OnWinSession_LoadFromHost(object sender, EventArgs<CommunicationStatusMessage> e)
		{
			WinSession.Instance.LoadFromHostCompleted -= OnWinSession_LoadFromHost;
            if (e.Value == CommunicationStatusMessage.Success)
			{
				InitAfterHostLoad();
			}
        }

        private void InitAfterHostLoad()
		{
			// The fitting counts as a first fitting when the session has no active products. This
			// decides between the new-fitting and fine-tune start-screen preferences.
			WinSession.Instance.IsFirstFitting = Session.Instance.HasNoActiveProducts();
			PreferenceEnum preferenceEnum = null;
			WinSession.Instance.SyncSelectedProducts(EarSide.BOTH_EARS);
			preferenceEnum = ((!WinSession.Instance.IsFirstFitting) ? (Session.Instance.FindPreference("StartScrn_FineTune") as PreferenceEnum) : (Session.Instance.FindPreference("StartScrn_NewFitting") as PreferenceEnum));
			// On a launcher transfer the preferred start screen is not applied. The navigation for
			// that case is left to HandleSmartFitArgs.
			if (!IsSmartLauncherTransfer())
			{
				NavigationObject navigationObject = WinSession.Instance.NavigationRoot.Children.FindNavigationObject(preferenceEnum.Value.ID);
				if (navigationObject != null)
				{
					navigationObject.Parent.Children.SelectNavigationObject(navigationObject.ID);
				}
			}
			if (_FirstSmartLauncherLoadFromHost)
			{
				_FirstSmartLauncherLoadFromHost = false;
			}
			// Assigning these properties to themselves runs their setters again with the current
			// values.
			Session.Instance.UseUCL = Session.Instance.UseUCL;
			Session.Instance.UseBoneConduction = Session.Instance.UseBoneConduction;
			// Both dirty flags are cleared last, so the host load and the steps above leave the
			// session clean.
			Session.Instance.IsHIDirty = false;
			Session.Instance.IsHostDirty = false;
		}

		/// <summary>
		/// Asks WinSession to compare the launcher's product IDs only on the first host load,
		/// outside standalone mode, on a fitting that is not a first fitting, and when at least one
		/// simulated ID is set; in every other case it returns false.
		/// </summary>
		private bool IsSmartLauncherTransfer()
		{
			bool isTransfer = false;
			if (_FirstSmartLauncherLoadFromHost && App.LaunchMethod != LaunchMethodEnum.Standalone && !WinSession.Instance.IsFirstFitting && (!string.IsNullOrEmpty(_SimulatedLeftProductID) || !string.IsNullOrEmpty(_SimulatedRightProductID)))
			{
				isTransfer = WinSession.Instance.MismatchedProductId(_SimulatedRightProductID, _SimulatedLeftProductID);
				Logger.LogData("  Fitted not Same as Selected from Smart Launcher = " + isTransfer);
			}
			return isTransfer;
		}

		private void LaunchStandAloneMode()
		{
			SetWindowMode(LaunchMethodEnum.Standalone);
		}

		/// <summary>
		/// HandleWinLoaded is queued at ContextIdle, which is below Background. The Initialize call
		/// queued in the constructor therefore runs first, and _DataLoader exists when
		/// SetWindowMode uses it.
		/// </summary>
		private void TalrelioWin_Loaded(object sender, RoutedEventArgs e)
		{
			ThreadManager.MainThread.BeginInvoke(DispatcherPriority.ContextIdle, (Action)HandleWinLoaded);
			L_EXIT_DECLINED = (uint)Win32.RegisterWindowMessage("LEGACY_EXIT_DECLINED");
			L_RETURN = (uint)Win32.RegisterWindowMessage("LEGACY_RETURN");
			Win32.LEGACY_MODAL_SHOWN = (uint)Win32.RegisterWindowMessage("LEGACY_MODAL_SHOWN");
			Win32.LEGACY_MODAL_CLOSED = (uint)Win32.RegisterWindowMessage("LEGACY_MODAL_CLOSED");
			Win32.LEGACY_SAVE_PERFORMED = (uint)Win32.RegisterWindowMessage("LEGACY_SAVE_PERFORMED");
			WinSession.Instance.SmartFitReturnMessage = L_RETURN;
		}

		/// <summary>
		/// The transfer flag and the launcher IDs are set before SetWindowMode, because the host
		/// load started there reads them in IsSmartLauncherTransfer.
		/// </summary>
		private void HandleWinLoaded()
		{
			if (App.MenuViewModel != null)
			{
				MenuCommands commands = App.Commands;
				Dictionary<string, object> viewModels = App.MenuViewModel.ViewModels;
				if (commands != null && viewModels != null)
				{
					AddCommandBinding(commands.File_SaveFitting, commands.File_SaveFitting.KeyGesture);
					AddCommandBinding(commands.File_Print, commands.File_Print.KeyGesture);
					AddCommandBinding(commands.File_Exit, commands.File_Exit.KeyGesture);
					AddCommandBinding(commands.EditUndo, commands.EditUndo.KeyGesture);
					AddCommandBinding(commands.EditRedo, commands.EditRedo.KeyGesture);
					AddCommandBinding(commands.Instrument_Connect, commands.Instrument_Connect.KeyGesture);
					AddCommandBinding(commands.Instrument_Feedback_Calibrate, commands.Instrument_Feedback_Calibrate.KeyGesture);
					// The dictionary indexer throws KeyNotFoundException if one of these
					// view-model keys is absent.
					AddCommandBinding(commands.Instrument_MuteLeft, commands.Instrument_MuteLeft.KeyGesture, viewModels["InstrumentMuteLeft"]);
					AddCommandBinding(commands.Instrument_MuteRight, commands.Instrument_MuteRight.KeyGesture, viewModels["InstrumentMuteRight"]);
					AddCommandBinding(commands.Fitting_NavigateToGains, commands.Fitting_NavigateToGains.KeyGesture, viewModels["ToolsGainAdjustment"]);
					AddCommandBinding(commands.Fitting_NavigateToBeepsandVC, commands.Fitting_NavigateToBeepsandVC.KeyGesture, viewModels["ToolsBeepVC"]);
					AddCommandBinding(commands.Help_UserGuide, commands.Help_UserGuide.KeyGesture);
				}
			}
			Session.Instance.SetInitialPreferences();
			_FirstSmartLauncherLoadFromHost = true;
			if (App.LaunchMethod != LaunchMethodEnum.Standalone)
			{
				SetSmartLauncherSelectedIDs();
			}
			SetWindowMode(App.LaunchMethod);
			if (DataServiceUtility.IsDataServiceInstalledAndStarted() && WindowsRegistryUtility.IsDataServiceCanRunFlagUndefined())
			{
				ShowExperienceImprovementDialog();
			}
			// Pauses the dispatcher thread for 3000 ms before the launcher arguments are handled.
			Thread.Sleep(3000);
			if (App.LaunchMethod != LaunchMethodEnum.Standalone)
			{
				SetupReturnToMainJALLERIX();
				HandleSmartFitArgs();
			}
		}

		/// <summary>
		/// The delegate closes the main window, which raises Closing; that handler may cancel and
		/// set IsShutDownCancelled. When the close went through, it starts MainJALLERIX with "-noah
		/// fromlegacy" if launched that way, or else broadcasts the return message. The flag is
		/// then reset for the next attempt.
		/// </summary>
		private void SetupReturnToMainJALLERIX()
		{
			MainJALLERIXActions.LaunchMainFittingSoftware = delegate
			{
				Application.Current.MainWindow.Close();
				if (!WinSession.Instance.IsShutDownCancelled)
				{
					if (WinSession.Instance.IsLaunchedFromNoah)
					{
						ProcessStartInfo startInfo = new ProcessStartInfo(WinSession.Instance.MainJALLERIX)
						{
							Arguments = "-noah fromlegacy"
						};
						Process.Start(startInfo);
					}
					else
					{
						Win32.PostMessage(HWND_BROADCAST, (uint)WinSession.Instance.SmartFitReturnMessage, 0, 0);
					}
				}
				WinSession.Instance.IsShutDownCancelled = false;
			};
		}

		/// <summary>
		/// Handles at most one of four cases, in this order: express fit, run only when the
		/// audiograms validate; a product-ID mismatch, which simulates; no active products, which
		/// opens the connection flow; or an exact "Connect" token, which sets a connection flag.
		/// Then it stores the MainJALLERIX path and clears the simulated IDs.
		/// </summary>
		private void HandleSmartFitArgs()
		{
			string text = System.Environment.GetCommandLineArgs().FirstOrDefault((string x) => x.ToLower().Contains("products"));
			if (text != null)
			{
				string[] array = text.Split(';');
				if (array.Any())
				{
					SetCommunicationDevice(array);
					// From here on, each host save is broadcast as LEGACY_SAVE_PERFORMED.
					Session.Instance.HostSavedEvent += OnHostSaved;
					bool.TryParse(array.FirstOrDefault((string x) => x.Contains("IsExpressFit")).GetValue(), out var result);
					if (result)
					{
						if (WinSession.Instance.ValidateAudiograms())
						{
							WinSession.Instance.PerformExpressFit(true);
						}
					}
					else if (_CheckIDsFromSmartLauncher && WinSession.Instance.MismatchedProductId(_SimulatedRightProductID, _SimulatedLeftProductID))
					{
						_CheckIDsFromSmartLauncher = false;
						DoSimulateForSmartFit(array);
					}
					else if (Session.Instance.HasNoActiveProducts())
					{
						LaunchConnectionFlow(array);
					}
					else if (array.Contains("Connect"))
					{
						WinSession.Instance.ConnectionRequestedFromSmartLauncher = true;
					}
					string text2 = array.FirstOrDefault((string x) => x.Contains("MainJALLERIX"));
					if (text2 != null)
					{
						WinSession.Instance.MainJALLERIX = text2.GetValue();
					}
					_SimulatedRightProductID = string.Empty;
					_SimulatedLeftProductID = string.Empty;
				}
			}
		}

		private void OnHostSaved()
		{
			Win32.PostMessage(HWND_BROADCAST, Win32.LEGACY_SAVE_PERFORMED, 0, 0);
		}

		/// <summary>
		/// Runs only when IsExpressFit is not true and the token list contains the exact token
		/// "Simulate". Ear tokens are found by substring match on the EarSide name, and an ID is
		/// kept only when the catalog returns a product for it.
		/// </summary>
		private void SetSmartLauncherSelectedIDs()
		{
			string text = System.Environment.GetCommandLineArgs().FirstOrDefault((string x) => x.ToLower().Contains("products"));
			if (text != null)
			{
				string[] array = text.Split(';');
				if (array.Any())
				{
					bool.TryParse(array.FirstOrDefault((string x) => x.Contains("IsExpressFit")).GetValue(), out var result);
					if (!result && array.Contains("Simulate"))
					{
						Product product = null;
						Product product2 = null;
						string text2 = array.FirstOrDefault((string x) => x.Contains(EarSide.LEFT_EAR.ToString()));
						string text3 = array.FirstOrDefault((string x) => x.Contains(EarSide.RIGHT_EAR.ToString()));
						if (!string.IsNullOrEmpty(text2))
						{
							product = ProductCatalog.Instance.GetProductByID(text2.GetValue());
						}
						if (!string.IsNullOrEmpty(text3))
						{
							product2 = ProductCatalog.Instance.GetProductByID(text3.GetValue());
						}
						if (product != null)
						{
							_SimulatedLeftProductID = text2.GetValue();
							_CheckIDsFromSmartLauncher = true;
						}
						if (product2 != null)
						{
							_SimulatedRightProductID = text3.GetValue();
							_CheckIDsFromSmartLauncher = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Products are passed right first, then left. Navigation to the fine-tune screen happens
		/// before the connection result is handled.
		/// </summary>
		private void DoSimulateForSmartFit(string[] argTokens)
		{
			if (argTokens != null && argTokens.Contains("Simulate"))
			{
				Product product = null;
				Product product2 = null;
				string text = argTokens.FirstOrDefault((string x) => x.Contains(EarSide.LEFT_EAR.ToString()));
				string text2 = argTokens.FirstOrDefault((string x) => x.Contains(EarSide.RIGHT_EAR.ToString()));
				if (!string.IsNullOrEmpty(text))
				{
					product = ProductCatalog.Instance.GetProductByID(text.GetValue());
				}
				if (!string.IsNullOrEmpty(text2))
				{
					product2 = ProductCatalog.Instance.GetProductByID(text2.GetValue());
				}
				ConnectionResult connectionResult = WinSession.Instance.DoSimulateForSmartFit(product2, product);
				NavigateAfterTransferDone();
				WinSession.Instance.HandleConnectionResults(connectionResult);
			}
		}

		/// <summary>
		/// Always uses the fine-tune start-screen preference, because a transfer means the device
		/// was already fitted.
		/// </summary>
		private void NavigateAfterTransferDone()
		{
			WinSession.Instance.SyncSelectedProducts(EarSide.BOTH_EARS);
			PreferenceEnum preferenceEnum = Session.Instance.FindPreference("StartScrn_FineTune") as PreferenceEnum;
			NavigationObject navigationObject = WinSession.Instance.NavigationRoot.Children.FindNavigationObject(preferenceEnum.Value.ID);
			if (navigationObject != null)
			{
				navigationObject.Parent.Children.SelectNavigationObject(navigationObject.ID);
			}
		}

		/// <summary>
		/// Uses the Simulate state when the exact token "Simulate" is present, and Connect
		/// otherwise. The dialog opens only if at least one ear token names a known product. Serial
		/// numbers are passed right before left.
		/// </summary>
		private void LaunchConnectionFlow(string[] argTokens)
		{
			if (argTokens != null)
			{
				ConnectionWindowState connectionWindowState = (argTokens.Contains("Simulate") ? ConnectionWindowState.Simulate : ConnectionWindowState.Connect);
				Product rightProduct = null;
				Product leftProduct = null;
				string productLeftSerialNumber = null;
				string productRightSerialNumber = null;
				string text = argTokens.FirstOrDefault((string x) => x.Contains(EarSide.LEFT_EAR.ToString()));
				string text2 = argTokens.FirstOrDefault((string x) => x.Contains(EarSide.RIGHT_EAR.ToString()));
				string text3 = argTokens.FirstOrDefault((string x) => x.Contains("LeftSerialNumber"));
				string text4 = argTokens.FirstOrDefault((string x) => x.Contains("RightSerialNumber"));
				if (!string.IsNullOrEmpty(text))
				{
					leftProduct = ProductCatalog.Instance.GetProductByID(text.GetValue());
				}
				if (!string.IsNullOrEmpty(text2))
				{
					rightProduct = ProductCatalog.Instance.GetProductByID(text2.GetValue());
				}
				if (!string.IsNullOrEmpty(text3))
				{
					productLeftSerialNumber = text3.GetValue();
				}
				if (!string.IsNullOrEmpty(text4))
				{
					productRightSerialNumber = text4.GetValue();
				}
				if (leftProduct != null || rightProduct != null)
				{
					ConnectionResult result = WinSession.Instance.ShowConnectionDialog(connectionWindowState, null, leftProduct, rightProduct, productRightSerialNumber, productLeftSerialNumber);
					WinSession.Instance.HandleConnectionResults(result);
				}
			}
		}

		/// <summary>
		/// Takes the first token containing "comm" in any case and splits it on '='. For "Comm=X"
		/// the parts are "Comm" and "X", and "X" is chosen. A bare "comm" token leaves no part to
		/// choose, so null is passed on.
		/// </summary>
		private void SetCommunicationDevice(string[] args)
		{
			string text = args.FirstOrDefault((string x) => x.ToLower().Contains("comm"));
			if (text != null)
			{
				string[] array = text.Split('=');
				if (array.Any())
				{
					string text2 = array.FirstOrDefault((string x) => x.ToLower().Trim() != "comm");
					Logger.LogData("Setting communication interface to " + text2 + " selected from SmartFit");
					WinSession.Instance.SetCommunicationInterface(text2);
					_DataLoader.MainPage.ConnectStat.InitializeCommunicationDevices();
				}
			}
		}

		private void ShowExperienceImprovementDialog()
		{
			new ExperienceImprovementWindow().ShowDialog();
		}

		/// <summary>
		/// Throws if the loaded catalog has no product families. Pediatric mode is only ever
		/// switched on here, when some product supports it, and never switched off.
		/// </summary>
		private void LoadProductCatalog()
		{
			if (!ProductCatalog.Instance.IsLoaded)
			{
				ProductCatalog.Instance.LoadProductCatalog();
				if (ProductCatalog.Instance.ProductFamilies.Count() < 1)
				{
					throw new Exception("product catalog contains no data when loaded OnStartup.");
				}
				if (!Session.Instance.IsPediatricFittingModeEnabled)
				{
					Session.Instance.IsPediatricFittingModeEnabled = ProductCatalog.Instance.ProductFamilies.Any((ProductFamily f) => f.Products.Any((Product p) => p.PediatricSupported));
				}
			}
		}

		/// <summary>
		/// The load runs on a thread-pool task. The IsLoaded check here and the one in
		/// LoadProductCatalog are separate reads.
		/// </summary>
		private void LoadProductCatalogInBackgroundThread()
		{
			if (!ProductCatalog.Instance.IsLoaded)
			{
				Task task = new Task(delegate
				{
					LoadProductCatalog();
				});
				task.Start();
			}
		}

		/// <summary>
		/// Bindings with a null command or a null gesture are skipped. The optional parameter
		/// becomes the binding's CommandParameter.
		/// </summary>
		private void AddCommandBinding(ICommand command, KeyGesture gesture, object parameter = null)
		{
			if (command != null && gesture != null)
			{
				InputBinding item = new InputBinding(command, gesture)
				{
					CommandParameter = parameter
				};
				base.InputBindings.Add(item);
			}
		}

        private void TalrelioWin_Activated(object sender, System.EventArgs e)
        {
            // Moves focus back to the content host on every activation.
            FocusManager.SetFocusedElement(this, MainContent);
        }

		private void TalrelioWin_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			// Marking F5 handled in the preview phase stops it from reaching any element inside
			// the window.
			if (e.Key == Key.F5)
			{
				e.Handled = true;
			}
		}

		/// <summary>
		/// Preferences are saved on every close attempt, even a cancelled one. A lost host closes
		/// with no prompt. On the two early-return paths below, IsShutDownCancelled is not set.
		/// </summary>
		private void TalrelioWin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
			ConfigMan.Instance.SavePreferences(SourcePreference.Brand);
			if (!WinSession.Instance.HostLost)
			{
				if (App.LaunchMethod != LaunchMethodEnum.Standalone)
				{
					e.Cancel = CancelClose();
				}
				else
				{
					TalrelioWin talrelioWin = sender as TalrelioWin;
					if (talrelioWin != null && talrelioWin.MainContent != null && talrelioWin.MainContent.Content != null)
					{
						// Closing the main page in standalone mode always cancels the window
						// close. If CancelClose allows exit, the session is reset and the window
						// returns to the standalone container page.
						if (talrelioWin.MainContent.Content.GetType() == typeof(MainPage))
						{
							e.Cancel = true;
							if (!CancelClose())
							{
								WinSession.Instance.SignalFittingSoftwareClosing();
								ResetJALLERIX();
								LaunchStandAloneMode();
							}
							return;
						}
						if (talrelioWin.MainContent.Content.GetType() == typeof(SAContainerPage) && !((SAContainerPage)talrelioWin.MainContent.Content).SafeToClose())
						{
							e.Cancel = true;
							return;
						}
					}
				}
			}
			if (!e.Cancel)
			{
				WinSession.Instance.SignalFittingSoftwareClosing();
			}
			else
			{
				WinSession.Instance.IsShutDownCancelled = true;
			}
		}

		/// <summary>
		/// The container page's request switches to the fitting view through the non-standalone
		/// branch of SetWindowMode.
		/// </summary>
		private void saContainerPage_SALaunchJALLERIX(object sender, EventArgs e)
		{
			SetWindowMode(LaunchMethodEnum.Noah);
		}

		/// <summary>
		/// The cast requires the command to be a RoutedUICommand; its Name picks the action.
		/// </summary>
		private void ExecuteCommand(object sender, ExecutedRoutedEventArgs e)
		{
			string name = ((RoutedUICommand)e.Command).Name;
			HandleCommand(name);
		}

		/// <summary>
		/// Menu commands and control-panel program IDs share this switch. Names not listed here are
		/// ignored.
		/// </summary>
		private void HandleCommand(string name)
		{
			switch (name)
			{
			case "Domain":
				ShowDomainViewer();
				break;
			case "MarketViewer":
				LaunchMarketFileViewer();
				break;
			case "Translations":
				ToggleTranslations();
				break;
			case "About":
			{
				TalrelioDialogBase talrelioDialogBase = new TalrelioDialogBase();
				talrelioDialogBase.Title = "TODO: About";
				TalrelioDialogBase win = talrelioDialogBase;
				win.ShowDialog();
				break;
			}
			case "DFSLog":
				ToggleDFSLog();
				break;
			case "ControlPanel":
				if (_ControlPanelWindow.IsVisible)
				{
					_ControlPanelWindow.Hide();
				}
				else
				{
					_ControlPanelWindow.Show();
				}
				break;
			case "HiddenMute":
				WinSession.Instance.HandleHiddenMuteCommand();
				break;
			}
		}

		/// <summary>
		/// Only logs the exception. An AppDomain unhandled-exception handler cannot stop the
		/// process from ending.
		/// </summary>
		private static void UnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs args)
		{
			Exception ex = (Exception)args.ExceptionObject;
			Logger.LogData("MyHandler caught : " + ex.Message);
			Logger.LogData("MyHandler source : " + ex.Source);
			Logger.LogData("MyHandler base exception : " + ex.GetBaseException().Message);
			Logger.LogData("MyHandler InnerException : " + ex.InnerException);
		}

		private void ShowDomainViewer()
		{
			CyveZo.Fuse.UI.CustomViews.DomainViewer.DomainViewer domainViewer = new CyveZo.Fuse.UI.CustomViews.DomainViewer.DomainViewer();
			domainViewer.Show();
		}

		private void OnControlPanelProgramSelected(object sender, ProgramSelectedEventArgs pe)
		{
			HandleCommand(pe.ProgramID);
		}

		private void OnControlPanelWindowCloseRequested(object sender, EventArgs e)
		{
			// The panel is hidden rather than closed, so the ControlPanel command can show the
			// same instance again.
			if (_ControlPanelWindow.IsVisible)
			{
				_ControlPanelWindow.Hide();
			}
		}

		private void ToggleTranslations()
		{
			bool enabled = !WinSession.Instance.IsTranslationModeEnabled;
			WinSession.Instance.SetTranslationModeAndHandleEditing(enabled);
		}

		private void ToggleDFSLog()
		{
			Session.Instance.IsDFSLogEnabled = !Session.Instance.IsDFSLogEnabled;
		}

		private void LaunchMarketFileViewer()
		{
			// With UseShellExecute false, the executable is started directly by its relative name,
			// without the shell.
			ProcessStartInfo startInfo = new ProcessStartInfo("MarketFileViewer.exe")
			{
				CreateNoWindow = false,
				UseShellExecute = false,
				WindowStyle = ProcessWindowStyle.Normal
			};
			Process.Start(startInfo);
		}

		/// <summary>
		/// Raises PropertyChanged for bindings. It does nothing when there are no subscribers.
		/// </summary>
		public void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}
    }
}
