using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.Domain;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.UI.Support;

namespace CyveZo.Talrelio
{
	/// <summary>
	/// Talrelio's window session: the navigation tree, the products chosen on the selection pages,
	/// the pages' string tables and the framework controller the pages and menus work through.
	/// One instance for the program; Reset starts a new one after the fitting closes (the
	/// controller is kept).
	/// </summary>
	public partial class WinSession : INotifyPropertyChanged
	{
		private static WinSession _Instance;

		private readonly ISession _Session;
		private IFrameWorkController _FrameWorkController;
		private TalrelioNavObject _NavigationRoot;
		private Product _SelectedProductLeft;
		private Product _SelectedProductRight;
		private UIStrings _GlobalStrings;

		public WinSession(ISession session, IFrameWorkController frameWorkController)
		{
			_Session = session;
			FrameWorkControllerInstance = frameWorkController;
		}

		public static WinSession Instance
		{
			get
			{
				if (_Instance == null)
				{
					_Instance = new WinSession(Session.Instance, null);
				}
				return _Instance;
			}
		}

		/// <summary>
		/// A new window session over the session and controller of the one before.
		/// </summary>
		public static void Reset()
		{
			_Instance = new WinSession(Session.Instance, _Instance?.FrameWorkControllerInstance);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public event EventHandler<EventArgs<CommunicationStatusMessage>> InitialFitCompleted;

		public event EventHandler CommunicationInterfaceChanged;

		public event EventHandler<EventArgs<CommunicationStatusMessage>> ConnectCompleted;

		public event EventHandler<EventArgs<CommunicationStatusMessage>> ReadCompleted;

		public event EventHandler<EventArgs<CommunicationStatusMessage>> LoadFromHostCompleted;

		/// <summary>
		/// The fit page's audiograms stop drawing (true) or draw again (false) for the sides given.
		/// </summary>
		public event EventHandler<EventArgs<Tuple<bool, EarSide>>> SuspendAudiogramDraw;

		public void OnSuspendAudiogramDraw(bool suspend, EarSide side)
		{
			SuspendAudiogramDraw?.Invoke(this, new EventArgs<Tuple<bool, EarSide>>(Tuple.Create(suspend, side)));
		}

		public IFrameWorkController FrameWorkControllerInstance
		{
			get { return _FrameWorkController; }
			set
			{
				if (_FrameWorkController != null)
				{
					_FrameWorkController.InitialFitCompletedHandler -= OnInitialFitCompleted;
					_FrameWorkController.ConnectProcessCompleted -= OnConnectCompleted;
					_FrameWorkController.ReadProcessCompleted -= OnReadCompleted;
					_FrameWorkController.LoadFromHostCompletedHandler -= OnLoadFromHostCompleted;
				}
				_FrameWorkController = value;
				if (_FrameWorkController != null)
				{
					_FrameWorkController.InitialFitCompletedHandler += OnInitialFitCompleted;
					_FrameWorkController.ConnectProcessCompleted += OnConnectCompleted;
					_FrameWorkController.ReadProcessCompleted += OnReadCompleted;
					_FrameWorkController.LoadFromHostCompletedHandler += OnLoadFromHostCompleted;
				}
			}
		}

		public TalrelioNavObject NavigationRoot
		{
			get { return _NavigationRoot; }
			set
			{
				_NavigationRoot = value;
				NotifyChange("NavigationRoot");
			}
		}

		/// <summary>
		/// The pages' string tables, by page; the same tables as UIStringHelper's.
		/// </summary>
		public Dictionary<string, UIStrings> Strings
		{
			get { return UIStringHelper.Instance.Strings; }
		}

		/// <summary>
		/// A page's string IDs (the public string constants of stringsClass) under its key; a key
		/// already added keeps its table.
		/// </summary>
		public void AddStrings(string key, Type stringsClass)
		{
			UIStringHelper.Instance.AddStrings(key, stringsClass);
		}

		/// <summary>
		/// Talrelio's own strings (StringConst), shared by all pages.
		/// </summary>
		public UIStrings GlobalStrings
		{
			get
			{
				if (_GlobalStrings == null)
				{
					_GlobalStrings = new UIStrings(ConfigMan.Instance.StrServiceManager, new Type[] { typeof(StringConst) });
				}
				return _GlobalStrings;
			}
		}

		public Product SelectedProductLeft
		{
			get { return _SelectedProductLeft; }
			set
			{
				_SelectedProductLeft = value;
				LeftSelectedImagePath = value?.MainPicturePath;
				NotifyChange("SelectedProductLeft");
			}
		}

		public Product SelectedProductRight
		{
			get { return _SelectedProductRight; }
			set
			{
				_SelectedProductRight = value;
				RightSelectedImagePath = value?.MainPicturePath;
				NotifyChange("SelectedProductRight");
			}
		}

		public string LeftSelectedImagePath { get; private set; }

		public string RightSelectedImagePath { get; private set; }

		/// <summary>
		/// Whether the two sides are adjusted together; the session's flag.
		/// </summary>
		public bool IsUILinked
		{
			get { return _Session.IsUILinked; }
			set
			{
				_Session.IsUILinked = value;
				NotifyChange("IsUILinked");
			}
		}

		/// <summary>
		/// The session's brand (the configuration's Brand).
		/// </summary>
		public string Brand
		{
			get { return _Session.Brand; }
		}

		public bool IsTranslationModeEnabled
		{
			get { return _Session.IsTranslationModeEnabled; }
		}

		public void SetTranslationModeAndHandleEditing(bool enabled)
		{
			_Session.IsTranslationModeEnabled = enabled;
			NotifyChange("IsTranslationModeEnabled");
		}

		/// <summary>
		/// Unsaved changes in the instruments or for the host.
		/// </summary>
		public bool IsDirty
		{
			get { return _Session.IsHIDirty || _Session.IsHostDirty; }
		}

		public bool IsFirstFitting { get; set; }

		/// <summary>
		/// An express fit (autofit) or the device test is running: a finished connect then leaves
		/// the page as it is.
		/// </summary>
		public bool IsAutofitting { get; set; }

		public bool IsTestMode { get; set; }

		/// <summary>
		/// The fitting page connects on its first load (its always-connect option); set off once it
		/// has.
		/// </summary>
		public bool ShouldEvaluateConnect { get; set; } = true;

		/// <summary>
		/// The selection follows the session's products after a simulation.
		/// </summary>
		public void SetSelectedProducts()
		{
			SyncSelectedProducts(EarSide.BOTH_EARS);
		}

		/// <summary>
		/// SatisFi is on for either ear's product.
		/// </summary>
		public bool IsSatisfyEnabled()
		{
			return (_Session.ActiveProductLeft != null && _Session.ActiveProductLeft.IsSatisfyEnabled) || (_Session.ActiveProductRight != null && _Session.ActiveProductRight.IsSatisfyEnabled);
		}

		public bool IsShutDownCancelled { get; set; }

		public bool ConnectionRequestedFromSmartLauncher { get; set; }

		public bool CalibrateOnAutofit { get; set; }

		public bool RunRemOnAutofit { get; set; }

		/// <summary>
		/// The wireless wizard shown on the wireless page, disposed when the page leaves it.
		/// </summary>
		public object WirelessWizardView { get; set; }

		/// <summary>
		/// Selects the page of that navigation ID, and its parent within its grandparent.
		/// </summary>
		public NavigationObject Navigate(NavigationIDs navigationID)
		{
			if (NavigationRoot == null)
			{
				return null;
			}
			return NavigationRoot.Children.SelectNavigationObject(navigationID);
		}

		/// <summary>
		/// The selected products follow the session's active products on that side (both for
		/// BOTH_EARS); a side without an active product has none selected.
		/// </summary>
		public void SyncSelectedProducts(EarSide side)
		{
			if (side == EarSide.LEFT_EAR || side == EarSide.BOTH_EARS)
			{
				SelectedProductLeft = _Session.ActiveProductLeft?.ProductStore;
			}
			if (side == EarSide.RIGHT_EAR || side == EarSide.BOTH_EARS)
			{
				SelectedProductRight = _Session.ActiveProductRight?.ProductStore;
			}
		}

		/// <summary>
		/// True when either side's selected product is not the product active on that side (a
		/// side with nothing selected needs nothing).
		/// </summary>
		public bool NeedsToSimulate()
		{
			return Differs(SelectedProductLeft, _Session.ActiveProductLeft) || Differs(SelectedProductRight, _Session.ActiveProductRight);
		}

		private static bool Differs(Product selected, ActiveProduct active)
		{
			return selected != null && (active == null || active.ProductStore == null || active.ProductStore.ProductID != selected.ProductID);
		}

		/// <summary>
		/// Simulates the selected products.
		/// </summary>
		public void DoSimulate()
		{
			FrameWorkControllerInstance.Simulate(SelectedProductRight, SelectedProductLeft);
		}

		/// <summary>
		/// Connects the instruments through the connection dialog, as the start page's connect;
		/// ConnectCompleted tells the result.
		/// </summary>
		public void Connect()
		{
			ConnectionHelp();
		}

		/// <summary>
		/// Reads both instruments; ReadCompleted tells the result.
		/// </summary>
		public void ReadHI()
		{
			FrameWorkControllerInstance.ReadHearingInstruments(EarSide.BOTH_EARS);
		}

		public void Save(DeviceSaveOptions option = DeviceSaveOptions.Both)
		{
			FrameWorkControllerInstance.Save(option);
		}

		/// <summary>
		/// Moves the connected instruments to the selected products.
		/// </summary>
		public void Reconfigure()
		{
			FrameWorkControllerInstance.Reconfigure(SelectedProductRight, SelectedProductLeft);
		}

		/// <summary>
		/// Loads the fitting the host holds (the express fit's load when expressFit);
		/// LoadFromHostCompleted tells the result.
		/// </summary>
		public void LoadFromHost(bool expressFit)
		{
			if (expressFit)
			{
				FrameWorkControllerInstance.ExpressLoadFromHost();
			}
			else
			{
				FrameWorkControllerInstance.LoadFromHost();
			}
		}

		public void PerformInitialFit(EarSide side)
		{
			FrameWorkControllerInstance.PerformInitialFit(side);
		}

		/// <summary>
		/// Clears the session's products and the selection.
		/// </summary>
		public void ClearActiveProducts()
		{
			_Session.ClearActiveProducts();
			SelectedProductLeft = null;
			SelectedProductRight = null;
		}

		public void CheckAndApplyFrequentEnvironmentsChanges()
		{
			if (_Session.NeedRecalculateFrequentEnvironments())
			{
				FrameWorkControllerInstance.DoAdjustProgramsforFrequentEnvironmentChanges();
			}
		}

		/// <summary>
		/// Starts the host's REM module for the side, over the screen area given, with the first
		/// driver the host has; false where the host has no REM or no driver.
		/// </summary>
		public bool OpenRemModule(EarSide side, System.Drawing.Rectangle area)
		{
			IRemHost remHost = _Session.Host as IRemHost;
			if (remHost == null)
			{
				return false;
			}
			foreach (RemDriverType driver in Enum.GetValues(typeof(RemDriverType)))
			{
				if (remHost.IsRemAvailable(driver))
				{
					return remHost.StartRemModule(driver, side, area.Left, area.Top, area.Right, area.Bottom);
				}
			}
			return false;
		}

		/// <summary>
		/// The REM module for the real-ear measurements of both ears (its own window).
		/// </summary>
		public bool OpenRemModuleForRealEarMeasurements()
		{
			return OpenRemModule(EarSide.BOTH_EARS, System.Drawing.Rectangle.Empty);
		}

		/// <summary>
		/// The fit page's AutoREM: connected instruments and a host with REM.
		/// </summary>
		public bool CanExecuteFittingAutoRemWizard
		{
			get { return _Session.HasConnectedProducts() && (_Session.Host as IRemHost)?.IsRemAvailable() == true; }
		}

		/// <summary>
		/// No AutoREM wizard window is here: the host's REM module for both ears.
		/// </summary>
		public void ExecuteFittingAutoRemWizard()
		{
			OpenRemModuleForRealEarMeasurements();
		}

		/// <summary>
		/// Stops the host's REM module; false where the host has none or it did not stop.
		/// </summary>
		public bool CloseRemModule()
		{
			IRemHost remHost = _Session.Host as IRemHost;
			return remHost != null && remHost.StopRemModule();
		}

		/// <summary>
		/// True when either ear's audiogram has an air-conduction threshold.
		/// </summary>
		public bool CheckIfAudiogramHasData()
		{
			Audiograms audiograms = _Session.Audiograms;
			return audiograms != null && ((audiograms[EarSide.LEFT_EAR] != null && audiograms[EarSide.LEFT_EAR].HasACData()) || (audiograms[EarSide.RIGHT_EAR] != null && audiograms[EarSide.RIGHT_EAR].HasACData()));
		}

		/// <summary>
		/// Sets the communication device preference to the value of that ID (or name); an unknown
		/// one changes nothing.
		/// </summary>
		public void SetCommunicationInterface(string device)
		{
			PreferenceEnum preference = _Session.CommDevicePreference;
			PreferenceValue value = preference?.Values.FirstOrDefault((PreferenceValue v) => v.ID != null && (v.ID.ToString() == device || (v.Name != null && v.Name.StringValue == device)));
			if (value != null)
			{
				preference.Value = value;
				CommunicationInterfaceChanged?.Invoke(this, EventArgs.Empty);
			}
		}

		public void LaunchProCounsel()
		{
			_Session.LaunchCounselingTool();
		}

		/// <summary>
		/// The first element of that name and type below parent, depth first.
		/// </summary>
		public T FindNamedVisualChild<T>(DependencyObject parent, string name) where T : class
		{
			if (parent == null)
			{
				return null;
			}
			for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
			{
				DependencyObject child = VisualTreeHelper.GetChild(parent, i);
				T element = child as T;
				if (element != null && ((FrameworkElement)child).Name == name)
				{
					return element;
				}
				T found = FindNamedVisualChild<T>(child, name);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		private void OnInitialFitCompleted(object sender, FuseWorkerCompletedEventArgs e)
		{
			InitialFitCompleted?.Invoke(this, StatusOf(e));
		}

		private void OnConnectCompleted(object sender, FuseWorkerCompletedEventArgs e)
		{
			ConnectCompleted?.Invoke(this, StatusOf(e));
		}

		private void OnReadCompleted(object sender, FuseWorkerCompletedEventArgs e)
		{
			ReadCompleted?.Invoke(this, StatusOf(e));
		}

		private void OnLoadFromHostCompleted(object sender, FuseWorkerCompletedEventArgs e)
		{
			WatchHost();
			LoadFromHostCompleted?.Invoke(this, StatusOf(e));
		}

		/// <summary>
		/// The worker's status; a worker that ended without one ran normally, unless it failed or
		/// was cancelled.
		/// </summary>
		private static EventArgs<CommunicationStatusMessage> StatusOf(FuseWorkerCompletedEventArgs e)
		{
			CommunicationStatusMessage status;
			if (e.Result is CommunicationStatusMessage)
			{
				status = (CommunicationStatusMessage)e.Result;
			}
			else if (e.Cancelled)
			{
				status = CommunicationStatusMessage.Canceled;
			}
			else if (e.Error != null)
			{
				status = CommunicationStatusMessage.GeneralFailure;
			}
			else
			{
				status = CommunicationStatusMessage.Success;
			}
			return new EventArgs<CommunicationStatusMessage>(status);
		}

		private void NotifyChange(string propertyName)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
