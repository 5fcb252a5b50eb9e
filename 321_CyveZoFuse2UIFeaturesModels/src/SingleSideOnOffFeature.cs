using System.Threading.Tasks;
using CyveZo.Fuse3.DomainSupport.Interfaces;
using CyveZo.Fuse3.FittingFrameworkAPI.Interfaces;
using CyveZo.Fuse3.Logging.Interfaces;
using CyveZo.Fuse2.StringService.Interfaces;
using CyveZo.XPlatform.Common;
using Category = CyveZo.XPlatform.Logging.Interfaces.Category;

namespace CyveZo.Fuse2.UI.FeaturesModels
{
	/// <summary>
	/// Base class for single side features that have a boolean value.
	/// </summary>
	public class SingleSideOnOffFeature : SingleSideFeature
	{
		#region Private Members

		private ObjectName _OffText;
		private ObjectName _OnText;
		private bool _IsSelected;

		#endregion

		#region Properties

		/// <summary>
		/// The texts used to describe the two states (off/on). 
		/// </summary>
		public ObjectName OffText
		{
			get { return _OffText; }
			set { SetProperty(ref _OffText, value); }
		}

		/// <summary>
		/// The texts used to describe the two states (off/on). 
		/// </summary>
		public ObjectName OnText
		{
			get { return _OnText; }
			set { SetProperty(ref _OnText, value); }
		}

		/// <summary>
		/// The state of the feature.
		/// </summary>
		public bool IsSelected
		{
			get { return _IsSelected; }
			set
			{
				// Sending only on a real change keeps repeated binding writes from reaching the
				// device.
				if (_IsSelected != value)
				{
					SetProperty(ref _IsSelected, value);
					// Fire-and-forget from the setter: the setter returns before the device write
					// finishes, and failures surface through Await, not to the caller.
					FeatureSelectionChanged().Await();
				}
			}
		}

		#endregion

		#region Constructor, Initialization etc.

		/// <summary>
		/// Constructor - mostly just calls base class constructor, but also set on/off texts.
		/// </summary>
		/// <param name="side">Ear side this feature is for.</param>
		/// <param name="feature">Feature controlling this.</param>
		/// <param name="featuresHandler">Harmony feature service handler.</param>
		/// <param name="logger">Used to log messages.</param>
		/// <param name="stringService">Used to access strings related to the feature.</param>
		public SingleSideOnOffFeature(EarSide side, IFeature feature, IFittingAPIFeaturesHandler featuresHandler, 
									 IFittingAPISessionPropertiesHandler sessionHandler, ICyveZoLogger logger, IStringServiceManager stringService)
			: base(side, feature, featuresHandler, sessionHandler, logger, stringService)
		{
			// Set on/off texts
			OnText = StringService.GetString(StringIDs.OnText);
			OffText = StringService.GetString(StringIDs.OffText);
			// Enables device writes only after texts are set; before this IsSelected changes are
			// not sent.
			_IsInitialized = true;
		}

		#endregion

		#region Event Handling

		public delegate void FeatureIsSelectedChangedEventHandler(SingleSideOnOffFeature sender, EarSide side, bool newValue);

		/// <summary>
		/// Event raised when the user changes the selection value.
		/// </summary>
		public event FeatureIsSelectedChangedEventHandler OnFeatureSelectionChanged;

		/// <summary>
		/// Called when the selection has changed - updates UI and sends feature to device.
		/// </summary>
		private async Task FeatureSelectionChanged()
		{
			if (_IsInitialized)
			{
				// The device write is awaited before logging and raising the event, so listeners
				// see the value already applied.
				await FeaturesHandler.SetFeatureOnCurrentProgram(Side, FeatureID, IsSelected, true);

				Logger.Log("Feature value changed. Side:" + Side + ", ID: " + FeatureID + ", Value:" + IsSelected,
						   Category.Information);
			
				OnFeatureSelectionChanged?.Invoke(this, Side, IsSelected);
			}
		}

		#endregion

		#region Helper Classes
		private class StringIDs
		{
			public const string OnText  = "5951";
			public const string OffText = "5952";
		}

		private class PropertyNames
		{
			public const string OnText = "OnText";
			public const string OffText = "OffText";
			public const string IsSelected = "IsSelected";
		}
		#endregion
	}
}
