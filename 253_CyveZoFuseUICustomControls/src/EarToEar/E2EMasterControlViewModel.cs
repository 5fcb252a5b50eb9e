/*
 * Drives a dialog for turning ear-to-ear synchronization on or off for the session's left and
 * right products. Construction loads strings, builds services from the session and reads the
 * current synced state, throwing if E2E is unavailable. It then fills the always-on and available
 * feature lists, decides whether the available-features title shows, and creates the Save and
 * Close commands. A private PropertyChanged handler keeps the two animation flags following
 * UseE2EFeature. RequestDisableE2EFeature and RequestEnableE2E toggle that flag and Save against
 * the state read at load, and PerformSave writes the choice through the E2E service, recalculates
 * bass and closes the window.
 */
#region Using Directives
using CyveZo.Fuse.Common;
using CyveZo.Fuse.Common.Validation;
using CyveZo.Fuse.DeviceManager.UI.ViewModels;
using CyveZo.Fuse.Config;
using CyveZo.Fuse.DomainServices;
using CyveZo.Fuse.DomainServices.Assembly;
using CyveZo.Fuse.DomainSupport;
using CyveZo.Fuse.Domain.Interfaces;
using CyveZo.Fuse.FrameWorkController.Interfaces;
using CyveZo.Fuse.Library.StringService;
using CyveZo.Fuse.UI.Support;
using System;
using System.ComponentModel;
using System.Linq;
#endregion Using Directives

namespace CyveZo.Fuse.UI.CustomControls.EarToEar
{
	public class E2EMasterControlViewModel : BaseViewModel, INotifyPropertyChanged
	{
		private readonly ISession _Session;
		private readonly IStringServiceManager _StringService;

		private ServiceFactoryBasicImpl _ServiceFactory;
		private IE2EService _E2EService;
		private IProductFeatureService _AllProductSettingService;
		private readonly ArgumentValidator _Validator = new ArgumentValidator();
		private readonly Func<bool> _ConfirmDisable;
		private bool _OriginalStateWasDisabled;

		#region Constructor
		/// <summary>
		/// Creates a new instance
		/// </summary>
		/// <param name="session"></param>
		/// <param name="strservice"></param>
		/// <param name="closecommand"></param>
		/// <param name="confirmDisable">
		/// Function that returns true if the user wants to disable E2E
		/// </param>
		public E2EMasterControlViewModel(ISession session, IStringServiceManager strservice, DelegateCommand closecommand, Func<bool> confirmDisable = null)
			:
			base(strservice, closecommand)
		{
			// A null session or string service is rejected before any service is built;
			// confirmDisable may be null and then defaults to a function that always confirms.
			_Validator.VerifyParamsNonNull(session, strservice);
			_Session = session;
			_StringService = strservice;
			_ConfirmDisable = confirmDisable ?? (() => true);

			#region Initializing Strings

			// Design mode registers names paired with literal fallback text, while runtime
			// registers numeric string IDs.
			if (IsInDesignMode)
			{
				InitializeDesignFields();
			}
			else
			{
				InitializeRunTimeFields();
			}

			#endregion Initializing Strings

			// Order matters: BuildServices creates _E2EService, which the next two calls use, and
			// EvaluateTitle reads the lists that EvaluateFeatures fills.
			BuildServices();
			EvaluateInitialState();

			EvaluateFeatures();
			EvaluateTitle();
			CreateCommands();

			// The handler is attached last, so the values set during construction do not pass
			// through it. That is why EvaluateInitialState sets UseProgramAnimation and
			// UseVolumeAnimation itself.
			this.PropertyChanged += E2EMasterControlViewModel_PropertyChanged;
		}
		#endregion Constructor

		#region Commands
		public DelegateCommand SaveCommand { get; private set; }

		public DelegateCommand CloseDialogCommand { get; private set; }

		private void CreateCommands()
		{
			// The can-execute predicate reads the _EnableSave field, which stays false until
			// RequestDisableE2EFeature or RequestEnableE2E sets it.
			SaveCommand =
				new DelegateCommand(
					o => PerformSave(),
					o => _EnableSave
				);
			CloseDialogCommand =
				new DelegateCommand(
					o => PerformCancel()
				);
		}
		#endregion Commands

		#region Fields
		/// <summary>
		/// These defaults hold only until EvaluateInitialState overwrites them during construction.
		/// </summary>
		private bool _UseProgramAnimation = true;
		private bool _UseVolumeAnimation = true;
		private bool _UseE2EFeature = true;
		private ObservableList<E2EFeatureStatus> _AlwaysOnFeatures;
		private ObservableList<E2EFeatureStatus> _AvailableFeatures;
		private bool _DisplayAvailableFeaturesTitle = true;
		private bool _EnableSave;
		#endregion Fields

		#region Initializing
		private void InitializeDesignFields()
		{
			AddStrings(typeof(DesignTimeStringIDs));
		}

		private void InitializeRunTimeFields()
		{
			AddStrings(typeof(RunTimeStringIDs));
		}

		private void BuildServices()
		{
			// The factory owns the services taken from it and is disposed in Dispose.
			_ServiceFactory = new ServiceFactoryBasicImpl(_Session, null);
			_E2EService = _ServiceFactory.GetE2EService();
			_AllProductSettingService = _ServiceFactory.GetProductService();
		}

		/// <summary>
		/// Example: if MSPB is synced and MSVC is not, UseE2EFeature and UseProgramAnimation become
		/// true and UseVolumeAnimation false. If E2E is unavailable, the exception escapes the
		/// constructor.
		/// </summary>
		private void EvaluateInitialState()
		{
			if (!_E2EService.IsE2EAvailable())
			{
				throw new ApplicationException("E2E is not available for current products");
			}

			UseE2EFeature = _E2EService.IsFeatureSynced("E2E.IsMSPBEnabled");
			UseProgramAnimation = UseE2EFeature;
			UseVolumeAnimation = UseE2EFeature && _E2EService.IsFeatureSynced("E2E.IsMSVCEnabled");
			// Records the state at load; PerformSave updates it, and both Request methods compare
			// against it.
			_OriginalStateWasDisabled = !UseE2EFeature;
		}

		private void EvaluateFeatures()
		{
			_AlwaysOnFeatures = new ObservableList<E2EFeatureStatus>();
			_AvailableFeatures = new ObservableList<E2EFeatureStatus>();

			var featureUtils = new E2EFeatureStatusRetriever(_Session, _E2EService, _StringService);
			// True if either side is CustomBass3, which drops MSPB from the always-on list and
			// AdaptiveDirectionality from the available list.
			var isCustomBass3 = (_Session.ActiveProductLeft.ProductStore.IsCustomBass3 || _Session.ActiveProductRight.ProductStore.IsCustomBass3);

			if (!isCustomBass3)
			{
				_AlwaysOnFeatures.Add(featureUtils.BuildFeatureStatus("E2E.IsMSPBEnabled"));
			}

			if (IsClassifierSyncVisible())
			{
				_AlwaysOnFeatures.Add(featureUtils.BuildFeatureStatus("E2E.EVFT.Synchronized"));
			}

			// Because && binds tighter than ||, both sides must be FocusEar3 or both FocusEar4; a
			// mixed pair such as FocusEar3 left and FocusEar4 right adds nothing.
			if (_Session.ActiveProductLeft.HasFeatureWithValue("NaturalDirectionality", "FocusEar3") &&
				_Session.ActiveProductRight.HasFeatureWithValue("NaturalDirectionality", "FocusEar3") ||
				_Session.ActiveProductLeft.HasFeatureWithValue("NaturalDirectionality", "FocusEar4") &&
				_Session.ActiveProductRight.HasFeatureWithValue("NaturalDirectionality", "FocusEar4"))
			{
				_AvailableFeatures.Add(featureUtils.BuildFeatureStatus("E2E.SynchronizedAutosteering"));
			}

			if (_Session.ActiveProductLeft.HasFeatureWithValue("NaturalDirectionality", "SpatialHearingLite") &&
				_Session.ActiveProductRight.HasFeatureWithValue("NaturalDirectionality", "SpatialHearingLite"))
			{
				_AvailableFeatures.Add(featureUtils.BuildFeatureStatus("NaturalDirectionality"));
			}

			// These four entries are added for every product pair; whether each is usable is
			// carried by its IsFeatureAvailable.
			_AvailableFeatures.Add(featureUtils.BuildFeatureStatus("E2E.IsMSVCEnabled"));
			_AvailableFeatures.Add(featureUtils.BuildFeatureStatus("E2E.TSG.EnvironmentalSynchronized"));

			if (!isCustomBass3)
			{
				_AvailableFeatures.Add(featureUtils.BuildFeatureStatus("AdaptiveDirectionality"));
			}

			_AvailableFeatures.Add(featureUtils.BuildFeatureStatus("AutoPhoneLevel"));

			_AvailableFeatures.Add(featureUtils.BuildFeatureStatus("Satisfy.SyncEnabled"));
		}

		private bool IsClassifierSyncVisible()
		{
			// A missing preference, or one that is not a PreferenceBool, counts as visible; only a
			// true value hides classifier sync.
			var preferenceBool = _Session.FindPreference("DoNotShowClassifierSync") as PreferenceBool;
			return (preferenceBool == null || !preferenceBool.Value);
		}

		private void EvaluateTitle()
		{
			// The title is only ever switched off here, so it stays at its default of true when at
			// least one available entry reports IsFeatureAvailable.
			if (_AvailableFeatures == null || _AvailableFeatures.Count == 0)
			{
				DisplayAvailableFeaturesTitle = false;
			}

			bool available = _AvailableFeatures != null && _AvailableFeatures.Any(fs => fs.IsFeatureAvailable);
			if (!available)
			{
				DisplayAvailableFeaturesTitle = false;
			}
		}
		#endregion Initializing

		#region Properties

		public bool UseProgramAnimation
		{
			get { return _UseProgramAnimation; }
			set
			{
				// Notifies only on an actual change, unlike UseE2EFeature.
				if (value != _UseProgramAnimation)
				{
					_UseProgramAnimation = value;
					OnPropertyChanged(_UseProgramAnimationArgs);
				}
			}
		}

		public bool UseVolumeAnimation
		{
			get { return _UseVolumeAnimation; }
			set
			{
				if (value != _UseVolumeAnimation)
				{
					_UseVolumeAnimation = value;
					OnPropertyChanged(_UseVolumeAnimationArgs);
				}
			}
		}

		public bool UseE2EFeature
		{
			get { return _UseE2EFeature; }
			set
			{
				// Notifies on every set, even with an unchanged value, so the handler re-derives
				// both animation flags each time.
				_UseE2EFeature = value;
				OnPropertyChanged(_UseE2EFeatureArgs);
			}
		}

		public ObservableList<E2EFeatureStatus> AlwaysOnFeatures
		{
			get { return _AlwaysOnFeatures; }
			set
			{
				if (!ReferenceEquals(value, _AlwaysOnFeatures))
				{
					_AlwaysOnFeatures = value;
					OnPropertyChanged(_AlwaysOnFeaturesArgs);
				}
			}
		}

		public ObservableList<E2EFeatureStatus> AvailableFeatures
		{
			get { return _AvailableFeatures; }
			set
			{
				if (!ReferenceEquals(value, _AvailableFeatures))
				{
					_AvailableFeatures = value;
					OnPropertyChanged(_AvailableFeaturesArgs);
				}
			}
		}

		public bool DisplayAvailableFeaturesTitle
		{
			get { return _DisplayAvailableFeaturesTitle; }
			set
			{
				_DisplayAvailableFeaturesTitle = value;
				OnPropertyChanged(_DisplayAvailableFeaturesTitleArgs);
			}
		}

		public bool EnableSave
		{
			get { return _EnableSave; }
			set
			{
				_EnableSave = value;
				OnPropertyChanged(_EnableSaveCheckedArgs);
			}
		}
		#endregion Properties

		#region Methods

		/// <summary>
		/// Shared across all instances, so each notification reuses one args object per property
		/// name.
		/// </summary>
		private static readonly PropertyChangedEventArgs _UseProgramAnimationArgs = new PropertyChangedEventArgs("UseProgramAnimation");
		private static readonly PropertyChangedEventArgs _UseVolumeAnimationArgs = new PropertyChangedEventArgs("UseVolumeAnimation");
		private static readonly PropertyChangedEventArgs _UseE2EFeatureArgs = new PropertyChangedEventArgs("UseE2EFeature");
		private static readonly PropertyChangedEventArgs _AlwaysOnFeaturesArgs = new PropertyChangedEventArgs("AlwaysOnFeatures");
		private static readonly PropertyChangedEventArgs _AvailableFeaturesArgs = new PropertyChangedEventArgs("AvailableFeatures");
		private static readonly PropertyChangedEventArgs _DisplayAvailableFeaturesTitleArgs = new PropertyChangedEventArgs("DisplayAvailableFeaturesTitle");
		private static readonly PropertyChangedEventArgs _EnableSaveCheckedArgs = new PropertyChangedEventArgs("EnableSave");

		/// <summary>
		/// Ask the model to build all the animations that are based on the current E2E state
		/// </summary>
		public void RequestAnimationEvaluation()
		{
			// Because the UseE2EFeature setter always notifies, this re-derives the animations
			// even when the synced state is unchanged.
			UseE2EFeature = _E2EService.IsFeatureSynced("E2E.IsMSPBEnabled");
		}

		/// <summary>
		/// Request SAVE command execution.
		/// </summary>
		public void PerformSave()
		{
			// Updating _OriginalStateWasDisabled makes later requests on this instance compare
			// against the saved state instead of the load state.
			if (!UseE2EFeature)
			{
				_E2EService.DisableE2E();
				_OriginalStateWasDisabled = true;
			}
			else
			{
				_E2EService.EnableE2E();
				_OriginalStateWasDisabled = false;
			}
			// Bass is recalculated after both the enable and the disable branch.
			_Session.BassController.CalculateBassFromUI(true);

			CloseWindow(true);
		}

		/// <summary>
		/// Request cancel command execution.
		/// </summary>
		public void PerformCancel()
		{
			CloseWindow(false);
		}

		/// <summary>
		/// Performs validation before disabling E2E
		/// </summary>
		public void RequestDisableE2EFeature()
		{
			// Disabling when the load state was already disabled changes nothing, so Save stays
			// off and no confirmation is asked.
			if (_OriginalStateWasDisabled)
			{
				// The session was originally disabled, just let it go.
				UseE2EFeature = false;
				EnableSave = false;
				return;
			}
			// Confirmed: the flag turns off and Save turns on. Declined: the flag stays on and
			// Save stays off.
			bool ok = _ConfirmDisable();
			UseE2EFeature = !ok;
			EnableSave = ok;
		}

		public void RequestEnableE2E()
		{
			UseE2EFeature = true;
			// Save is enabled only when enabling differs from the load state; for example,
			// re-enabling after a declined disable on an originally enabled session leaves Save
			// off.
			EnableSave = _OriginalStateWasDisabled;
			if (_OriginalStateWasDisabled)
			{
				UpdateE2EStatus();
			}
		}

		private void UpdateE2EStatus()
		{
			// Unavailable entries, autosteering and Satisfy sync keep their status. The listed IDs
			// take their enabled state from the service, and any other available entry, such as
			// E2E.IsMSVCEnabled, is set enabled.
			foreach (E2EFeatureStatus fs in AvailableFeatures)
			{
				if (fs.IsFeatureAvailable &&
						fs.FeatureID != "E2E.SynchronizedAutosteering" &&
						fs.FeatureID != "Satisfy.SyncEnabled")
				{
					switch (fs.FeatureID)
					{
						case "AutoPhoneLevel":
							fs.IsFeatureEnabled = _E2EService.DoesAutoPhoneExists();
							break;
						case "AdaptiveDirectionality":
							fs.IsFeatureEnabled = _E2EService.IsSoftSwitchingEnvironmentSet();
							break;
						case "NaturalDirectionality":
							fs.IsFeatureEnabled = _E2EService.IsSpatialHearingLiteEnabled();
							break;
						case "E2E.TSG.EnvironmentalSynchronized":
							fs.IsFeatureEnabled = _E2EService.IsTsgEnabled();
							break;
						default:
							fs.IsFeatureEnabled = true;
							break;
					}
				}
			}

			foreach (E2EFeatureStatus fs in AlwaysOnFeatures)
			{
				if (fs.IsFeatureAvailable)
				{
					// Synchronized program and Volume are always enabled (if they are available)
					fs.IsFeatureEnabled = true;
				}
			}
		}

		private void E2EMasterControlViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only events raised by an instance of this class are handled, and of these only
			// UseE2EFeature changes.
			var viewModel = sender as E2EMasterControlViewModel;
			if (viewModel == null || e == null)
			{
				return;
			}

			if (e.PropertyName == PropertyNames.UseE2EFeature)
			{
				UseProgramAnimation = UseE2EFeature;
				// Volume animation needs program animation on and MSVC synced.
				UseVolumeAnimation = UseProgramAnimation && _E2EService.IsFeatureSynced("E2E.IsMSVCEnabled");
			}
		}
		#endregion Methods

		#region INotifyPropertyChanged Members

		/// <summary>
		/// Hides the base class event; the properties here raise only this event through
		/// OnPropertyChanged, and the constructor's handler subscribes to it.
		/// </summary>
		public new event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, eventArgs);
			}
		}

		#endregion INotifyPropertyChanged Members

		/// <summary>
		/// Hides rather than overrides the base Dispose, so the factory is disposed only when this
		/// method is called through this type.
		/// </summary>
		protected new void Dispose()
		{
			base.Dispose();
			if (_ServiceFactory != null)
			{
				_ServiceFactory.Dispose();
			}
		}

		/// <summary>
		/// The handler compares event property names against UseE2EFeature.
		/// </summary>
		public class PropertyNames
		{
			public const string UseE2EFeature = "UseE2EFeature";
			public const string E2EStatusChanged = "E2EStatusChanged";
		}

		#region Strings
		/// <summary>
		/// Values are string IDs registered with AddStrings at runtime; the design-time class pairs
		/// the same names with literal text and -1.
		/// </summary>
		internal static class RunTimeStringIDs
		{
			public const string DialogTitle = "6943";
			public const string AlwaysOnFeatures = "6974";
			public const string AvailableFeatures = "6975";
			public const string Cancel = "2190";
			public const string Save = "2184";
		}

		internal static class DesignTimeStringIDs
		{
			public static readonly Tuple<string, ObjectName> DialogTitle = new Tuple<string, ObjectName>("DialogTitle", new ObjectName(-1, "Device-to-Device Communication"));
			public static readonly Tuple<string, ObjectName> AlwaysOnFeatures = new Tuple<string, ObjectName>("AlwaysOnFeatures", new ObjectName(-1, "AlwaysOnFeatures"));
			public static readonly Tuple<string, ObjectName> AvailableFeatures = new Tuple<string, ObjectName>("AvailableFeatures", new ObjectName(-1, "AvailableFeatures"));
			public static readonly Tuple<string, ObjectName> Cancel = new Tuple<string, ObjectName>("Cancel", new ObjectName(-1, "Cancel"));
			public static readonly Tuple<string, ObjectName> Save = new Tuple<string, ObjectName>("Save", new ObjectName(-1, "Save"));
		}
		#endregion Strings
	}
}
