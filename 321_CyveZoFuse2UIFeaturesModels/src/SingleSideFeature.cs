using Prism.Mvvm;
using CyveZo.Fuse3.DomainSupport;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse3.Presentation.Commands;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;
using CyveZo.XPlatform.Logging.Interfaces;
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Category = CyveZo.XPlatform.Logging.Interfaces.Category;

namespace CyveZo.Fuse2.UI.FeaturesModels
{
	/// <summary>
	/// Base class for all single side feature VM's.
	/// </summary>
	public abstract class SingleSideFeature : BindableBase
	{
		#region Private Members

		/// <summary>
		/// Set to true only at the end of a subclass constructor or InitializeFeature, so value
		/// changes made while building the model are not sent to the device.
		/// </summary>
		protected bool _IsInitialized = false;

		private EarSide _Side;
		private Feature _Feature;
		private bool _IsEnabled;
		private bool _IsVisible;
		private object _FeatureValue;
		private ObservableCollection<FeatureValue> _FeatureValues;
		private ObjectName _FeatureName;
		private ObjectName _ToolTip;
		private ObjectName _NAText;
		private ObjectName _Default;
		private string _RFTFeatureValue;
		private bool _IsDummyFeature;
		private string _AutomationId;

		protected IFittingAPIFeaturesHandler FeaturesHandler { get; private set; }

		protected IFittingAPISessionPropertiesHandler SessionHandler { get; private set; }

		protected IStringServiceManager StringService { get; private set; }

		public ICyveZoLogger Logger { get; set; }
		#endregion

		#region Public Properties

		/// <summary>
		/// Which ear side does this model belong to (can't both!).
		/// </summary>
		public EarSide Side
		{
			get { return _Side; }
			protected set { SetProperty(ref _Side, value); }
		}

		/// <summary>
		/// Name of feature being used to control this set.
		/// </summary>
		public Feature Feature
		{
            get { return _Feature; }
            set { SetProperty(ref _Feature, value); }
        }

        // Convenience property because a lot of places use this.
        public string FeatureID => Feature.FeatureID;

		/// <summary>
		/// Whether the control should be enabled (allows users to change settings).
		/// </summary>
		public bool IsEnabled
		{
			get { return _IsEnabled; }
			set { SetProperty(ref _IsEnabled, value); }
		}

		/// <summary>
		/// Whether the control should be visible.
		/// </summary>
		public bool IsVisible
		{
			get { return _IsVisible; }
			set { SetProperty(ref _IsVisible, value); }
		}

		/// <summary>
		/// The current value of the feature (works for multi-valued features as well
		/// as binary ones).
		/// </summary>
		public virtual object FeatureValue
		{
			get { return _FeatureValue; }
			set
			{
				// Reference comparison on object: a boxed value equal to the current one still
				// counts as a change and raises PropertyChanged.
				if (_FeatureValue != value)
				{
					SetProperty(ref _FeatureValue, value);
				}
			}
		}

		public virtual ObservableCollection<FeatureValue> FeatureValues
		{
			get { return _FeatureValues; }
			set
			{
				if (value != null)
				{
					// Only string and character data types get localized display names; numeric
					// values keep whatever FeatureValueName they already carry.
					if ((Feature.DataType == FeatureDataType.String) ||
						(Feature.DataType == FeatureDataType.StringWithIntermediateStates) ||
						(Feature.DataType == FeatureDataType.Character))
					{
						foreach (FeatureValue f in value)
						{
							// Writes the name into the FeatureValue objects themselves, so every
							// holder of the same instances sees the localized name.
							f.FeatureValueName = StringService.GetString(f.FeatureValueStringId);
						}
					}
				}

				SetProperty(ref _FeatureValues, value);
			}
		}

		/// <summary>
		/// Name of the feature (used for labels).
		/// </summary>
		public ObjectName FeatureName
		{
			get { return _FeatureName; }
			set { SetProperty(ref _FeatureName, value); }
		}

		/// <summary>
		/// Tooltip of the feature (used for labels).
		/// </summary>
		public ObjectName ToolTip
		{
			get { return _ToolTip; }
			set { SetProperty(ref _ToolTip, value); }
		}

		public ObjectName NAText
		{
			get { return _NAText; }
			set { SetProperty(ref _NAText, value); }
		}

		public ObjectName Default
		{
			get { return _Default; }
			set { SetProperty(ref _Default, value); }
		}

		public virtual string RFTFeatureValue
		{
			get { return _RFTFeatureValue; }
			set { SetProperty(ref _RFTFeatureValue, value); }
		}

		public bool IsDummyFeature
		{
			get { return _IsDummyFeature; }
			set
			{
				// Assigned without SetProperty, so bindings are not notified when this changes.
				_IsDummyFeature = value;
			}
		}

		public string AutomationId
		{
			get { return _AutomationId; }
			set
			{
				// The command keeps its own copy of the id, so it is pushed on every change rather
				// than read back.
				SetProperty(ref _AutomationId, value);
				(ValueChangedCommand as AnalyticsDelegateCommandBase)?.UpdateAutomationId(_AutomationId);
			}
		}

		public ICommand ValueChangedCommand { get; }

		#endregion

		#region Constructor, Initialization etc.

		/// <summary>
		/// Constructor with feature as an interface - kept clean from implementation
		/// for better testability.
		/// </summary>
		protected SingleSideFeature(EarSide side, IFeature feature, IFittingAPIFeaturesHandler featuresHandler,
									IFittingAPISessionPropertiesHandler sessionHandler, ICyveZoLogger logger,
									IStringServiceManager stringService)
		{
			// A model serves exactly one ear; All and None are rejected before any state is set.
			if ((side == EarSide.Both) || (side == EarSide.None))
			{
				logger?.Log($"Ear side for single side feature {feature.FeatureID} is wrong.", Category.Exception);
				throw new ArgumentException("Can only accept mono ear");
			}
			SessionHandler = sessionHandler;
			Logger = logger;
			Side = side;
            // An IFeature that is not a Feature leaves Feature null; the block below is then
            // skipped, but FeatureID and derived classes dereference Feature directly.
            Feature = feature as Feature;
            FeaturesHandler = featuresHandler;
			StringService = stringService;
			// StringService must be non-null here, before the Feature check, or construction
			// throws.
			NAText = StringService.GetString(StringIDs.NAText);
			Default = StringService.GetString(StringIDs.Default);
			AutomationId = string.Empty;
			// The command does nothing itself; it is a hook that carries the automation id for
			// analytics.
			ValueChangedCommand = new AnalyticsDelegateCommand(() => { return; }, AutomationId);
			if (Feature != null)
			{
				FeatureValue = Feature.FeatureValue;

				FeatureName = StringService.GetString(Feature.FeatureStringId);
				// A negative StringID means no string exists for this id; the raw FeatureID is
				// shown with id 0 instead.
				if (FeatureName.StringID < 0)
				{
					// No mapping between feature and string ID's. E.g. because of a new feature used in a new product - just ignore
					FeatureName = new ObjectName(0, Feature.FeatureID);
				}
				ToolTip = StringService.GetString(Feature.FeatureToolTipId);
				if (ToolTip.StringID < 0)
				{
					// No mapping between feature and string ID's. E.g. because of a new feature used in a new product - just ignore
					ToolTip = new ObjectName(0, Feature.FeatureID);
				}
				if (Feature.FeatureValues != null)
				{
					// Copied into a new collection so adding or removing items here does not alter
					// Feature.FeatureValues; the items themselves are shared.
					FeatureValues = new ObservableCollection<FeatureValue>(Feature.FeatureValues);
				}

				IsVisible = Feature.IsVisible;
				IsEnabled = Feature.Enabled;
			}
		}

		#endregion

		#region IDisposable

		public virtual void Dispose()
		{
        }
        #endregion

        protected internal class StringIDs
        {
            public static readonly string NAText = "2881";
            public static readonly string Default = "6710";
        }
    }
}
